// Scene parts for the rig, input, flight and tutorial tests: support resources, the lander and controller prefabs, the player rig.
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Base for tests that boot the game with a lander and player rig; xUnit makes one instance per
/// test and calls Dispose after it, so the log subscription and the exception check each cover
/// exactly one test.
/// </summary>
public abstract class RigWorld : WorldTest, IDisposable
{
    /// <summary>
    /// Message and stack of each exception logged during the test; errors and warnings are not
    /// collected.
    /// </summary>
    readonly List<string> Exceptions = new List<string>();
    protected Lander lander;
    protected GameObject rig;

    protected RigWorld() => Application.logMessageReceived += OnLog;
    // Every test also shows that the game logged no exception on its way.
    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Assert.Empty(Exceptions);
    }
    void OnLog(string message, string stack, LogType type) { if (type == LogType.Exception) Exceptions.Add(message + "\n" + stack); }

    /// <summary>
    /// Adds a named child with the given components; passing false to SetParent keeps the child's
    /// local position at zero relative to its parent, not its world position.
    /// </summary>
    protected static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// A material built with a null shader, used to fill renderer material slots.
    /// </summary>
    static Material Mat() => new Material((Shader)null);

    // The scene's AudioManager with the sounds whose sources the game keeps; the resources it loads: particles, popups, game-over panels.
    protected static void Support()
    {
        var audioPrefab = EngineHost.BuildPrefab(() =>
        {
            // 44100 samples at 44100 Hz on one channel make a one-second clip, shared by every
            // event.
            var clip = AudioClip.Create("clip", 44100, 1, 44100, false);
            var audio = new GameObject("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
            audio.AudioSourcePrefab = new GameObject("Source", typeof(AudioSource));
            // Every event loops except collect_coin.
            audio.Events = Array.ConvertAll(new[] { "ship_flying", "ship_thruster", "game_timer_low_alert", "game_timer_mid_alert", "play_ring_charge_loop", "collect_coin" },
                n => new AudioEvent { Name = n, Clips = new[] { clip }, Loop = n != "collect_coin" });
            // Registered from inside the prefab build, along with the popup and game-over prefabs,
            // so they are in place before the AudioManager instance below is made.
            EngineHost.RegisterResource("Prefabs/Support/ParticleManager", new GameObject("ParticleManager", typeof(ParticleManager)));
            foreach (var name in new[] { "PfbPopupMessage", "PfbPopupMessageLOC" })
            {
                var pop = new GameObject(name, typeof(GamePopupMessage));
                // Both popup variants get a text child with TextMeshPro and Localize.
                Child(pop, "Text", typeof(TextMeshPro), typeof(Localize));
                EngineHost.RegisterResource("Prefabs/UI/" + name, pop);
            }
            foreach (var name in new[] { "PfbGameOverPanel", "PfbGameOverPanelLeaderboard" }) EngineHost.RegisterResource("Prefabs/UI/" + name, new GameObject(name));
            return audio.gameObject;
        });
        // Instantiate names the copy with a "(Clone)" suffix; it is renamed to the plain name.
        UnityEngine.Object.Instantiate(audioPrefab).name = "AudioManager";
    }

    // The lander as its prefab holds it, landed on its pad (Lander enabled once the rig is awake, as the scene orders them), carrying the given weapon prefab (a plain LanderWeapon by default).
    protected static GameObject LanderPrefab(GameObject weapon = null) => EngineHost.BuildPrefab(() =>
    {
        // Placed on the Lander layer.
        var go = new GameObject("PfbLander", typeof(Rigidbody), typeof(SphereCollider), typeof(Airfoil), typeof(Lander)) { layer = LayerMask.NameToLayer("Lander") };
        var l = go.GetComponent<Lander>();
        l.pfbWeapon = weapon ?? new GameObject("PfbWeapon", typeof(LanderWeapon));
        l.meshSpaceShip = Child(go, "Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        // Three material slots on the ship mesh.
        l.meshSpaceShip.sharedMaterials = new[] { Mat(), Mat(), Mat() };
        l.TimerText = Child(go, "Timer", typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        l.thrusterGroundParticles = Child(go, "Ground", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        l.thrusterBoostParticles = Child(go, "Boost", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        l.thrusterRingParticles = Child(go, "Ring", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        l.thrusters = new[] { Child(go, "Thruster", typeof(ParticleSystem)).GetComponent<ParticleSystem>() };
        l.pickupCollectionVolume = Child(go, "Pickup", typeof(PickupCollectionVolume)).GetComponent<PickupCollectionVolume>();
        l.weaponSlot = Child(go, "WeaponSlot").transform;
        l.rotationPivot = Child(go, "Pivot").transform;
        l.renDestinationArrow = Child(Child(go, "Arrow"), "Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        var icon = Child(go, "LostIcon");
        Child(Child(Child(icon, "PfbNotificationArrowLander"), "ArrowPickupCrate"), "Icon");
        l.landerLostIcon = icon;
        l.landingAnchor = Child(go, "Anchor").transform;
        // The landing anchor and the scanner both sit 0.5 below the lander's centre.
        l.landingAnchor.localPosition = Vector3.down * 0.5f;
        var scanner = Child(go, "Scanner", typeof(LanderLandingScanner));
        scanner.transform.localPosition = Vector3.down * 0.5f;
        l.landingScanner = scanner.GetComponent<LanderLandingScanner>();
        // Three scanner rays, left-down, right-down and forward-down of the scanner, each a child
        // transform.
        l.landingScanner.rayTargets = Array.ConvertAll(new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(0, -1, 1) },
            p => { var t = Child(scanner, "Ray").transform; t.localPosition = p; return t; });
        // The thrust curve is a constant 1 from 0 to 1.
        l.ThrustCurve = AnimationCurve.Constant(0f, 1f, 1f);
        l.landerState = Lander.LanderState.Landed;
        // Left disabled in the prefab; Scene enables the instance after the rig is instantiated.
        l.enabled = false;
        return go;
    });

    // A controller prefab (Prefabs/Player/...): PlayerControllerAutogen adds the device's input, then the lander link of the given kind.
    protected static GameObject ControllerPrefab(string name, Type landerLink) => EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject(name, typeof(PlayerControllerAutogen), typeof(PlayerController), landerLink);
        Child(Child(go, "Helper"), "HoldPoint");
        // The cast requires landerLink to be PlayerControllerLander or a subclass of it; any other
        // type throws InvalidCastException while the prefab is built.
        var link = (PlayerControllerLander)go.GetComponent(landerLink);
        link.meshObj = Child(go, "Visual");
        link.TriggerBone = Child(go, "TriggerBone").transform;
        return go;
    });

    // The player rig as the scene holds it, after the lander: Player, PlayerRigAutoselect, the SteamVR input manager; MovableRig and camera below.
    protected static GameObject RigPrefab() => EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject("PlayerRig", typeof(Player), typeof(PlayerRigAutoselect), typeof(PlayerInputManagerVive));
        var movable = Child(go, "MovableRig", typeof(PlayerMoveableRig));
        Child(movable, "FootPad");
        var cam = Child(movable, "Camera", typeof(Camera), typeof(AudioListener), typeof(UnityEngine.PostProcessing.PostProcessingBehaviour));
        cam.tag = "MainCamera";
        var player = go.GetComponent<Player>();
        player.movableRig = movable.GetComponent<PlayerMoveableRig>();
        player.head = cam.transform;
        // Two empty controller slots.
        player.playerControllers = new PlayerController[2];
        var auto = go.GetComponent<PlayerRigAutoselect>();
        // The WaveVR prefab holds a head with left and right eye cameras; the two WaveVR
        // controller prefabs come from WaveHand.
        auto.PfbWaveVR = new GameObject("WaveVR");
        var head = Child(auto.PfbWaveVR, "head");
        Child(head, "Eye Left", typeof(Camera));
        Child(head, "Eye Right", typeof(Camera));
        auto.PfbWaveVRControllerRight = WaveHand("Right", wvr.WVR_DeviceType.WVR_DeviceType_Controller_Right);
        auto.PfbWaveVRControllerLeft = WaveHand("Left", wvr.WVR_DeviceType.WVR_DeviceType_Controller_Left);
        return go;
    });

    /// <summary>
    /// Both components get the same device type, so the pose tracker and the connection reactor
    /// work on one controller.
    /// </summary>
    static GameObject WaveHand(string name, wvr.WVR_DeviceType type)
    {
        var go = new GameObject(name, typeof(WaveVR_DevicePoseTracker), typeof(ControllerConnectionStateReactor));
        go.GetComponent<WaveVR_DevicePoseTracker>().type = type;
        go.GetComponent<ControllerConnectionStateReactor>().type = type;
        return go;
    }

    // Boots the game with the lander and the player rig in the scene, devices chosen by the given override ("" for none).
    protected void Scene(string device = "", GameObject landerPrefab = null)
    {
        Support();
        // Four controller prefabs go under Prefabs/Player/PfbPlayerControllerLander plus a suffix;
        // the empty suffix holds the base PlayerControllerLander.
        foreach (var (suffix, link) in new[] { ("", typeof(PlayerControllerLander)), ("Gamepad", typeof(PlayerControllerLanderGamepad)),
            ("OculusGo", typeof(PlayerControllerLanderOculusGo)), ("Daydream", typeof(PlayerControllerLanderDaydream)) })
            EngineHost.RegisterResource("Prefabs/Player/PfbPlayerControllerLander" + suffix, ControllerPrefab("PfbPlayerControllerLander" + suffix, link));
        // One string sets both the headset override and the input device override.
        GameSettings.Instance.VRHeadsetOverride = GameSettings.Instance.InputDeviceOverride = device;
        lander = UnityEngine.Object.Instantiate(landerPrefab ?? LanderPrefab()).GetComponent<Lander>();
        var rigPrefab = RigPrefab();
        // Set on the prefab before instantiation, so the rig instance carries the Wave lander
        // controller.
        rigPrefab.GetComponent<PlayerRigAutoselect>().PfbWaveVRControllerLander = ControllerPrefab("PfbWaveVRControllerLander", typeof(PlayerControllerLanderWave));
        rig = UnityEngine.Object.Instantiate(rigPrefab);
        // The lander is enabled only now, after the rig exists, in the order the scene uses.
        lander.enabled = true;
        // Boot runs last, with the lander and the rig already in place.
        Boot();
    }
}
