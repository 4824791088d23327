// Golden bear fragments and the coin frenzy (PickupManager), the golden car, golden eggs and their birds.
using System.Reflection;
using UnityEngine;
using Xunit;

public class GoldenTests : LanderWorld
{
    static GameObject Orb() => PickupPrefab<PickupHoney>("PfbPickupHoneyOrb", 1);
    static PickupManager Manager => PickupManager.Instance;

    /// <summary>
    /// Scene with the honey orb, the golden bear and the fragment prefabs; the frenzy coins are
    /// counted as PickupHoney instances.
    /// </summary>
    void BuildBearScene() => BuildScene(Orb(), PickupPrefab<PickupGoldenBear>("PfbPickupGoldenBear"), PickupPrefab<PickupGoldenBearFragment>("PfbPickupGoldenBearFragment"));

    /// <summary>
    /// Takes a fragment reward and moves it onto the lander's path along z. A null reward makes the
    /// position assignment throw, failing the test.
    /// </summary>
    GameObject Fragment(float z)
    {
        var f = Manager.TrySpawnGoldenBearFragmentReward();
        f.transform.position = new Vector3(0, 0, z);
        return f;
    }

    /// <summary>
    /// Waits for the frenzy, then checks that exactly FrenzyCoinCount coins exist. It steps
    /// FrenzyDuration in frames plus 20 spare, for example 10 s at 1/60 gives 620, after which
    /// invincibility is off and no coins remain.
    /// </summary>
    void AssertFrenzyCoinsThenEnd()
    {
        StepUntil(() => lander.Invincible);
        Assert.Equal(Manager.FrenzyCoinCount, TypedObjectTracking<PickupHoney>.Instances.Count);
        EngineHost.Step((int)(Manager.FrenzyDuration / EngineHost.FrameStep) + 20);
        Assert.False(lander.Invincible);
        Assert.Empty(TypedObjectTracking<PickupHoney>.Instances);
    }

    [Fact] // Fragments swept up fill the hidden golden bear; collecting it starts the frenzy, and a new bear waits after it.
    public void FragmentsFillTheGoldenBearWhoseCollectionStartsTheFrenzy()
    {
        BuildBearScene();
        StartRound();
        // Fragments go at z = 10, 15, 20 and so on. Once the bear's full count is out, no further
        // fragment is given.
        for (int i = 0; i < GameSettings.Instance.GoldenBearFragments; i++) Fragment(10 + 5 * i);
        Assert.Null(Manager.TrySpawnGoldenBearFragmentReward());
        var bear = TypedObjectTracking<PickupGoldenBear>.Instances[0];
        // The bear cannot be collected while it is not full.
        Assert.False(bear.IsColliderEnabled());
        // Flying to z = 40 sweeps up the fragments laid along the way.
        FlyTo(new Vector3(0, 0, 40));
        EngineHost.Step(20);
        Assert.True(bear.IsFull() && bear.IsColliderEnabled());
        Assert.False(lander.Invincible);
        FlyTo(bear.transform.position);
        AssertFrenzyCoinsThenEnd();
        // The collected bear is destroyed, and exactly one new bear is waiting.
        Assert.True(bear == null);
        Assert.Single(TypedObjectTracking<PickupGoldenBear>.Instances);
    }

    [Fact] // With the immediate start a fragment starts the frenzy at once; no fragment comes during a frenzy, none with golden bears off.
    public void FragmentWithImmediateStartStartsTheFrenzy()
    {
        BuildBearScene();
        GameSettings.Instance.GameOptionGoldenBearsImmediateStart = true;
        StartRound();
        Fragment(10);
        FlyTo(new Vector3(0, 0, 20));
        StepUntil(() => lander.Invincible);
        // No fragment is given while the frenzy runs.
        Assert.Null(Manager.TrySpawnGoldenBearFragmentReward());
        AssertFrenzyCoinsThenEnd();
        // After the frenzy a fragment comes again, but turning golden bears off blocks both the
        // fragment and the drop check.
        Assert.NotNull(Manager.TrySpawnGoldenBearFragmentReward());
        GameSettings.Instance.GameOptionGoldenBears = false;
        Assert.Null(Manager.TrySpawnGoldenBearFragmentReward());
        Assert.False(Manager.GoldenDropChanceCheck());
    }

