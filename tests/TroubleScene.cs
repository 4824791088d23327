// Scene and prefabs for the trouble and bullet hell tests: the player, the managers' resources, a lander and the bandits as the project would hold them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Each instance records logged exceptions as message plus stack trace, so tests can assert that
/// none occurred. It also seeds UnityEngine.Random with 7 so that random choices repeat between
/// runs.
/// </summary>
public abstract class BanditWorld : LanderWorld, IDisposable
{
    protected readonly List<string> Exceptions = new List<string>();
    readonly Application.LogCallback log;

    protected BanditWorld()
    {
        // Only LogType.Exception entries are kept; errors and warnings are ignored.
        log = (m, s, t) => { if (t == LogType.Exception) Exceptions.Add(m + s); };
        Application.logMessageReceived += log;
        UnityEngine.Random.InitState(7);
    }

    /// <summary>
    /// Unsubscribing needs the same delegate instance that is stored in log, because a new lambda
    /// would not match the subscribed one.
    /// </summary>
    public void Dispose() => Application.logMessageReceived -= log;

    /// <summary>
    /// Node and Part only reorder the arguments to Child, and Part also returns the requested
    /// component.
    /// </summary>
    protected static GameObject Node(string name, GameObject parent, params Type[] types) => Child(parent, name, types);

    protected static T Part<T>(string name, GameObject parent) where T : Component => Child(parent, name, typeof(T)).GetComponent<T>();

    /// <summary>
    /// Each call gives the renderer its own new material using the Standard shader.
    /// </summary>
    protected static R Mesh<R>(string name, GameObject parent) where R : Renderer
    {
        var r = Part<R>(name, parent);
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }

    /// <summary>
    /// The root gets the named layer and the listed components before fill adds children and sets
    /// fields, and Build turns the result into a prefab.
    /// </summary>
    protected static GameObject Tree(string name, string layer, Action<GameObject> fill, params Type[] types) => Build(() =>
    {
        var root = new GameObject(name, types) { layer = Layer(layer) };
        fill(root);
        return root;
    });

    // The lander scene with the player's rig, the particle effects the bandits need and the lander flying, held back by drag.
    protected void BuildBanditScene(params GameObject[] prefabs)
    {
        // BuildScene must run first, because the rig and the lander parts below are attached to
        // the Player and the lander it creates.
        BuildScene(prefabs);
        Player.Instance.movableRig = Part<PlayerMoveableRig>("Rig", Player.Instance.gameObject);
        var particles = Prefab("ParticleManager", typeof(ParticleManager)).GetComponent<ParticleManager>();
        // The two effects are MineLaser and SunglassesShine, neither with overrides. The manager
        // is registered under the Prefabs/Support/ParticleManager resource path.
        particles.Effects = new[] { LaserEffect(), new ParticleEffect { Name = "SunglassesShine", ParticlePrefab = Prefab("Shine", typeof(ParticleSystem)), Overrides = new ParticleEffectSystemType[0] } };
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", particles.gameObject);
        lander.landingScanner = Part<LanderLandingScanner>("Scanner", lander.gameObject);
        lander.thrusterRingParticles = Part<ParticleSystem>("Ring", lander.gameObject);
        lander.landerState = Lander.LanderState.Flying;
        lander.body.isKinematic = lander.body.useGravity = false;
        lander.body.drag = 2f;
        lander.body.mass = 5f;
    }

    /// <summary>
    /// The coin is worth 1 money; it serves as the reward pickup for both the wrecking bear and the
    /// magnet.
    /// </summary>
    protected static GameObject Coin() => Tree("Coin", "Collectible", p => p.GetComponent<Pickup>().ValueMoney = 1, typeof(SphereCollider), typeof(Pickup));

