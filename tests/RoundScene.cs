// Scene parts shared by the round, results, title ring and pause tests: support prefabs, the player's head, a lander with its gamepad controller.
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public abstract class RoundScene : WorldTest
{
    protected RoundScene()
    {
        // The AudioManager prefab gets five events, each with a one-second mono clip (44100
        // samples at 44100 Hz); all of them loop except game_timer_mid_alert.
        var audio = Prefab("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.AudioSourcePrefab = Prefab("Source", typeof(AudioSource));
        audio.Events = new[] { "game_timer_low_alert", "game_timer_mid_alert", "ship_flying", "ship_thruster", "score_add_tick" }
            .Select(n => new AudioEvent { Name = n, Loop = n != "game_timer_mid_alert", DeactivateWhenFinished = false, Clips = new[] { AudioClip.Create(n, 44100, 1, 44100, false) } }).ToArray();
        // Both support prefabs are registered as resources under Prefabs/Support before
        // AudioManager.EnsureInstance runs.
        EngineHost.RegisterResource("Prefabs/Support/AudioManager", audio.gameObject);
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", Prefab("ParticleManager", typeof(ParticleManager)));
        RegisterPrefabs();
        AudioManager.EnsureInstance();
        // The head is the MainCamera at (0, 5, -20); Player is built inactive so its head is
        // assigned before it wakes.
        var head = new GameObject("Head", typeof(Camera)) { tag = "MainCamera" };
        head.transform.position = new Vector3(0, 5, -20);
        var player = Inactive("Player");
        player.AddComponent<Player>().head = head.transform;
        player.SetActive(true);
    }

    /// <summary>
    /// The Rewired player whose axes and buttons the tests set to stand for the gamepad.
    /// </summary>
    protected static Rewired.Player Pad => Rewired.ReInput.players.GetPlayer("Lander1");

    protected static GameStateManager States => GameStateManager.Instance;

    // The state machine's own start: None, then FirstTimeStartup after five frames.
    protected static void Startup() => StepUntil(() => States.gameState == GameState.FirstTimeStartup);

    // The player holds the trigger (through the radial check, or to take off) until the lander flies, then lets go.
    protected static void Launch(Lander lander)
    {
        Pad.SetAxis("Thruster", 1);
        StepUntil(() => lander.landerState == Lander.LanderState.Flying);
        Pad.SetAxis("Thruster", 0);
    }

    protected static T Part<T>(GameObject parent, string path) where T : Component => Part(parent, path, typeof(T)).GetComponent<T>();

    protected static T Painted<T>(T renderer) where T : Renderer
    {
        // Gives the renderer a new Material so its sharedMaterial is not null, and returns the
        // same renderer so the call can wrap Part inline.
        renderer.sharedMaterial = new Material((Shader)null);
        return renderer;
    }

    // A lander as its prefab holds it, at its spawn point, and the gamepad controller that binds to it.
    protected static Lander MakeLander(Vector3 spawn)
    {
        // The lander is built inactive on the Lander layer so every reference is set before its
        // components wake; its spawn object sits at the same point.
        var go = Inactive("Lander");
        go.layer = LayerMask.NameToLayer("Lander");
        go.transform.position = spawn;
        go.AddComponent<SphereCollider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<Airfoil>();
        var l = go.AddComponent<Lander>();
        l.spawn = new GameObject("Spawn");
        l.spawn.transform.position = spawn;
        l.meshSpaceShip = Painted(Part<MeshRenderer>(go, "Mesh"));
        l.TimerText = Part<TextMeshPro>(go, "Timer");
        l.pfbWeapon = Prefab("Weapon", typeof(LanderWeapon));
        l.weaponSlot = Part(go, "WeaponSlot").transform;
        l.rotationPivot = Part(go, "Pivot").transform;
        l.pickupCollectionVolume = Part<PickupCollectionVolume>(go, "Pickups");
        l.renDestinationArrow = Part<MeshRenderer>(go, "Arrow/Mesh");
        l.landerLostIcon = Part(go, "LostIcon");
        // Only the nested Icon path under the lost icon is created here; the returned object is
        // not kept.
        Part(l.landerLostIcon, "PfbNotificationArrowLander/ArrowPickupCrate/Icon");
        l.landingScanner = Part<LanderLandingScanner>(go, "Scanner");
        l.thrusterBoostParticles = Part<ParticleSystem>(go, "Boost");
        l.thrusterRingParticles = Part<ParticleSystem>(go, "Rings");
        l.thrusterGroundParticles = Part<ParticleSystem>(go, "Ground");
        go.SetActive(true);

        // The controller is activated after the lander, so the lander is already active when the
        // controller's components wake; its gamepad input is added before PlayerControllerLander.
        var pad = Inactive("Controller");
        Part(pad, "Helper/HoldPoint");
        pad.AddComponent<PlayerControllerInputGamepad>();
        var c = pad.AddComponent<PlayerControllerLander>();
        c.meshObj = Part(pad, "Mesh");
        c.TriggerBone = Part(pad, "TriggerBone").transform;
        pad.SetActive(true);
        return l;
    }
}