    [Fact] // A fragment that expires shrinks away and is gone, so it no longer counts against the bear.
    public void ExpiredFragmentsMakeRoomForNewOnes()
    {
        BuildBearScene();
        // With a lifetime of 1, 75 frames are enough for every fragment to expire.
        GameSettings.Instance.GoldenBearFragmentLifetime = 1;
        StartRound();
        for (int i = 0; i < GameSettings.Instance.GoldenBearFragments; i++) Fragment(10 + 5 * i);
        EngineHost.Step(75);
        Assert.NotNull(Manager.TrySpawnGoldenBearFragmentReward());
    }

    [Fact] // The drop chance grows by its step each check, so with a step of 0.34 no more than two checks in a row miss.
    public void GoldenDropChanceGrowsUntilAHitStartsItAgain()
    {
        BuildBearScene();
        GameSettings.Instance.GoldenBearFragmentSpawnOnDropoffChancePerPickup = 0.34f;
        GameSettings.Instance.GoldenBearFragmentSpawnOnDropoffChanceCap = 1f;
        StartRound();
        int misses = 0, hits = 0;
        for (int i = 0; i < 60; i++)
        {
            // A hit resets the miss run, so only consecutive misses are counted.
            if (Manager.GoldenDropChanceCheck()) { hits++; misses = 0; }
            else Assert.True(++misses < 3);
        }
        // At least 20 hits follow from the bound of at most three checks for each hit across 60
        // checks.
        Assert.InRange(hits, 20, 59);
    }

    /// <summary>
    /// Car prefab on the Friendly layer without gravity. The golden car also gets a trigger sphere
    /// child with the gold trigger.
    /// </summary>
    static GameObject CarPrefab<T>(string name) where T : CivilianVehicle => Build(() =>
    {
        var go = new GameObject(name, typeof(Rigidbody), typeof(BoxCollider), typeof(T)) { layer = Layer("Friendly") };
        go.GetComponent<Rigidbody>().useGravity = false;
        if (typeof(T) == typeof(CivilianVehicleGold))
            Child(go, "Trigger", typeof(SphereCollider), typeof(CivilianVehicleGoldTrigger)).GetComponent<SphereCollider>().isTrigger = true;
        return go;
    });

    /// <summary>
    /// Spawns one car and reports whether it is golden. An ordinary car is destroyed at once, so
    /// the later search finds only the golden car.
    /// </summary>
    static bool SpawnsGold(TrafficNodeSpawner spawner)
    {
        var car = spawner.TrySpawnSingle();
        bool gold = car.GetComponent<CivilianVehicleGold>() != null;
        if (!gold) Object.DestroyImmediate(car);
        return gold;
    }

    [Fact] // A spawner gives a golden car by the chance once the wait is over, then waits again; the lander collects it for a frenzy and more trouble.
    public void GoldenCarSpawnsByChanceAndCollectedStartsTheFrenzy()
    {
        BuildBearScene();
        // No pre-spawned traffic, a certain golden chance and a wait of exactly 1, so only the
        // wait decides when the golden car comes.
        GameSettings.Instance.TrafficPreSpawn = false;
        GameSettings.Instance.TrafficCarGoldenCarChance = 1f;
        GameSettings.Instance.TrafficCarGoldenCarDelayMin = GameSettings.Instance.TrafficCarGoldenCarDelayMax = 1f;
        var spawner = new GameObject("Spawner", typeof(TrafficNodeSpawner)).GetComponent<TrafficNodeSpawner>();
        spawner.connected.Add(new GameObject("Next", typeof(TrafficNode)).GetComponent<TrafficNode>());
        spawner.connected[0].transform.position = new Vector3(0, 0, 200);
        spawner.transform.position = new Vector3(0, 0, 50);
        spawner.pfbVehicles = new[] { CarPrefab<CivilianVehicle>("Sedan") };
        spawner.pfbGoldenVehicle = CarPrefab<CivilianVehicleGold>("GoldCar");
        StartRound();
        // At round start the wait is not over, so the car is ordinary. After 60 frames it is
        // golden, and the next one is ordinary again because the wait restarts.
        Assert.False(SpawnsGold(spawner));
        EngineHost.Step(60);
        Assert.True(SpawnsGold(spawner));
        Assert.False(SpawnsGold(spawner));
        var gold = Object.FindObjectOfType<CivilianVehicleGold>();
        // Reads TroubleManager's private troubleChance field by reflection to compare it before
        // and after the collection.
        var trouble = typeof(TroubleManager).GetField("troubleChance", BindingFlags.NonPublic | BindingFlags.Instance);
        float before = (float)trouble.GetValue(TroubleManager.Instance);
        EngineHost.Step(5);
        lander.transform.position = gold.transform.position;
        EngineHost.Step(2);
        Assert.True(gold == null);
        // The trouble chance must rise by the golden car amount, compared to 4 decimal places.
        Assert.Equal(before + GameSettings.Instance.TroubleChanceAddOnGoldCar, (float)trouble.GetValue(TroubleManager.Instance), 4);
        // Right after the collection, no golden car may spawn.
        Assert.False(Manager.GoldenCarCanSpawn());
        AssertFrenzyCoinsThenEnd();
    }

