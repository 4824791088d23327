// Scene helpers for the audio, analytics and leaderboard tests: the AudioManager resource and UI children.
using UnityEngine;

public static class AudioScene
{
    public static AudioEvent Event(string name, float seconds = 1f, bool loop = false) =>
        new AudioEvent { Name = name, Loop = loop, DoNotPool = loop, Clips = new[] { AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false) } };

    // Registers Prefabs/Support/AudioManager holding the events; returns the prefab's AudioManager.
    public static AudioManager Register(params AudioEvent[] events)
    {
        var source = EngineHost.BuildPrefab(() => new GameObject("Source", typeof(AudioSource)));
        var manager = EngineHost.BuildPrefab(() => new GameObject("AudioManager", typeof(AudioManager))).GetComponent<AudioManager>();
        manager.AudioSourcePrefab = source;
        manager.Events = events;
        EngineHost.RegisterResource("Prefabs/Support/AudioManager", manager.gameObject);
        return manager;
    }

    public static T Child<T>(this Component parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>();
    }
}
