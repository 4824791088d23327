// Helper for the AudioSource and ParticleSystem stand-ins: Unity starts them when they become active (play on awake) and stops them when they go inactive; the core messages only MonoBehaviours, so their activity is checked here each frame and on each access.
using System.Collections.Generic;

namespace UnityEngine;

internal interface IActivationWatched { void Tick(float deltaTime); }

internal static class ActivationWatch
{
    static readonly List<Component> all = new List<Component>();
    static ActivationWatch() { EngineHost.Resetting += () => all.Clear(); EngineHost.FrameUpdate += Tick; }
    internal static void Add(Component c) => all.Add(c);
    static void Tick()
    {
        all.RemoveAll(c => c == null);
        foreach (var c in all.ToArray()) if (c != null) ((IActivationWatched)c).Tick(Time.deltaTime);
    }
}
