// Scene for the delivery tests: the support resources, player, a lander with its winch, drop-off zones, order and passenger prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Base for the delivery tests: BuildScene boots a scene with one lander and a DropoffManager, Zone
/// adds drop-off zones under a shared parent, and the prefab helpers build orders, passengers and
/// their reward coin.
/// </summary>
public abstract class DeliveryScene : WorldTest
{
    protected Lander Lander;
    protected DropoffManager Manager;
    protected readonly List<DropoffZone> Zones = new List<DropoffZone>();
    /// <summary>
    /// Filled by the log handler that BuildScene adds, with the message and stack trace of each
    /// logged exception; AssertNoExceptions shows the first three.
    /// </summary>
    protected readonly List<string> Exceptions = new List<string>();
    protected GameObject Coin;
    /// <summary>
    /// Parent of every zone that Zone creates; BuildScene also gives it to the manager as its only
    /// permanent drop-off object.
    /// </summary>
    GameObject zones;

    protected static int Layer(string name) => LayerMask.NameToLayer(name);

    /// <summary>
    /// A null parent leaves the object at the scene root; with a parent, false keeps the new
    /// object's local transform, so the child sits at the parent's origin. Components are added in
    /// the order given.
    /// </summary>
    protected static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    protected static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name, typeof(T)).GetComponent<T>();

    /// <summary>
    /// A material built from a null shader, used for every renderer in this scene.
    /// </summary>
    static Material Mat() => new Material((Shader)null);

    // Boots the game with the support resources, the given prefabs (PrefabNames ones at their index) and a lander at the origin.
    protected void BuildScene(params GameObject[] prefabs)
    {
        Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) Exceptions.Add(m + s); };
        var names = Enum.GetNames(typeof(PrefabNames));
        var manager = EngineHost.BuildPrefab(() => new GameObject("PrefabManager", typeof(PrefabManager))).GetComponent<PrefabManager>();
        // One entry per PrefabNames name in the order GetNames gives, holding the first passed
        // prefab with that name or null, followed by each passed prefab whose name is not in the
        // enum. E.g. passing one prefab named after a PrefabNames member and one named Extra gives
        // every enum slot, that one filled and the rest null, then an Extra entry.
        manager.Prefabs = names.Select(n => (n, prefabs.FirstOrDefault(p => p.name == n)))
            .Concat(prefabs.Where(p => !names.Contains(p.name)).Select(p => (p.name, p)))
            .Select(x => new PrefabInfo { Name = x.Item1, PfbGameObject = x.Item2, Overrides = new PrefabOverride[0] }).ToArray();
        EngineHost.RegisterResource("Prefabs/Support/PrefabManager", manager.gameObject);
        // Registers the audio, particle and two popup resources; the lambda returns the plain
        // popup, and the result is not used here.
        EngineHost.BuildPrefab(() =>
        {
            var audio = new GameObject("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
            audio.AudioSourcePrefab = new GameObject("Source", typeof(AudioSource));
            var clip = AudioClip.Create("clip", 1000, 1, 1000, false);
            // Each listed event gets the same one-second mono clip: 1000 samples at 1000 Hz.
            audio.Events = new[] { "ship_flying", "ship_thruster", "game_timer_low_alert", "game_timer_mid_alert", "del_timer_bg", "ship_pickup_trail", "wreck_bear_spinning", "black_hole_idle" }
                .Select(n => new AudioEvent { Name = n, Clips = new[] { clip } }).ToArray();
            EngineHost.RegisterResource("Prefabs/Support/AudioManager", audio.gameObject);
            var particles = new GameObject("ParticleManager", typeof(ParticleManager)).GetComponent<ParticleManager>();
            particles.Effects = new ParticleEffect[0];
            EngineHost.RegisterResource("Prefabs/Support/ParticleManager", particles.gameObject);
            var popup = new GameObject("PfbPopupMessage", typeof(GamePopupMessage));
            Child(popup, "Text", typeof(TextMeshPro));
            EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessage", popup);
            var popupLoc = new GameObject("PfbPopupMessageLOC", typeof(GamePopupMessage));
            Child(popupLoc, "Text", typeof(TextMeshPro), typeof(I2.Loc.Localize));
            EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessageLOC", popupLoc);
            return popup;
        });
        // Boot runs only after both resource groups are registered.
        Boot();
        AudioManager.EnsureInstance();
        // Golden bears are switched off for every delivery test.
        GameSettings.Instance.GameOptionGoldenBears = false;
        Child(null, "Camera", typeof(Camera)).tag = "MainCamera";
        var player = new GameObject("Player");
        // The player and the controller stay inactive while their components are added and wired,
        // so in Unity their Awake and OnEnable run only on SetActive(true), with head, mesh,
        // trigger bone and HoldPoint already set.
        player.SetActive(false);
        player.AddComponent<Player>().head = Child(player, "Head").transform;
        player.SetActive(true);
        var pad = new GameObject("Controller");
        pad.SetActive(false);
        pad.AddComponent<LineRenderer>();
        pad.AddComponent<PlayerControllerInput>();
        var control = pad.AddComponent<PlayerControllerLander>();
        control.meshObj = Child(pad, "Mesh");
        control.TriggerBone = Child(pad, "Trigger").transform;
        Child(Child(pad, "Helper"), "HoldPoint");
        pad.SetActive(true);
        Lander = UnityEngine.Object.Instantiate(LanderPrefab()).GetComponent<Lander>();
        Manager = new GameObject("DropoffManager", typeof(DropoffManager)).GetComponent<DropoffManager>();
        Manager.permanentDropoffObjs = new[] { zones = new GameObject("Zones") };
        // Returns once the start-up state is reached, so each test begins from FirstTimeStartup.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
    }

    // The coin a passenger pays out on delivery.
    protected GameObject CoinPrefab() => Coin = EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject("PfbPickupHoney", typeof(Rigidbody), typeof(SphereCollider), typeof(PickupHoney)) { layer = Layer("Collectible") };
        var honey = go.GetComponent<PickupHoney>();
        honey.HoneyTrail = Add<TrailRenderer>(go, "Trail");
        honey.ValueMoney = 1;
        return go;
    });

    // The hexagon counter a mission shows (Prefabs' PfbPickupUI).
    protected static GameObject PickupUIPrefab() => EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject("PfbPickupUI", typeof(PickupUI));
        var ui = go.GetComponent<PickupUI>();
        ui.iconsEmpty = Child(go, "Empty").transform;
        ui.iconsFull = Child(go, "Full").transform;
        // Three empty and three full icons under separate parents, named E0 to E2 and F0 to F2.
        for (int i = 0; i < 3; i++) { Child(ui.iconsEmpty.gameObject, "E" + i); Child(ui.iconsFull.gameObject, "F" + i); }
        ui.CountText = Add<TextMeshPro>(go, "Count");
        return go;
    });

    static GameObject LanderPrefab()
    {
        // The winch is built as its own prefab first and assigned to the lander as pfbWeapon.
        var winch = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("Winch", typeof(LanderWinch));
            var w = go.GetComponent<LanderWinch>();
            w.winchBase = Child(go, "Base").transform;
            w.tfmWinchRetract = Child(go, "Retract").transform;
            // Two chain links under the base, each a jointed body with a sphere-collider child
            // named Chain.
            w.winchChain = Enumerable.Range(0, 2).Select(i =>
            {
                var link = Child(w.winchBase.gameObject, "Link" + i, typeof(Rigidbody), typeof(ConfigurableJoint));
                Child(link, "Chain", typeof(SphereCollider));
                return link.transform;
            }).ToArray();
            var tip = Child(go, "Tip", typeof(Rigidbody), typeof(ConfigurableJoint), typeof(ConnectionSlotHost));
            w.winchTip = tip.transform;
            var male = Add<ConnectionSlotMale>(tip, "Slot");
            // The tip's male slot filters for Winch and is the host's male side; passengers get
            // the matching female slot on the WinchSlot layer.
            male.slotConnectType = ConnectionSlotFemale.SlotConnectFilter.Winch;
            tip.GetComponent<ConnectionSlotHost>().hostMale = male;
            w.tfmWinchSlot = male.transform;
            w.dropTarget = Child(go, "Drop");
            w.pickupTarget = Child(go, "Pick");
            w.chainLineRenderer = Add<LineRenderer>(go, "Line");
            // The chain line has four points.
            w.chainLineRenderer.positionCount = 4;
            w.snapLineRenderer = Add<LineRenderer>(go, "Snap");
            return go;
        });
        return EngineHost.BuildPrefab(() =>
        {
            // On the Lander layer, one of the two layers in every zone's PlayerMask.
            var go = new GameObject("Lander", typeof(Rigidbody), typeof(SphereCollider), typeof(Airfoil), typeof(Lander)) { layer = Layer("Lander") };
            var l = go.GetComponent<Lander>();
            l.body = go.GetComponent<Rigidbody>();
            l.meshSpaceShip = Add<MeshRenderer>(go, "Mesh");
            l.meshSpaceShip.sharedMaterials = new[] { Mat() };
            l.TimerText = Add<TextMeshPro>(go, "Timer");
            l.pfbWeapon = winch;
            l.weaponSlot = Child(go, "WeaponSlot").transform;
            l.rotationPivot = Child(go, "Pivot").transform;
            l.pickupCollectionVolume = Add<PickupCollectionVolume>(go, "Collect");
            // Empty arrays, not null, for thrusters and trails.
            l.thrusters = new ParticleSystem[0];
            l.trails = new TrailRenderer[0];
            // One particle system serves as the ground, boost and ring particles.
            l.thrusterGroundParticles = l.thrusterBoostParticles = l.thrusterRingParticles = Add<ParticleSystem>(go, "Particles");
            l.renDestinationArrow = Add<MeshRenderer>(Child(go, "ArrowRoot"), "Arrow");
            l.landerLostIcon = Child(go, "LostIcon");
            Child(Child(Child(l.landerLostIcon, "PfbNotificationArrowLander"), "ArrowPickupCrate"), "Icon");
            l.landingScanner = Add<LanderLandingScanner>(go, "Scanner");
            l.landingScanner.rayTargets = new Transform[0];
            // Linear(0, 1, 1, 1) has value 1 at both time 0 and time 1, so the thrust curve is
            // flat at 1.
            l.ThrustCurve = AnimationCurve.Linear(0, 1, 1, 1);
            return go;
        });
    }

    // An order prefab: a waiting bear with its bubble, turning into the named passenger.
    protected static GameObject OrderPrefab<T>(PrefabNames name, PrefabNames passenger) where T : BearOrder => EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject(name.ToString(), typeof(Rigidbody), typeof(CapsuleCollider), typeof(T)) { layer = Layer("Friendly") };
        var order = go.GetComponent<T>();
        order.pfbPassenger = passenger;
        order.tfmOrderBubble = Child(go, "Bubble").transform;
        return go;
    });

    // A passenger prefab: body, winch connector and the mission component, filled by the caller.
    protected GameObject PassengerPrefab<T>(PrefabNames name, Action<GameObject, T> fill = null) where T : BearPassenger
    {
        // Builds the coin once if no test has, so every passenger's pfbRewardPickup refers to it.
        if (Coin == null) CoinPrefab();
        return EngineHost.BuildPrefab(() => Passenger(name, fill));
    }

    GameObject Passenger<T>(PrefabNames name, Action<GameObject, T> fill) where T : BearPassenger
    {
        var go = new GameObject(name.ToString(), typeof(Rigidbody), typeof(CapsuleCollider), typeof(ConnectionSlotHost), typeof(T)) { layer = Layer("Friendly") };
        var host = go.GetComponent<ConnectionSlotHost>();
        var female = Child(go, "Slot", typeof(SphereCollider), typeof(ConnectionSlotFemale));
        // The female slot is a trigger sphere on the WinchSlot layer and is the host's female
        // side.
        female.layer = Layer("WinchSlot");
        female.GetComponent<SphereCollider>().isTrigger = true;
        host.hostFemale = female.GetComponent<ConnectionSlotFemale>();
        var p = go.GetComponent<T>();
        p.Connector = host;
        p.pfbRewardPickup = Coin;
        // fill runs last, so a test can change any field set above.
        fill?.Invoke(go, p);
        return go;
    }

    // A drop-off zone in the scene: landing trigger, status light and the ring over it.
    protected DropoffZone Zone(Vector3 position, GameObject[] orders, float[] weights = null)
    {
        var go = Child(zones, "DropoffZone");
        // Kept inactive until every field is set, so in Unity the zone's Awake and OnEnable see
        // the filled collider, masks, orders and ring.
        go.SetActive(false);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // The trigger is 6 by 2 by 6 around the zone's position, so it spans one unit above and
        // one below it.
        box.size = new Vector3(6, 2, 6);
        var zone = go.AddComponent<DropoffZone>();
        zone.PlayerMask = LayerMask.GetMask("Lander", "Friendly");
        zone.WorldMask = LayerMask.GetMask("WorldSolid");
        zone.OrderPrefabs = orders;
        // Without weights every order gets weight 1; three orders give {1, 1, 1}.
        zone.OrderPrefabWeights = weights ?? orders.Select(o => 1f).ToArray();
        zone.tfmLanding = Child(go, "Landing").transform;
        zone.StatusRenderer = Add<MeshRenderer>(go, "Status");
        zone.StatusRenderer.sharedMaterial = Mat();
        zone.StatusRenderer.sharedMaterial.SetColor("_ColorTop", Color.yellow);
        zone.StatusRenderer.sharedMaterial.SetColor("_ColorBottom", Color.red);
        var parent = Child(go, "RingParent");
        // The ring sits 6 units above the zone.
        parent.transform.localPosition = Vector3.up * 6;
        var ring = Child(parent, "Ring", typeof(SphereCollider), typeof(DropoffRing));
        ring.GetComponent<SphereCollider>().isTrigger = true;
        zone.DropoffRing = ring.GetComponent<DropoffRing>();
        zone.DropoffRing.TfmParent = parent.transform;
        zone.DropoffRing.Ring = Add<MeshRenderer>(ring, "Mesh");
        zone.DropoffRing.Ring.sharedMaterial = Mat();
        go.SetActive(true);
        // Zones lists every zone made, in creation order.
        Zones.Add(zone);
        return zone;
    }

    protected void StartGame()
    {
        GameStateManager.Instance.ChangeGameState(GameState.Game);
        EngineHost.Step();
    }

    protected void MoveLander(Vector3 position)
    {
        Lander.transform.position = position;
        EngineHost.Step(2);
    }

    // Takes off, then flies into the zone's trigger and waits for the passenger on the winch.
    protected BearPassenger PickUp(DropoffZone zone)
    {
        // The lander must be Flying before it is moved; it is then placed one unit above the zone,
        // on the top face of its trigger, and the method waits until a passenger is on the winch.
        Lander.PlayTakeOffSeq();
        StepUntil(() => Lander.landerState == Lander.LanderState.Flying);
        MoveLander(zone.transform.position + Vector3.up);
        StepUntil(() => Lander.CurrentPassenger != null);
        return Lander.CurrentPassenger;
    }

    protected void WaitDropoffReady(DropoffZone zone) => StepUntil(() => zone.Status == DropoffStatus.DropoffReady);

    /// <summary>
    /// The failure message joins up to the first three recorded exceptions, one per line.
    /// </summary>
    protected void AssertNoExceptions() => Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions.Take(3)));
}
