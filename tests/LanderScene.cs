// Scene for the pickup, golden and cheat tests: support resources, the player's camera and a lander in a round.
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Subclasses call BuildScene once, then StartRound, and then work with the lander field.
/// </summary>
public abstract class LanderWorld : WorldTest
{
    /// <summary>
    /// Stays null until BuildScene instantiates the lander prefab.
    /// </summary>
    protected Lander lander;

    protected static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, types);
        // worldPositionStays is false, so the child keeps its default local pose and sits at the
        // parent's origin.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    protected static GameObject Build(Func<GameObject> build) => EngineHost.BuildPrefab(build);

    protected static int Layer(string name) => LayerMask.NameToLayer(name);

    // A pickup prefab on the Collectible layer with a solid collider, a kinematic body and a honey trail.
    protected static GameObject PickupPrefab<T>(string name, int money = 0, int time = 0) where T : Pickup => Build(() =>
    {
        // The layer is set inside the build callback, so every copy of the prefab carries it; the
        // body is kinematic so the pickup stays where it is spawned.
        var go = new GameObject(name, typeof(SphereCollider), typeof(Rigidbody), typeof(T)) { layer = Layer("Collectible") };
        go.GetComponent<Rigidbody>().isKinematic = true;
        var pickup = go.GetComponent<T>();
        pickup.ValueMoney = money;
        pickup.ValueTime = time;
        pickup.collectionAnim = Pickup.CollectionAnim.Direct;
        // GetField finds only a public field named HoneyTrail. For pickup types without one it
        // returns null, and the ?. skips the trail assignment.
        typeof(T).GetField("HoneyTrail")?.SetValue(pickup, Child(go, "Trail", typeof(TrailRenderer)).GetComponent<TrailRenderer>());
        return go;
    });

    /// <summary>
    /// Each clip has 1000 mono samples at 1000 Hz, which makes one second of audio.
    /// </summary>
    static AudioEvent Sound(string name) => new AudioEvent { Name = name, Loop = true, Clips = new[] { AudioClip.Create(name, 1000, 1, 1000, false) } };

    // What the scene and Resources hold: camera and player, audio, particles, popups, the given prefabs, then a lander.
    protected void BuildScene(params GameObject[] prefabs)
    {
        // The MainCamera tag is what lets Camera.main find this camera, and the Player's head
        // follows its transform.
        var cam = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
        new GameObject("Player", typeof(Player)).GetComponent<Player>().head = cam.transform;
        var audio = Prefab("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.AudioSourcePrefab = Prefab("Source", typeof(AudioSource));
        audio.Events = new[] { Sound("ship_flying"), Sound("ship_thruster"), Sound("game_timer_low_alert") };
        // Support prefabs are registered under these Resources paths before anything that loads
        // them is created.
        EngineHost.RegisterResource("Prefabs/Support/AudioManager", audio.gameObject);
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", Prefab("ParticleManager", typeof(ParticleManager)));
        // Both popup variants are built the same way: a GamePopupMessage with a "Text" child that
        // carries TextMeshPro and Localize.
        foreach (var popup in new[] { "PfbPopupMessage", "PfbPopupMessageLOC" })
            EngineHost.RegisterResource("Prefabs/UI/" + popup, Build(() =>
            {
                var go = new GameObject(popup, typeof(GamePopupMessage));
                Child(go, "Text", typeof(TextMeshPro), typeof(I2.Loc.Localize));
                return go;
            }));
        // The test's own prefabs are registered after the support prefabs and before the lander,
        // so they exist when the round starts.
        RegisterPrefabs(prefabs);
        // Called only after the AudioManager prefab is registered under its Resources path.
        AudioManager.EnsureInstance();
        // The lander is created last, once every resource is registered.
        lander = UnityEngine.Object.Instantiate(LanderPrefab()).GetComponent<Lander>();
    }

    static GameObject LanderPrefab() => Build(() =>
    {
        var go = new GameObject("PfbLander", typeof(Rigidbody), typeof(SphereCollider), typeof(Lander)) { layer = Layer("Lander") };
        var l = go.GetComponent<Lander>();
        l.pickupCollectionVolume = Child(go, "CollectionVolume", typeof(PickupCollectionVolume)).GetComponent<PickupCollectionVolume>();
        l.meshSpaceShip = Child(go, "Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        l.meshSpaceShip.sharedMaterials = new[] { new Material(Shader.Find("Ship")) };
        l.rotationPivot = Child(go, "Pivot").transform;
        l.TimerText = Child(go, "Timer", typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        l.renDestinationArrow = Child(Child(go, "ArrowRoot"), "Arrow", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        l.landerLostIcon = Child(go, "LostIcon");
        // Builds the nested path LostIcon/PfbNotificationArrowLander/ArrowPickupCrate/Icon by name
        // under the lost icon.
        Child(Child(Child(l.landerLostIcon, "PfbNotificationArrowLander"), "ArrowPickupCrate"), "Icon");
        l.pfbWeapon = new GameObject("PfbWeapon", typeof(LanderWeapon));
        return go;
    });

    // Leaves the start-up states behind and starts a round.
    protected static void StartRound()
    {
        // Steps until start-up reaches FirstTimeStartup, and only then switches to Game.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        GameStateManager.Instance.ChangeGameState(GameState.Game);
    }

    // Flies the lander in a straight line to the point, a unit per frame.
    protected void FlyTo(Vector3 target)
    {
        var t = lander.transform;
        // MoveTowards moves at most 1 unit and lands exactly on the target, so the != check ends
        // the loop. For example, a point 40 units away takes 40 frames. The 1000-frame cap stops
        // the lander short of anything farther away.
        for (int i = 0; i < 1000 && t.position != target; i++)
        {
            t.position = Vector3.MoveTowards(t.position, target, 1f);
            EngineHost.Step();
        }
    }

    protected static T Spawn<T>(GameObject prefab, Vector3 position) where T : Component =>
        UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<T>();
}