    protected static GameObject WreckingBear() => Tree("BearPassengerWrecking", "Friendly", p =>
    {
        var w = p.GetComponent<BearPassengerWrecking>();
        // The wrecking bear's collision mask is the Default layer, which is the layer the magnet
        // prefab is built on.
        w.CollisionMask = LayerMask.GetMask("Default");
        w.pfbRewardPickup = Coin();
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(BearPassengerWrecking));

    protected static GameObject PassengerPrefab() => Tree("Bear", "Friendly", p => { }, typeof(Rigidbody), typeof(SphereCollider), typeof(BearPassenger));

    // A silo whose one docking area stands at the given point.
    protected static Transform Dock(Vector3 at)
    {
        var dock = new GameObject("Dock").transform;
        dock.position = at;
        // The silo is a separate object and not the dock's parent. Tests find a landed bandit
        // through the returned dock's children.
        new GameObject("Silo", typeof(TroubleSource)).GetComponent<TroubleSource>().banditDockingAreas = new[] { dock };
        return dock;
    }

    protected static GameObject LauncherPrefab() => Tree("BanditMissileLauncher", "Default", p =>
    {
        var l = p.GetComponent<BanditMissileLauncher>();
        l.tfmTurretPivot = Node("Turret", p).transform;
        l.tfmLaunchPoint = Node("LaunchPoint", l.tfmTurretPivot.gameObject).transform;
        // The launch point sits 1 up and 2 forward from the turret pivot, so it turns with the
        // pivot.
        l.tfmLaunchPoint.localPosition = new Vector3(0f, 1f, 2f);
        l.tfmExclamationPoint = Node("Exclamation", p).transform;
    }, typeof(BoxCollider), typeof(BanditMissileLauncher));

    protected static GameObject MissilePrefab() => Tree("BanditMissile", "Projectile", p =>
    {
        var body = p.GetComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 2f;
        p.GetComponent<SphereCollider>().radius = 0.3f;
        // Around the missile's 0.3 collider sits a trigger-only child of radius 3 that carries
        // BanditMissileMissTrigger.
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
        // The rotator is a child part of the dropper, and the mine dropper test checks that both
        // are destroyed.
        d.rotator = Part<BanditMineRotator>("Rotator", p);
    }, typeof(BoxCollider), typeof(BanditMineDropper));

    protected static GameObject MinePrefab(string name = "BanditMine") => Tree(name, "Projectile", p =>
    {
        // The mine is kinematic, turns through AutoMoverRotateY, and carries a BanditMineTrigger
        // child.
        p.GetComponent<Rigidbody>().isKinematic = true;
        Part<BanditMineTrigger>("Trigger", p);
    }, typeof(Rigidbody), typeof(SphereCollider), typeof(AutoMoverRotateY), typeof(BanditMine));

    protected static GameObject DrillPrefab() => Tree("ProjectileDrill", "Projectile", p =>
    {
        p.GetComponent<Rigidbody>().useGravity = false;
        // The drill has no gravity, a trigger box collider and a trail child.
        p.GetComponent<BoxCollider>().isTrigger = true;
        Part<TrailRenderer>("Trail", p);
    }, typeof(Rigidbody), typeof(BoxCollider), typeof(BanditDrill));

    // The MineLaser particle effect: a beam ten long whose solid box hits what it touches.
    protected static ParticleEffect LaserEffect() => new ParticleEffect { Name = "MineLaser", Overrides = new ParticleEffectSystemType[0],
        ParticlePrefab = Tree("MineLaser", "Projectile", p => p.GetComponent<BoxCollider>().size = new Vector3(10f, 0.5f, 0.5f), typeof(ParticleSystem), typeof(BoxCollider), typeof(MineLaser)) };

    protected static GameObject MagnetPrefab() => Tree("BanditMagnet", "Default", p =>
    {
        // The magnet has no gravity and pays out a coin. Its Magnet child holds the beam renderer
        // and particles, and its scan sphere carries BanditScanBubble.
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
        // Enum.GetNames returns the names sorted by their underlying values. Each setting gets its
        // own Skybox material named after it, plus empty enable and disable lists.
        sky.Settings = Array.ConvertAll(Enum.GetNames(typeof(SkyboxSettingNames)), n => new SkyboxSettings
        { Name = n, SkyboxMaterial = new Material(Shader.Find("Skybox")) { name = n }, DisableWhileInThisSetting = new List<GameObject>(), EnableWhileInThisSetting = new List<GameObject>() });
        // The configured object is a prefab; Instantiate places a copy of it in the scene.
        UnityEngine.Object.Instantiate(sky.gameObject);
    }

    /// <summary>
    /// The honey orb's HoneyTrail is a TrailRenderer on a child.
    /// </summary>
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
        // Each arm gets Elbow and Wrist children and a Hand with a gravity-free Rigidbody of drag
        // 10. The arm returns the named object held under that hand.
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
        // The left hand holds PfbBanditMagnet/Magnet/MagnetEffect/Mesh1_Model. The right hand
        // holds GunHolder, with an Animator and the boss's single gun point.
        Mesh<MeshRenderer>("Mesh1_Model", Node("MagnetEffect", Node("Magnet", Arm("Left", "PfbBanditMagnet"))));
        var holder = Arm("Right", "GunHolder");
        Part<Animator>("BossHand", holder);
        p.GetComponent<BanditBulletHellBoss>().GunPoints = new[] { Node("GunPoint", holder).transform };
        var raccoon = Node("RaccoonMaster", Node("RaccoonMinePlatform", Node("Visuals", Node("BanditCockpit", p))), typeof(Animator));
        Mesh<MeshRenderer>("RaccoonMaster:RaccoonMesh", raccoon);
        var joint = raccoon;
        // Each joint is nested under the one before it, from Hips down to Glasses, all below
        // RaccoonMaster.
        foreach (var j in new[] { "Hips", "Back", "Neck", "HeadPhysics", "Head", "Glasses" }) joint = Node("RaccoonMaster:Joint" + j, joint);
    }, typeof(Rigidbody), typeof(BanditBulletHellBoss));
}