    /// <summary>
    /// Builds a kinematic trigger bird prefab and an egg prefab that spawns it, with two honey orbs
    /// as each bird's reward. It then starts a round and places the egg at z = 20.
    /// </summary>
    GoldenBird Egg()
    {
        var bird = Build(() =>
        {
            var go = new GameObject("PfbGoldenBirdCollectable", typeof(Rigidbody), typeof(SphereCollider), typeof(Animator), typeof(GoldBirdCollectable));
            var b = go.GetComponent<GoldBirdCollectable>();
            (b.body = go.GetComponent<Rigidbody>()).isKinematic = true;
            go.GetComponent<SphereCollider>().isTrigger = true;
            b.animator = go.GetComponent<Animator>();
            b.visual = Child(go, "Visual");
            b.LanderMask = LayerMask.GetMask("Lander");
            return go;
        });
        var egg = Build(() =>
        {
            var go = new GameObject("PfbGoldenBird", typeof(SphereCollider), typeof(GoldenBird));
            go.GetComponent<SphereCollider>().isTrigger = true;
            var g = go.GetComponent<GoldenBird>();
            g.LanderMask = LayerMask.GetMask("Lander");
            g.PfbGoldBirdCollectable = bird;
            g.RingsParticles = Child(go, "Rings", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            g.visual = Child(go, "Visual").transform;
            g.PickupCount = 2;
            g.PickupPrefabs = new[] { Orb() };
            return go;
        });
        BuildScene();
        StartRound();
        return Spawn<GoldenBird>(egg, new Vector3(0, 0, 20));
    }

    [Fact] // The lander opens a golden egg; its three gold birds, all touched, end the event with two honey each.
    public void GoldenEggBirdsAllCollectedEndTheEventWithTheirReward()
    {
        var egg = Egg();
        int collected = 0, ended = 0;
        EventManager.Instance.EventLanderGoldenBirdCollected += (l, b) => collected++;
        EventManager.Instance.EventLanderGoldenBirdEnd += l => ended++;
        EngineHost.Step(110);
        FlyTo(egg.transform.position);
        EngineHost.Step(2);
        // Opening the egg releases three birds.
        var birds = Object.FindObjectsOfType<GoldBirdCollectable>();
        Assert.Equal(3, birds.Length);
        EngineHost.Step(110);
        // Placing the lander on the first bird leads, within 30 frames, to three collections and
        // one end event.
        lander.transform.position = birds[0].transform.position;
        EngineHost.Step(30);
        Assert.Equal((3, 1), (collected, ended));
        Assert.True(egg == null);
        Assert.Empty(Object.FindObjectsOfType<GoldBirdCollectable>());
        // Three birds times two orbs, each worth 1, give 6 money.
        Assert.Equal(6, GameStatusManager.Instance.money);
    }

    [Fact] // Birds left uncollected for a minute fail the event and go.
    public void GoldenEggFailsAfterTheTime()
    {
        var egg = Egg();
        int failed = 0;
        EventManager.Instance.EventLanderGoldenBirdFailed += l => failed++;
        EngineHost.Step(110);
        FlyTo(egg.transform.position);
        // The lander is moved far away so that no bird is touched.
        lander.transform.position = new Vector3(0, 0, -100);
        // No failure after 2990 frames, then exactly one within the next 30, after which the egg
        // and its birds are gone.
        EngineHost.Step(2990);
        Assert.Equal(0, failed);
        EngineHost.Step(30);
        Assert.Equal(1, failed);
        Assert.True(egg == null);
        Assert.Empty(Object.FindObjectsOfType<GoldBirdCollectable>());
    }
}
