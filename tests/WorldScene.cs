// Scene pieces the world tests share: support resources, the player's camera, objects, drop-off zones and a lander body.
using System;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Adds scene-building helpers on top of WorldTest's per-test reset; the tests call Support first,
/// which registers the support resources, creates the camera and player and then boots, and only
/// after that do they enter game states or read manager instances.
/// </summary>
public abstract class WorldSceneTest : WorldTest
{
    /// <summary>
    /// Seeds Unity's random generator with a fixed value, so random draws repeat the same way every
    /// run; the exact counts asserted in the derived tests depend on this.
    /// </summary>
    protected WorldSceneTest() => UnityEngine.Random.InitState(7);

    // What every scene holds: audio, particle and popup resources, the player's camera and the round status.
    protected static void Support()
    {
        var audio = Prefab("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.AudioSourcePrefab = Prefab("AudioSource", typeof(AudioSource));
        // Each event loops and gets one clip of 44100 samples, mono, at 44100 Hz, which makes it
        // exactly one second long.
        audio.Events = Array.ConvertAll(new[] { "game_timer_low_alert", "bear_chatter" }, n => new AudioEvent { Name = n, Loop = true, DeactivateWhenFinished = false, Clips = new[] { AudioClip.Create(n, 44100, 1, 44100, false) } });
        EngineHost.RegisterResource("Prefabs/Support/AudioManager", audio.gameObject);
        var particles = Prefab("ParticleManager", typeof(ParticleManager)).GetComponent<ParticleManager>();
        // Each effect gets its own particle-system prefab with the same name and an empty override
        // list.
        particles.Effects = Array.ConvertAll(new[] { "CageHit", "WindBarrier" }, n => new ParticleEffect { Name = n, ParticlePrefab = Prefab(n, typeof(ParticleSystem)), Overrides = new ParticleEffectSystemType[0] });
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", particles.gameObject);
        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessage", Prefab("Popup", typeof(GamePopupMessage), typeof(TextMeshPro)));
        // The second popup also carries Localize, so Popup below checks both shown text and
        // localisation terms.
        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessageLOC", Prefab("PopupLOC", typeof(GamePopupMessage), typeof(TextMeshPro), typeof(Localize)));
        // The MainCamera tag is what Camera.main looks up.
        Go("Camera", null, new Vector3(0, 2, -10), typeof(Camera)).tag = "MainCamera";
        Go("Player", null, Vector3.zero, typeof(Player));
        // Boot runs only after every resource and scene object above exists, so code started by
        // booting can find them.
        Boot();
        // Reads the Instance property only to make sure the status manager exists before the test
        // body runs.
        _ = GameStatusManager.Instance;
    }

    protected static void Enter(GameState state)
    {
        // Waits until the state manager has left None, that is, finished its own startup, and only
        // then forces the requested state.
        StepUntil(() => GameStateManager.Instance.gameState != GameState.None);
        GameStateManager.Instance.ChangeGameState(state);
    }

    /// <summary>
    /// Passes when the straight-line distance is strictly under the tolerance, which defaults to
    /// 0.01 units.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float within = 0.01f) =>
        Xunit.Assert.True(Vector3.Distance(expected, actual) < within, $"{actual} is not near {expected}");

    /// <summary>
    /// Converts seconds to a frame count and rounds up. With a frame step of 0.25, for example, 1.5
    /// s steps 6 frames and 0.3 s steps 2.
    /// </summary>
    protected static void Seconds(float s) => EngineHost.Step((int)Math.Ceiling(s / EngineHost.FrameStep));

    protected static GameObject Go(string name, Transform parent, Vector3 local, params Type[] components)
    {
        var go = new GameObject(name);
        // The object stays inactive while it is parented, positioned and given its components.
        // Awake and OnEnable then run once on activation, with the position set and every sibling
        // component already present.
        go.SetActive(false);
        // Passing false keeps the given position as a local one under the parent; a null parent
        // puts the object at the scene root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        foreach (var t in components) go.AddComponent(t);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Deactivates the object so that set can fill the component's fields before its Awake and
    /// OnEnable run, then restores the earlier active state; on an object that was already
    /// inactive, the component stays dormant.
    /// </summary>
    protected static T Add<T>(GameObject go, Action<T> set) where T : Component
    {
        bool active = go.activeSelf;
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set(c);
        go.SetActive(active);
        return c;
    }

    protected static GameObject Box(string name, Transform parent, Vector3 local, Vector3 size, string layer, bool trigger = false)
    {
        var go = Go(name, parent, local, typeof(BoxCollider));
        go.layer = LayerMask.NameToLayer(layer);
        var box = go.GetComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    // A body that floats where it is put, as the floor or its joint would hold it (the stand-in has no solver).
    protected static GameObject Body(string name, Vector3 pos, string layer)
    {
        var go = Go(name, null, pos, typeof(SphereCollider), typeof(Rigidbody));
        go.layer = LayerMask.NameToLayer(layer);
        go.GetComponent<Rigidbody>().useGravity = false;
        return go;
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so this counts live objects with that exact
    /// name, such as "Red(Clone)" clones.
    /// </summary>
    protected static int Named(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    /// <summary>
    /// True when any active text shows the exact string, or any Localize holds it as its term,
    /// which covers both popup prefabs.
    /// </summary>
    protected static bool Popup(string text) => UnityEngine.Object.FindObjectsOfType<TMP_Text>().Any(t => t.text == text)
        || UnityEngine.Object.FindObjectsOfType<Localize>().Any(l => l.Term == text);

    protected static DropoffZone Zone(Transform parent, Vector3 local)
    {
        var go = Go("Zone", parent, local);
        // The zone goes inactive before DropoffZone is added, so its Awake already sees
        // StatusRenderer and DropoffRing assigned at activation.
        go.SetActive(false);
        var status = Go("Status", go.transform, Vector3.zero, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        status.sharedMaterial = new Material(Shader.Find("Zone"));
        var ring = Go("Ring", go.transform, Vector3.zero);
        // The ring is inactive before DropoffRing is added and is never reactivated here.
        ring.SetActive(false);
        ring.AddComponent<DropoffRing>();
        var zone = go.AddComponent<DropoffZone>();
        zone.StatusRenderer = status;
        zone.DropoffRing = ring.GetComponent<DropoffRing>();
        go.SetActive(true);
        return zone;
    }

    protected static LevelManager2 Level2(float x = 50)
    {
        // Each side holds 2 groups of 6 platforms, with a zone one unit above each platform and
        // platforms 10 units apart along z (0 to 50). That makes 12 zones per side and 24 in all.
        GameObject Side(string name, float sx)
        {
            var side = Go(name, null, new Vector3(sx, 0, 0));
            for (int g = 0; g < 2; g++)
            {
                var group = Go("Group", side.transform, Vector3.zero);
                for (int p = 0; p < 6; p++) Zone(Go("Platform", group.transform, new Vector3(0, 0, p * 10)).transform, Vector3.up);
            }
            // RandomGroup is added only after all its children exist, because the side is already
            // active and the component wakes at once.
            side.AddComponent<RandomGroup>();
            return side;
        }
        var left = Side("Left", -x);
        var right = Side("Right", x);
        // Both sides are assigned before LevelManager2 wakes.
        return Add<LevelManager2>(Go("Level2", null, Vector3.zero), m => { m.randomGroupLeftObj = left; m.randomGroupRightObj = right; });
    }

    // A body on the Lander layer carrying the Lander component, whose own flight code is off; it is tracked as the Lander tracks itself.
    protected static Lander LanderBody(Vector3 pos)
    {
        var go = Body("Lander", pos, "Lander");
        var pivot = Go("Pivot", go.transform, Vector3.zero).transform;
        // The Lander component is disabled before it ever enables, so none of its update code
        // runs, but its pivot and body are still wired for tests that read lander.body.
        var lander = Add<Lander>(go, l => { l.enabled = false; l.rotationPivot = pivot; l.body = go.GetComponent<Rigidbody>(); });
        go.AddComponent<LanderTracking>();
        return lander;
    }

    class LanderTracking : MonoBehaviour
    {
        Lander lander;
        /// <summary>
        /// Caches the Lander on enable, so OnDisable removes the same instance it registered.
        /// </summary>
        void OnEnable() => TypedObjectTracking<Lander>.OnEnable(lander = GetComponent<Lander>());
        void OnDisable() => TypedObjectTracking<Lander>.OnDisable(lander);
    }
}
