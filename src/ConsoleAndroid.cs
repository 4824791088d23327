#if UNITY_ANDROID && QUEST && !UNITY_EDITOR

using System;
using Rewired;
using UnityEngine;

public class ConsoleAndroid : SingletonMonoBehaviourOnDemand<ConsoleVR>
{
    public GameObject Root;
    public GameObject Cursor;

    private System.Collections.Generic.List<ConsoleCommands.ConsoleCommand> lastCommands;

    private bool moveToView;

    private bool openCloseHeld;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void AutoInputWatch()
    {
    }

    public static bool InputGetControllerValid()
    {
        return true;
    }

    public static bool InputGetControllerOpenClose()
    {
        return UnityEngine.Input.touchCount == 4;
    }

    public static UnityEngine.Vector3 InputGetControllerPosition()
    {
        if (UnityEngine.Input.touchCount <= 0)
        {
            return UnityEngine.Vector3.zero;
        }

        return UnityEngine.Camera.main.transform.position +
               UnityEngine.Camera.main.transform.forward * 1.0f +
               UnityEngine.Camera.main.transform.up * UnityEngine.Input.GetTouch(0).position.y +
               UnityEngine.Camera.main.transform.right * UnityEngine.Input.GetTouch(0).position.x;
    }

    public static UnityEngine.Quaternion InputGetControllerRotation()
    {
        return UnityEngine.Quaternion.identity;
    }

    public static bool InputGetControllerTriggerDown()
    {
        return UnityEngine.Input.touchCount == 3;
    }

    public static float InputGetControllerScroll()
    {
        return 0.0f;
    }

    private float[] dtHistory;

    private int dtHistoryIndex;

    private bool dtShow;

    private bool disableRender;

    private bool showCameraSelector;

    public void OnGUI()
    {
        if (Root == null)
        {
            return;
        }

        UnityEngine.Matrix4x4 oldMat = UnityEngine.GUI.matrix;
        UnityEngine.GUI.matrix = UnityEngine.Matrix4x4.TRS(UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity,
            UnityEngine.Vector3.one * 8f);

        UnityEngine.GUILayout.BeginHorizontal();
        dtShow = UnityEngine.GUILayout.Toggle(dtShow, "Delta Time (avg)");
        if (dtShow)
        {
            if (dtHistory == null)
            {
                dtHistory = new float[30];
            }

            dtHistory[dtHistoryIndex] = UnityEngine.Time.deltaTime;
            dtHistoryIndex++;
            dtHistoryIndex %= dtHistory.Length;

            float accumulation = 0.0f;
            for (int i = 0; i < dtHistory.Length; i++)
            {
                accumulation += dtHistory[i];
            }

            float average = accumulation / (float)dtHistory.Length;
            UnityEngine.GUILayout.Label(string.Format("{0}ms", average * 1000.0f));
        }

        UnityEngine.GUILayout.EndHorizontal();

        showCameraSelector = UnityEngine.GUILayout.Toggle(showCameraSelector, "Show Camera Selector");
        if (showCameraSelector)
        {
            UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
            UnityEngine.Camera[] cameras = UnityEngine.Object.FindObjectsOfType<UnityEngine.Camera>();
            foreach (UnityEngine.Camera camera in cameras)
            {
                camera.enabled = UnityEngine.GUILayout.Toggle(camera.enabled, camera.name);
            }

            if (UnityEngine.Object.FindObjectsOfType<UnityEngine.Camera>().Length <= 0)
            {
                mainCamera.enabled = true;
            }
        }

        bool newDisableRender = UnityEngine.GUILayout.Toggle(disableRender, "Disable Rendering");
        if (newDisableRender != disableRender)
        {
            UnityEngine.Camera[] cameras = UnityEngine.Object.FindObjectsOfType<UnityEngine.Camera>();
            foreach (UnityEngine.Camera camera in cameras)
            {
                camera.farClipPlane = newDisableRender ? 2.5f : 1000.0f;
            }

            disableRender = newDisableRender;
        }

        bool active = UnityEngine.GUILayout.Toggle(Root.activeSelf, "Enable Debug GUI");
        Root.SetActive(active);
        if (!Root.activeSelf)
        {
            UnityEngine.GUI.matrix = oldMat;
            return;
        }

        foreach (ConsoleCommands.ConsoleCommand command in ConsoleCommands.Commands)
        {
            if (UnityEngine.GUILayout.Button(command.name))
            {
                ConsoleCommands.InvokeCommand(command);
            }
        }

        UnityEngine.GUI.matrix = oldMat;
    }

    public void Toggle()
    {
        Root.SetActive(!Root.activeSelf);
        Cursor.SetActive(Root.activeSelf);

        UnityEngine.Vector3 originalPosition = Root.transform.position;
        UnityEngine.Vector3 newPosition = UnityEngine.Camera.main.transform.position +
                                          UnityEngine.Camera.main.transform.forward * 2.5f;
        Root.transform.position = newPosition;

        Root.transform.rotation = UnityEngine.Quaternion.LookRotation(
            (UnityEngine.Camera.main.transform.position - Root.transform.position).SafeNormalize(),
            UnityEngine.Vector3.up);
    }

