// Scene and prefabs for the trouble and bullet hell tests: the player, the managers' resources, a lander and the bandits as the project would hold them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public abstract class BanditWorld : WorldTest, IDisposable
{
    protected readonly List<string> Exceptions = new List<string>();
    readonly Application.LogCallback log;
    protected Lander Lander;

    protected BanditWorld()
    {
        log = (m, s, t) => { if (t == LogType.Exception) Exceptions.Add(m + s); };
        Application.logMessageReceived += log;
        UnityEngine.Random.InitState(7);
    }

    public void Dispose() => Application.logMessageReceived -= log;

    protected static GameObject Node(string name, GameObject parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    protected static T Part<T>(string name, GameObject parent) where T : Component => Node(name, parent, typeof(T)).GetComponent<T>();

    protected static R Mesh<R>(string name, GameObject parent) where R : Renderer
    {
        var r = Part<R>(name, parent);
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }

    protected static GameObject Tree(string name, string layer, Action<GameObject> fill, params Type[] types) => EngineHost.BuildPrefab(() =>
    {
        var root = new GameObject(name, types);
        root.layer = LayerMask.NameToLayer(layer);
        fill(root);
        return root;
    });

    // The player rig, the audio, particle and popup resources, the given prefabs and a flying lander at the origin.
    protected void BuildScene(params GameObject[] prefabs)
    {
        var camera = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
        var player = new GameObject("Player", typeof(Player)).GetComponent<Player>();
        player.head = camera.transform;
        player.movableRig = Part<PlayerMoveableRig>("Rig", player.gameObject);

        var clip = AudioClip.Create("clip", 44100, 1, 44100, false);
        var audio = Prefab("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.AudioSourcePrefab = Prefab("Source", typeof(AudioSource));
        audio.Events = Array.ConvertAll(new[] { "ship_flying", "ship_thruster", "game_timer_low_alert", "bandit_magnet_beam" }, n => new AudioEvent { Name = n, Clips = new[] { clip }, Loop = true });
        UnityEngine.Object.Instantiate(audio.gameObject).name = "AudioManager";

        var particles = Prefab("ParticleManager", typeof(ParticleManager)).GetComponent<ParticleManager>();
        particles.Effects = new[] { LaserEffect(), new ParticleEffect { Name = "SunglassesShine", ParticlePrefab = Prefab("Shine", typeof(ParticleSystem)), Overrides = new ParticleEffectSystemType[0] } };
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", particles.gameObject);

        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessage", Tree("PfbPopupMessage", "Default", p => Part<TextMeshPro>("Text", p), typeof(GamePopupMessage)));
        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessageLOC", Tree("PfbPopupMessageLOC", "Default", p => Node("Text", p, typeof(TextMeshPro), typeof(I2.Loc.Localize)), typeof(GamePopupMessage)));
        RegisterPrefabs(prefabs);

        Lander = UnityEngine.Object.Instantiate(LanderPrefab()).GetComponent<Lander>();
        Lander.landerState = Lander.LanderState.Flying;
        Lander.body.isKinematic = false;
        Lander.body.useGravity = false;
    }

    static GameObject LanderPrefab() => Tree("Lander", "Lander", p =>
    {
        p.GetComponent<SphereCollider>().radius = 1f;
        p.GetComponent<Rigidbody>().drag = 2f;
        p.GetComponent<Rigidbody>().mass = 5f;
        var l = p.GetComponent<Lander>();
        l.trails = new TrailRenderer[0];
        l.thrusters = new ParticleSystem[0];
        l.thrusterGroundParticles = l.thrusterBoostParticles = l.thrusterRingParticles = Part<ParticleSystem>("Thrust", p);
        l.pickupCollectionVolume = Part<PickupCollectionVolume>("Pickups", p);
        l.meshSpaceShip = Mesh<MeshRenderer>("Ship", p);
        l.pfbWeapon = Prefab("Weapon", typeof(LanderWeapon));
        l.weaponSlot = Node("WeaponSlot", p).transform;
        l.rotationPivot = Node("Pivot", p).transform;
        l.ThrustCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        l.TimerText = Part<TextMeshPro>("Timer", p);
        l.renDestinationArrow = Mesh<MeshRenderer>("Arrow", Node("ArrowPivot", p));
        l.landingScanner = Part<LanderLandingScanner>("Scanner", p);
        l.landingScanner.rayTargets = new Transform[0];
        l.landerLostIcon = Node("LostIcon", p);
        Node("Icon", Node("ArrowPickupCrate", Node("PfbNotificationArrowLander", l.landerLostIcon)));
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(Lander));

    protected static GameObject Coin() => Tree("Coin", "Collectible", p => p.GetComponent<Pickup>().ValueMoney = 1, typeof(SphereCollider), typeof(Pickup));

    protected static GameObject WreckingBear() => Tree("BearPassengerWrecking", "Friendly", p =>
    {
        var w = p.GetComponent<BearPassengerWrecking>();
        w.CollisionMask = LayerMask.GetMask("Default");
        w.pfbRewardPickup = Coin();
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(BearPassengerWrecking));

    protected static GameObject PassengerPrefab() => Tree("Bear", "Friendly", p => { }, typeof(Rigidbody), typeof(SphereCollider), typeof(BearPassenger));

    // A silo whose one docking area stands at the given point.
    protected static Transform Dock(Vector3 at)
    {
        var dock = new GameObject("Dock").transform;
        dock.position = at;
        new GameObject("Silo", typeof(TroubleSource)).GetComponent<TroubleSource>().banditDockingAreas = new[] { dock };
        return dock;
    }

    protected static GameObject LauncherPrefab() => Tree("BanditMissileLauncher", "Default", p =>
    {
        var l = p.GetComponent<BanditMissileLauncher>();
        l.tfmTurretPivot = Node("Turret", p).transform;
        l.tfmLaunchPoint = Node("LaunchPoint", l.tfmTurretPivot.gameObject).transform;
        l.tfmLaunchPoint.localPosition = new Vector3(0f, 1f, 2f);
        l.tfmExclamationPoint = Node("Exclamation", p).transform;
    }, typeof(BoxCollider), typeof(BanditMissileLauncher));

    protected static GameObject MissilePrefab() => Tree("BanditMissile", "Projectile", p =>
    {
        var body = p.GetComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 2f;
        p.GetComponent<SphereCollider>().radius = 0.3f;
        var miss = Node("MissTrigger", p, typeof(SphereCollider), typeof(BanditMissileMissTrigger));
        miss.GetComponent<SphereCollider>().isTrigger = true;
        miss.GetComponent<SphereCollider>().radius = 3f;
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(BanditMissile));

    protected static GameObject DropperPrefab() => Tree("BanditMineDropper", "Default", p =>
    {
        var d = p.GetComponent<BanditMineDropper>();
        d.tfmTurretPivot = Node("Turret", p).transform;
        d.tfmLaunchPoint = Node("LaunchPoint", d.tfmTurretPivot.gameObject).transform;
        d.tfmExclamationPoint = Node("Exclamation", p).transform;
        d.rotator = Part<BanditMineRotator>("Rotator", p);
    }, typeof(BoxCollider), typeof(BanditMineDropper));

    protected static GameObject MinePrefab(string name = "BanditMine") => Tree(name, "Projectile", p =>
    {
        p.GetComponent<Rigidbody>().isKinematic = true;
        Part<BanditMineTrigger>("Trigger", p);
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(AutoMoverRotateY), typeof(BanditMine));

    protected static GameObject DrillPrefab() => Tree("ProjectileDrill", "Projectile", p =>
    {
        p.GetComponent<Rigidbody>().useGravity = false;
        p.GetComponent<BoxCollider>().isTrigger = true;
        Part<TrailRenderer>("Trail", p);
    }, typeof(Rigidbody), typeof(BoxCollider), typeof(BanditDrill));

    // The MineLaser particle effect: a beam ten long whose solid box hits what it touches.
    protected static ParticleEffect LaserEffect() => new ParticleEffect { Name = "MineLaser", Overrides = new ParticleEffectSystemType[0],
        ParticlePrefab = Tree("MineLaser", "Projectile", p => p.GetComponent<BoxCollider>().size = new Vector3(10f, 0.5f, 0.5f), typeof(ParticleSystem), typeof(BoxCollider), typeof(MineLaser)) };

    protected static GameObject MagnetPrefab() => Tree("BanditMagnet", "Default", p =>
    {
        p.GetComponent<Rigidbody>().useGravity = false;
        var m = p.GetComponent<BanditMagnet>();
        m.pfbRewardPickup = Coin();
        var magnet = Node("Magnet", p);
        m.MagnetTransform = magnet.transform;
        m.MagnetEffectRenderer = Mesh<MeshRenderer>("Effect", Node("Beam", magnet));
        m.MagnetEffectParticles = Part<ParticleSystem>("Particles", magnet);
        m.ScanSphere = Mesh<MeshRenderer>("Scan", p);
        m.ScanSphere.gameObject.AddComponent<BanditScanBubble>();
        m.ExclamationPoint = Node("Exclamation", p).transform;
    }, typeof(Rigidbody), typeof(BoxCollider), typeof(BanditMagnet));

    // The skybox manager a level holds, with its Day, Night and Summer settings in enum order.
    protected static void Sky()
    {
        var sky = Prefab("SkyboxManager", typeof(SkyboxManager)).GetComponent<SkyboxManager>();
        sky.SkyboxLerpMaterial = new Material(Shader.Find("Lerp"));
        sky.Settings = Array.ConvertAll(Enum.GetNames(typeof(SkyboxSettingNames)), n => new SkyboxSettings
        { Name = n, SkyboxMaterial = new Material(Shader.Find("Skybox")) { name = n }, DisableWhileInThisSetting = new List<GameObject>(), EnableWhileInThisSetting = new List<GameObject>() });
        UnityEngine.Object.Instantiate(sky.gameObject);
    }

    protected static GameObject HoneyPrefab() => Tree("PickupHoneyBigOrb", "Collectible", p => p.GetComponent<PickupHoney>().HoneyTrail = Part<TrailRenderer>("Trail", p),
        typeof(Rigidbody), typeof(SphereCollider), typeof(PickupHoney));

    protected static GameObject BossPrefab() => Tree("BanditBulletHellBoss", "Default", p =>
    {
        p.GetComponent<Rigidbody>().isKinematic = true;
        var screen = Node("ScoreBillboardMobile", Node("ScoreBillboard", p));
        Mesh<MeshRenderer>("TVScreen", screen);
        Mesh<MeshRenderer>("IconMoneyMesh", screen);
        Part<TextMeshPro>("TextCoins", screen);
        Part<TextMeshPro>("TextAnger", screen);
        GameObject Arm(string side, string hand)
        {
            var arm = Node(side, p);
            Node(side + "Elbow", arm);
            Node(side + "Wrist", arm);
            var h = Node(side + "Hand", arm, typeof(Rigidbody));
            h.GetComponent<Rigidbody>().useGravity = false;
            h.GetComponent<Rigidbody>().drag = 10f;
            return Node(hand, h);
        }
        Mesh<MeshRenderer>("Mesh1_Model", Node("MagnetEffect", Node("Magnet", Arm("Left", "PfbBanditMagnet"))));
        var holder = Arm("Right", "GunHolder");
        Part<Animator>("BossHand", holder);
        p.GetComponent<BanditBulletHellBoss>().GunPoints = new[] { Node("GunPoint", holder).transform };
        var raccoon = Node("RaccoonMaster", Node("RaccoonMinePlatform", Node("Visuals", Node("BanditCockpit", p))), typeof(Animator));
        Mesh<MeshRenderer>("RaccoonMaster:RaccoonMesh", raccoon);
        var joint = raccoon;
        foreach (var j in new[] { "Hips", "Back", "Neck", "HeadPhysics", "Head", "Glasses" }) joint = Node("RaccoonMaster:Joint" + j, joint);
    }, typeof(Rigidbody), typeof(BanditBulletHellBoss));
}
