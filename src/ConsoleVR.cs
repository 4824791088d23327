#if __PUBLIC__ && __CONSOLE__
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

internal class ConsoleVRTriggerCommand : MonoBehaviour
{
    private ConsoleVRCursor waiting;

    private bool pressed;

    public OnTouch onTouch;

    public delegate void OnTouch();

    public void OnTriggerEnter(Collider collider)
    {
        if (waiting != null)
        {
            return;
        }

        ConsoleVRCursor newWaiting = collider.gameObject.GetComponent<ConsoleVRCursor>();
        if (newWaiting == null)
        {
            return;
        }

        waiting = newWaiting;
        pressed = false;
        StartCoroutine(DoTouch());
    }

    public void OnTriggerExit(Collider collider)
    {
        ConsoleVRCursor oldWaiting = collider.gameObject.GetComponent<ConsoleVRCursor>();
        if (oldWaiting == null)
        {
            return;
        }

        if (oldWaiting == waiting)
        {
            waiting = null;
        }
    }

    public void Update()
    {
        if (waiting && waiting.trigger)
        {
            if (onTouch != null)
            {
                onTouch();
            }

            waiting = null;
            pressed = true;
        }
    }

    public System.Collections.IEnumerator DoTouch()
    {
        Vector3 scale = transform.localScale;
        Renderer renderer = GetComponent<Renderer>();
        Material material = renderer.material;
        Color color = material.color;

        transform.localScale = scale * 1.2f;
        material.color = Color.green;
        while (waiting != null)
        {
            yield return null;
        }

        if (pressed)
        {
            material.color = Color.blue;
            yield return new WaitForSeconds(0.1f);
        }

        transform.localScale = scale;
        material.color = color;
        pressed = false;
    }
}

internal class ConsoleVRCursor : MonoBehaviour
{
    public bool trigger;
}

