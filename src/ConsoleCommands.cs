#if __PUBLIC__ && __CONSOLE__
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

public class ConsoleCommands
{
    public static List<ConsoleCommand> Commands = new List<ConsoleCommand>();

    private static bool initialized = false;

    private static ThreadStart vp;

    [ConsoleCommand("help", "ctrl+h")]
    public static void Help()
    {
        Debug.Log("Console Commands:");
        foreach (ConsoleCommand command in Commands)
        {
            Debug.LogFormat("{0}: {1}", command.shortcut, command.name);
        }
    }

    public static void Invoke(string name)
    {
        foreach (ConsoleCommand command in Commands)
        {
            if (command.name == name)
            {
                InvokeCommand(command);
            }
        }
    }

    public static void InvokeCommand(ConsoleCommand command)
    {
        Debug.LogFormat("Console: {0}", command.name);
        bool hasParameters = command._method.GetParameters().Length > 0;
        if (hasParameters)
        {
            command._method.Invoke(null, new object[] { command.args });
        }
        else
        {
            command._method.Invoke(null, new object[] { });
        }
    }

    public static bool IsKnownUnityKeyCombo(ConsoleCommand command)
    {
        if (command._ctrl)
        {
            if (command._key == KeyCode.S)
            {
                return true;
            }

            if (command._key == KeyCode.J)
            {
                return true;
            }
        }

        if (command._alt)
        {
            if (command._key == KeyCode.Tab)
            {
                return true;
            }
        }

        return false;
    }

    public static string CleanKeyCodeString(string raw)
    {
        string ourShortcut = raw;
        ourShortcut = ourShortcut.Replace("?", "Question");
        ourShortcut = ourShortcut.Replace("!", "Exclamation");
        ourShortcut = ourShortcut.Replace("~", "Tilde");
        return ourShortcut;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void AutomaticInitialize()
    {
        Initialize();
    }

    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        Commands.Clear();

        Thread collect = new Thread(CollectCommands);
        collect.Start();
        InitializeObject();
    }

    public static void CollectCommands()
    {
        System.Threading.Thread.Sleep(1000);
        var collected = new List<ConsoleCommand>();
        DateTime timeStart = DateTime.Now;
        Assembly ourAssembly =
            System.Reflection.Assembly.GetAssembly(typeof(ConsoleCommand));
        System.Type[] types = ourAssembly.GetTypes();
        foreach (var type in types)
        {
            System.Reflection.MethodInfo[] methods = type.GetMethods();
            foreach (System.Reflection.MethodInfo method in methods)
            {
                System.Type attributeType = typeof(ConsoleCommandAttributeFinalBuild);
                bool inherit = false;
                object[] attributes = method.GetCustomAttributes(attributeType, inherit);
                foreach (var attribute in attributes)
                {
                    ConsoleCommandAttribute consoleAttribute = attribute as ConsoleCommandAttribute;
                    string OurShortcut = consoleAttribute.shortcut;
                    if (string.IsNullOrEmpty(OurShortcut))
                    {
                        ConsoleCommand command = new ConsoleCommand
                        {
                            name = consoleAttribute.name,
                            shortcut = consoleAttribute.shortcut,
                            args = consoleAttribute.args,
                            _method = method,
                            _ctrl = false,
                            _alt = false,
                            _shift = false,
                            _key = KeyCode.None
                        };
                        collected.Add(command);
                        continue;
                    }

                    bool doCtrl = OurShortcut.IndexOf("ctrl", StringComparison.InvariantCultureIgnoreCase) != -1;
                    bool doAlt = OurShortcut.IndexOf("alt", StringComparison.InvariantCultureIgnoreCase) != -1;
                    bool doShift = OurShortcut.IndexOf("shift", StringComparison.InvariantCultureIgnoreCase) != -1;

                    string rawKeyStr = OurShortcut.Replace("ctrl", string.Empty).Replace("alt", string.Empty)
                        .Replace("shift", string.Empty).Replace("+", string.Empty);
                    string cleanRawKey = CleanKeyCodeString(rawKeyStr);
                    try
                    {
                        KeyCode parsedKey = (KeyCode)Enum.Parse(typeof(KeyCode), cleanRawKey, true);
                        ConsoleCommand command = new ConsoleCommand
                        {
                            name = consoleAttribute.name,
                            shortcut = consoleAttribute.shortcut,
                            args = consoleAttribute.args,
                            _method = method,
                            _ctrl = doCtrl,
                            _alt = doAlt,
                            _shift = doShift,
                            _key = parsedKey
                        };
                        bool isKnownUnityKeyCombo = IsKnownUnityKeyCombo(command);
                        if (isKnownUnityKeyCombo)
                        {
                            Debug.Log("Console: warning: known unity command, will likely be ignored");
                        }

                        collected.Add(command);
                    }
                    catch
                    {
                        Debug.LogFormat("Console: couldnt parse key '{0}'", rawKeyStr);
                    }
                }
            }
        }

        DateTime timeEnd = DateTime.Now;
        Commands = collected;
    }

    public static void InitializeObject()
    {
        MonoBehaviour first = GameObject.FindObjectOfType<MonoBehaviour>();
        if (!first)
        {
            Debug.Log("Console: could not find object to spawn console from");
            return;
        }
        Debug.LogFormat("Console: instantiating via object '{0}'", first.name);
        first.StartCoroutine(LateCreateConsole());
    }

    public static IEnumerator LateCreateConsole()
    {
        while (!Application.isPlaying)
        {
            yield return null;
        }

        while (Commands.Count <= 0)
        {
            yield return null;
        }

        GameObject listener = GameObject.Find("ConsoleCommandListener");
        if (listener == null)
        {
            listener = new GameObject("ConsoleCommandListener", typeof(ConsoleCommandListener));
        }
    }

    // ReSharper disable once InconsistentNaming
    public static void Update()
    {
        bool doCtrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool doAlt = Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt);
        bool doShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        for (int i = 0; i < Commands.Count; i++)
        {
            ConsoleCommand command = Commands[i];
            if (Input.GetKeyDown(command._key))
            {
                if (command._ctrl && !doCtrl)
                {
                    continue;
                }

                if (command._alt && !doAlt)
                {
                    continue;
                }

                if (command._shift && !doShift)
                {
                    continue;
                }

                InvokeCommand(command);
            }
        }
    }

    public class ConsoleCommand
    {
        public string name;
        public string shortcut;
        public object[] args;
        public MethodInfo _method;
        public bool _ctrl;
        public bool _alt;
        public bool _shift;
        public KeyCode _key;
    }
}
#endif
