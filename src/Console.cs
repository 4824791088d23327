#if __PUBLIC__ && __CONSOLE__
using System;
using UnityEngine;
using UnityEngine.UI;

public class Console
{
    public static GameObject ConsoleObject;

    public static Font FontResource;

    public static void OpenConsole()
    {
        EnsureFont();
        EnsureConsole();
        ConsoleObject.SetActive(!ConsoleObject.activeSelf);
    }

    public static void EnsureFont()
    {
        if (FontResource != null)
        {
            return;
        }

        var fonts = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Font));
        Font font = (Font)fonts[0];
        FontResource = font;
    }

    public static void EnsureConsole()
    {
        if (ConsoleObject != null)
        {
            return;
        }

        ConsoleObject = new GameObject("Console");
        Canvas canvas = ConsoleObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.pixelPerfect = true;
        canvas.planeDistance = 1.0f;
        canvas.worldCamera = Camera.main;
        GameObject textObject = new GameObject("Text");
        UnityEngine.Object.Destroy(textObject.transform);
        RectTransform transform = textObject.AddComponent<RectTransform>();
        Text text = textObject.AddComponent<Text>();
        CanvasRenderer renderer = textObject.AddComponent<CanvasRenderer>();
        transform.localPosition = Vector3.zero;
        text.text = "hello";
        text.font = FontResource;
        textObject.transform.SetParent(canvas.transform);

        ConsoleObject.SetActive(false);
    }
}
#endif
