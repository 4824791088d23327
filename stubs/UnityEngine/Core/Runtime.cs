// Stand-in for UnityEngine's runtime services: Time, Input, Debug, Application, PlayerPrefs, JsonUtility, Resources, LayerMask, coroutines' yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        static float frameTime, fixedTimeValue, unscaled, fixedAccumulator, scale = 1f;
        public static float deltaTime => EngineHost.InFixedStep ? fixedDeltaTime : frameDelta;
        static float frameDelta;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the raw deltaTime in this stub. Unity's smoothDeltaTime is smoothed over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time => EngineHost.InFixedStep ? fixedTimeValue : frameTime;
        public static float fixedTime => fixedTimeValue;
        public static float unscaledTime => unscaled;
        /// <summary>
        /// Advances only by the steps fed to BeginFrame, so it stands still between frames. Unity's
        /// realtimeSinceStartup follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad => frameTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaled += step;
            frameDelta = Mathf.Min(step, maximumDeltaTime) * scale;
            frameTime += frameDelta;
            fixedAccumulator += frameDelta;
        }

        internal static bool ConsumeFixedStep()
        {
            if (fixedAccumulator + 1e-6f < fixedDeltaTime) return false;
            fixedAccumulator -= fixedDeltaTime;
            fixedTimeValue += fixedDeltaTime;
            return true;
        }

        internal static void ResetClock()
        {
            frameTime = fixedTimeValue = unscaled = fixedAccumulator = frameDelta = 0f;
            unscaledDeltaTime = 0f; scale = 1f; frameCount = 0; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> pending = new List<(KeyCode, bool)>();
        static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();

        public static bool backButtonLeavesApp { get; set; }    // on Android the back key (Escape) then quits, as Unity
        /// <summary>
        /// Always zero here, so GetTouch throws for every index. Unity reports the touches actually
        /// present.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        // host part: a key goes down at the start of the next frame; a tap goes up one frame later
        public static void StandInPress(KeyCode key) { pending.Add((key, true)); tapped.Add(key); }
        public static void StandInHold(KeyCode key, bool pressed) => pending.Add((key, pressed));

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in tapped.Where(k => held.Contains(k) && !pending.Any(p => p.key == k)).ToList()) { held.Remove(k); up.Add(k); tapped.Remove(k); }
            var now = pending.ToList(); pending.Clear();
            foreach (var (key, press) in now)
            {
                if (press && held.Add(key)) down.Add(key);
                else if (!press && held.Remove(key)) up.Add(key);
            }
            if (backButtonLeavesApp && Application.platform == RuntimePlatform.Android && down.Contains(KeyCode.Escape)) Application.Quit();
        }

        internal static void ResetKeys() { held.Clear(); down.Clear(); up.Clear(); pending.Clear(); tapped.Clear(); backButtonLeavesApp = false; }
    }

    public struct Touch { public int fingerId; public Vector2 position; }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub. Unity returns true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped here, as in the warning and error overloads. Unity uses it
        /// to link the message to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        /// <summary>
        /// Draws nothing in this stub, and DrawRay below does the same. Unity draws the line in the
        /// Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, string message, string stack = "")
        {
            Console.Out.WriteLine(type == LogType.Log ? message : type + ": " + message);
            if (stack.Length > 0) Console.Out.WriteLine(stack);
            Application.RaiseLog(message, stack, type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        // Raised only for messages logged on the thread that runs the frames, as the engine does.
        internal static void RaiseLog(string c, string s, LogType t) { if (EngineHost.OnFrameThread) logMessageReceived?.Invoke(c, s, t); }

        /// <summary>
        /// Both paths are settable here and default to folders under the working and temp
        /// directories. In Unity they are read-only and set by the platform.
        /// </summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "standin-persistent");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;   // set by the host part
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed here. Unity returns the version set in the project's Player Settings.
        /// </summary>
        public static string version => "1.0";
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Gives the process architecture name here, not the processor model string Unity reports.
        /// </summary>
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>
        /// Fixed values here. Unity reports the actual graphics device.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
    }

    public static class Screen
    {
        /// <summary>
        /// Settable in this stub, with fixed defaults. Unity's Screen.width and height are
        /// read-only and follow the actual window or display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        prefs[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.Value<string>();
                return prefs;
            }
        }

        /// <summary>
        /// Each setter, DeleteKey and DeleteAll writes the whole JSON file at once here. Unity
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));
        }
        internal static void Forget() => prefs = null;
    }

    public static class JsonUtility
    {
        class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.MemberSerialization = MemberSerialization.Fields;
                return c;
            }
        }

        static JsonSerializerSettings Settings(bool pretty) => new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            Formatting = pretty ? Formatting.Indented : Formatting.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings(prettyPrint));
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings(false));
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false));
    }

    public static class Resources
    {
        public static Object Load(string path) => EngineHost.LoadResource(path);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            var o = EngineHost.LoadResource(path);
            if (o == null || type.IsInstanceOfType(o)) return o;
            return o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
        }
        public static Object[] FindObjectsOfTypeAll(Type type) => EngineHost.FindObjects(type, true).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => EngineHost.FindObjects(typeof(T), true).Cast<T>().ToArray();
    }

    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// A fixed table of layer names in this stub. Unity reads the layer names from the
        /// project's Tags and Layers settings.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Friendly", "Lander", "Projectile", "WorldSolid", "WorldKill", "Trigger", "Destructable", "RocketPiece",
            "WinchSlot", "Collectible", "Goop", "Interactive", "Terrain" };
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    // ---- coroutines ----
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal float WaitStart;
        internal int WaitFrame;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }
}