public class ConsoleVR : SingletonMonoBehaviourOnDemand<ConsoleVR>
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void AutoInputWatch()
    {
        ConsoleVR consoleVR = Instance;
    }

    public static bool InputGetControllerValid()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances.Count > 0 && TypedObjectTracking<PlayerControllerLander>.Instances[0].input != null;
    }

    public static bool InputGetControllerOpenClose()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances[0].input.DeviceGetPress(InputActionButton.BTN_RAW_GRIP) &&
               TypedObjectTracking<PlayerControllerLander>.Instances[0].input.DeviceGetPressDown(InputActionButton.BTN_RAW_TRACKPAD);
    }

    public static Vector3 InputGetControllerPosition()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances[0].transform.position + TypedObjectTracking<PlayerControllerLander>.Instances[0].transform.forward * 3.0f;
    }

    public static Quaternion InputGetControllerRotation()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances[0].transform.rotation;
    }

    public static bool InputGetControllerTriggerDown()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances[0].input
            .DeviceGetHairTriggerDown();
    }

    public static float InputGetControllerScroll()
    {
        return TypedObjectTracking<PlayerControllerLander>.Instances[0].input.DeviceGetAxis().y;
    }

    public void Toggle()
    {
        Root.SetActive(!Root.activeSelf);
        Cursor.SetActive(Root.activeSelf);

        Vector3 originalPosition = Root.transform.position;
        Vector3 newPosition = Camera.main.transform.position + Camera.main.transform.forward * 2.5f;
        Root.transform.position = newPosition;

        Root.transform.rotation = Quaternion.LookRotation(
            (Camera.main.transform.position - Root.transform.position).SafeNormalize(), Vector3.up);
    }

    public GameObject MakeButton(ConsoleCommands.ConsoleCommand command)
    {
        GameObject button = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Collider buttonCollider = button.GetComponent<Collider>();
        Renderer buttonRenderer = button.GetComponent<Renderer>();
        Material buttonMaterial = buttonRenderer.material;
        int hash = command.name.GetHashCode();
        Color color = Color.HSVToRGB((hash & 255) / 255.0f, 0.25f, 1.0f);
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

            GameObject partHost = new GameObject();
            partHost.transform.SetParent(button.transform, false);
            partHost.transform.localPosition = Vector3.up * (0.75f + (((float)maxParts - usedParts - 1) * 0.2f));

            TextMeshPro partText = partHost.AddComponent<TextMeshPro>();
            Renderer partRenderer = partHost.GetComponent<Renderer>();
            partText.name = part;
            partText.text = part;
            partText.color = color;
            partText.fontSize = 32;
            partText.fontStyle = FontStyles.Bold | FontStyles.SmallCaps;
            partText.alignment = TextAlignmentOptions.Center;
            partText.outlineColor = Color.black;
            partText.outlineWidth = 0.0f;

            GameObject partShadow = new GameObject();
            partShadow.transform.SetParent(partHost.transform, false);
            partShadow.transform.localPosition = new Vector3(0.1f, 0.1f, -0.05f);
            partShadow.transform.localScale = Vector3.one * 1.015f;

            TextMeshPro partShadowText = partShadow.AddComponent<TextMeshPro>();
            Renderer partShadowRenderer = partShadow.GetComponent<Renderer>();
            partShadowText.name = part;
            partShadowText.text = part;
            partShadowText.color = Color.black;
            partShadowText.fontSize = 32;
            partShadowText.fontStyle = FontStyles.Bold | FontStyles.SmallCaps;
            partShadowText.alignment = TextAlignmentOptions.Center;

            partHost.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f) * 0.075f;
            usedParts++;
        }

        return button;
    }

    public void Update()
    {
        if (Root == null)
        {
            Root = new GameObject("Root");
            Root.transform.SetParent(transform, false);
            Root.SetActive(false);

            Cursor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Cursor.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
            Cursor.GetComponent<Renderer>().material.color = Color.blue;
            Cursor.AddComponent<ConsoleVRCursor>();
            Rigidbody cursorRigidbody = Cursor.AddComponent<Rigidbody>();
            cursorRigidbody.isKinematic = true;
            Cursor.SetActive(false);
        }


        if (!InputGetControllerValid())
        {
            return;
        }

        if (InputGetControllerOpenClose())
        {
            Toggle();
        }

        if (Root.activeSelf)
        {
            Vector3 originalPosition = Root.transform.position;
            Vector3 newPosition = Camera.main.transform.position + Camera.main.transform.forward * 2.5f;
            Vector3 differencePosition = newPosition - originalPosition;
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
                GameObject commandButton = MakeButton(command);
                commandButton.name = command.name;
                commandButton.transform.SetParent(Root.transform, false);
            }
        }

        Cursor.transform.position = InputGetControllerPosition();
        Cursor.transform.rotation = InputGetControllerRotation();
        Cursor.GetComponent<ConsoleVRCursor>().trigger = InputGetControllerTriggerDown();

        UpdatePositions();
    }

    private List<ConsoleCommands.ConsoleCommand> lastCommands;

    public void UpdatePositions()
    {
        int count = Root.transform.childCount;
        Transform cameraTransform = Camera.main.transform;
        float degrees = 90.0f;
        float radius = 12.0f;
        int positionsPerRow = 6;
        for (int i = 0; i < count; i++)
        {
            int row = i / positionsPerRow;
            int column = i % positionsPerRow;
            float angleFraction = (float)column / (float)count;
            Vector3 newPos = Quaternion.AngleAxis(degrees * -0.25f + (degrees * angleFraction), Vector3.up) *
                             -(Vector3.forward * radius);
            newPos -= (Vector3.up * 2.0f);
            newPos += (Vector3.up * 2.0f * row);

            GameObject child = Root.transform.GetChild(i).gameObject;
            child.transform.localPosition = newPos;
            child.transform.LookAt(cameraTransform);
        }
    }

    public GameObject Root;
    public GameObject Cursor;


    private bool moveToView;
}
#endif
