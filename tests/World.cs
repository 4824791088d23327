// Test helpers: a fresh stand-in world per test, with the shipped data folder and a private persistent folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class WorldTest
{
    public static readonly string Root = FindRoot();

    protected WorldTest()
    {
        EngineHost.Reset(typeof(GameStateManager).Assembly);
        Application.dataPath = Path.Combine(Root, "Data");
        if (lastPersistent != null && Directory.Exists(lastPersistent)) Directory.Delete(lastPersistent, true);
        Application.persistentDataPath = lastPersistent = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    }

    static string lastPersistent;

    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "README.md"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    protected static void Boot() => EngineHost.Boot(typeof(GameStateManager).Assembly);

    // A prefab asset, as the project's assets would hold: it gets no messages until instantiated.
    protected static GameObject Prefab(string name, params Type[] components) => EngineHost.BuildPrefab(() => new GameObject(name, components));

    // The PrefabManager resource (Prefabs/Support/PrefabManager) holding the given prefabs by name;
    // one named after a PrefabNames value (with or without "Pfb") sits at that value's index.
    protected static void RegisterPrefabs(params GameObject[] prefabs)
    {
        var manager = Prefab("PrefabManager", typeof(PrefabManager)).GetComponent<PrefabManager>();
        var names = Enum.GetNames(typeof(PrefabNames));
        Func<string, GameObject> named = n => Array.Find(prefabs, p => p.name == n || p.name == "Pfb" + n);
        Func<GameObject, PrefabInfo> info = p => new PrefabInfo { Name = p.name, PfbGameObject = p, Overrides = new PrefabOverride[0] };
        manager.Prefabs = Array.ConvertAll(names, n => named(n) is GameObject p ? info(p) : new PrefabInfo { Name = n, Overrides = new PrefabOverride[0] })
            .Concat(prefabs.Where(p => !names.Any(n => named(n) == p)).Select(info)).ToArray();
        EngineHost.RegisterResource("Prefabs/Support/PrefabManager", manager.gameObject);
    }

    protected static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // Makes the children named by a path like "A/B" under parent; the last gets the components.
    protected static GameObject Part(GameObject parent, string path, params Type[] components)
    {
        var t = parent.transform;
        var names = path.Split('/');
        foreach (var name in names.Take(names.Length - 1))
        {
            var next = t.Find(name);
            if (next == null) (next = new GameObject(name).transform).SetParent(t, false);
            t = next;
        }
        var go = new GameObject(names.Last(), components);
        go.transform.SetParent(t, false);
        return go;
    }


    // The scene's pause menu: PauseMenu's Awake needs its nodes and the four buttons, each with a collider and a Hover child.
    protected static PauseMenu BuildPauseMenu()
    {
        var go = Inactive("PauseMenu");
        Part(go, "BeamNode");
        foreach (var (name, y) in new[] { ("Resume", 3), ("Return", 1), ("Tutorial", -1), ("Quit", -3) })
        {
            Part(go, "ScaleNode/" + name + "/Hover");
            go.transform.Find("ScaleNode/" + name).gameObject.AddComponent<BoxCollider>().transform.localPosition = new Vector3(0, y, 0);
        }
        var menu = go.AddComponent<PauseMenu>();
        go.SetActive(true);
        return menu;
    }

    // Steps frames until the condition holds, letting real time pass for the game's own threads.
    protected static void StepUntil(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "condition not reached in time");
            EngineHost.Step();
            System.Threading.Thread.Sleep(1);
        }
    }
}
