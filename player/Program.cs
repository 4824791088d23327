// The start: does the engine's part for the game's assembly on the stand-in engine, headless.
// Frames run in real time. Keys named on standard input (one a line, e.g. F5) are pressed one at a time, from
// two seconds after the start, half a second apart.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
    const int FirstKeyFrame = 100, FramesBetweenKeys = 25;

    static int Main(string[] args)
    {
        string root = AppContext.BaseDirectory;
        while (root != null && !Directory.Exists(Path.Combine(root, "GameSettings"))) root = Path.GetDirectoryName(root);
        if (root == null) { System.Console.Error.WriteLine("GameSettings folder not found"); return 1; }
        Application.dataPath = Path.Combine(root, "Data");
        Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HeadlessPlayer");

        var lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        new Thread(() =>
        {
            string line;
            while ((line = System.Console.ReadLine()) != null) if (line.Trim().Length > 0) lines.Enqueue(line.Trim());
            inputEnded = true;
        }) { IsBackground = true }.Start();

        EngineHost.Boot(typeof(GameStateManager).Assembly);
        // No scene exists: the settings object a scene would hold is made on demand, as the game's own singletons are.
        var settings = GameSettings.Instance;
        int nextKeyFrame = FirstKeyFrame;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!EngineHost.HasQuit)
        {
            if (Time.frameCount >= nextKeyFrame)
            {
                if (lines.TryDequeue(out var name))
                {
                    if (Enum.TryParse(name, true, out KeyCode key)) Input.StandInPress(key);
                    else System.Console.Error.WriteLine("unknown key: " + name);
                    nextKeyFrame = Time.frameCount + FramesBetweenKeys;
                }
                else if (inputEnded && !EngineHost.QuitRequested) Application.Quit();
            }
            EngineHost.Step();
            int ahead = (int)(Time.frameCount * EngineHost.FrameStep * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        return 0;
    }
}