    public GameObject MakeButton(ConsoleCommands.ConsoleCommand command)
    {
        UnityEngine.GameObject button = UnityEngine.GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Cube);
        UnityEngine.Collider buttonCollider = button.GetComponent<UnityEngine.Collider>();
        UnityEngine.Renderer buttonRenderer = button.GetComponent<UnityEngine.Renderer>();
        UnityEngine.Material buttonMaterial = buttonRenderer.material;
        int hash = command.name.GetHashCode();
        UnityEngine.Color color = UnityEngine.Color.HSVToRGB((hash & 255) / 255.0f, 0.25f, 1.0f);
        buttonMaterial.color = color;
        buttonCollider.isTrigger = true;
        ConsoleVRTriggerCommand triggerCommand = button.AddComponent<ConsoleVRTriggerCommand>();
        triggerCommand.onTouch += () => { ConsoleCommands.InvokeCommand(command); };
        string[] parts = command.name.Split('.');
        float partPositionOffset = 0.0f;
        int usedParts = 0;
        int maxParts = 0;
        foreach (string part in parts)
        {
            if (part == ".")
            {
                continue;
            }

            maxParts++;
        }

        foreach (string part in parts)
        {
            if (part == ".")
            {
                continue;
            }

            GameObject partHost = new UnityEngine.GameObject();
            partHost.transform.SetParent(button.transform, false);
            partHost.transform.localPosition = UnityEngine.Vector3.up * (0.75f + (((float)maxParts - usedParts - 1) * 0.2f));

            UnityEngine.TextMesh partText = partHost.AddComponent<UnityEngine.TextMesh>();
            partText.name = part;
            partText.text = part;
            partText.color = color;
            partText.fontSize = 24;
            partText.fontStyle = UnityEngine.FontStyle.Bold;
            partText.anchor = UnityEngine.TextAnchor.MiddleCenter;
            partText.alignment = UnityEngine.TextAlignment.Center;

            partHost.transform.localScale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f) * 0.075f;
            usedParts++;
        }

        return button;
    }

    public void Update()
    {
        if (Root == null)
        {
            Root = new UnityEngine.GameObject("Root");
            Root.transform.SetParent(transform, false);
            Root.SetActive(false);

            Cursor = UnityEngine.GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Sphere);
            Cursor.transform.localScale = new UnityEngine.Vector3(0.35f, 0.35f, 0.35f);
            Cursor.GetComponent<UnityEngine.Renderer>().material.color = UnityEngine.Color.blue;
            Cursor.AddComponent<ConsoleVRCursor>();
            UnityEngine.Rigidbody cursorRigidbody = Cursor.AddComponent<UnityEngine.Rigidbody>();
            cursorRigidbody.isKinematic = true;
            Cursor.SetActive(false);
        }


        if (!InputGetControllerValid())
        {
            return;
        }

        bool openClose = InputGetControllerOpenClose();
        if (openClose && !openCloseHeld)
        {
            Toggle();
        }
        openCloseHeld = openClose;

        if (Root.activeSelf)
        {
            UnityEngine.Vector3 originalPosition = Root.transform.position;
            UnityEngine.Vector3 newPosition = UnityEngine.Camera.main.transform.position +
                                              UnityEngine.Camera.main.transform.forward * 2.5f;
            UnityEngine.Vector3 differencePosition = newPosition - originalPosition;
        }

        if (!Root.activeSelf)
        {
            return;
        }

        if (ConsoleCommands.Commands == null || ConsoleCommands.Commands.Count <= 0)
        {
            return;
        }

        if (ConsoleCommands.Commands != lastCommands)
        {
            while (Root.transform.childCount > 0)
            {
                Transform oldChild = Root.transform.GetChild(0);
                oldChild.SetParent(null, false);
                Destroy(oldChild.gameObject);
            }

            lastCommands = ConsoleCommands.Commands;

            foreach (ConsoleCommands.ConsoleCommand command in ConsoleCommands.Commands)
            {
                UnityEngine.GameObject commandButton = MakeButton(command);
                commandButton.name = command.name;
                commandButton.transform.SetParent(Root.transform, false);
            }
        }

        Cursor.transform.position = InputGetControllerPosition();
        Cursor.transform.rotation = InputGetControllerRotation();
        Cursor.GetComponent<ConsoleVRCursor>().trigger = InputGetControllerTriggerDown();

        UpdatePositions();
    }

    public void UpdatePositions()
    {
        int count = Root.transform.childCount;
        UnityEngine.Transform cameraTransform = UnityEngine.Camera.main.transform;
        float degrees = 90.0f;
        float radius = 12.0f;
        int positionsPerRow = 6;
        for (int i = 0; i < count; i++)
        {
            int row = i / positionsPerRow;
            int column = i % positionsPerRow;
            float angleFraction = (float)column / (float)count;
            UnityEngine.Vector3 newPos = UnityEngine.Quaternion.AngleAxis(degrees * -0.25f + (degrees * angleFraction), UnityEngine.Vector3.up) * -(UnityEngine.Vector3.forward * radius);
            newPos -= (UnityEngine.Vector3.up * 2.0f);
            newPos += (UnityEngine.Vector3.up * 2.0f * row);

            UnityEngine.GameObject child = Root.transform.GetChild(i).gameObject;
            child.transform.localPosition = newPos;
            child.transform.LookAt(cameraTransform);
        }
    }
}
#endif
