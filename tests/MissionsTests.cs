// The missions' own rules: Taxi, Collection, Wrecking and Scientist.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test uses Carry to build a five-zone round and get a passenger already hanging from the
/// winch.
/// </summary>
public class MissionsTests : DeliveryScene
{
    /// <summary>
    /// Set by Carry: the zone where the passenger was picked up, and its drop-off.
    /// </summary>
    DropoffZone from, to;

    // Five zones around the lander, each ordering this passenger; returns it once it hangs on the winch.
    T Carry<T>(GameObject passenger) where T : BearPassenger
    {
        // The order names the passenger by its prefab name, which must match a PrefabNames member.
        var order = OrderPrefab<BearOrder>(PrefabNames.BearOrderTaxi, Enum.Parse<PrefabNames>(passenger.name));
        BuildScene(passenger);
        // Five zones at 72-degree steps form a full circle of radius 40 around the origin.
        for (int i = 0; i < 5; i++) Zone(Quaternion.Euler(0, 72 * i, 0) * Vector3.forward * 40, new[] { order });
        StartGame();
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        from = Zones.First(z => z.Status == DropoffStatus.PickupReady);
        var p = (T)PickUp(from);
        to = p.Dropoff;
        return p;
    }

    static (GameObject, GameObject) Halves(GameObject go) => (Half(go, "Top"), Half(go, "Bottom"));

    static GameObject Half(GameObject go, string name)
    {
        // Each half starts kinematic with its collider off; AssertHalvesThrown checks that both
        // colliders are on after the bottom half is detached.
        var half = Child(go, name, typeof(Rigidbody), typeof(BoxCollider));
        half.GetComponent<Rigidbody>().isKinematic = true;
        half.GetComponent<BoxCollider>().enabled = false;
        return half;
    }

    static void AssertHalvesThrown(GameObject top, GameObject bottom)
    {
        StepUntil(() => bottom.transform.parent == null);
        Assert.True(top.GetComponent<Collider>().enabled && bottom.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void TaxiTimerRunsForTheTimeoutAndALateDeliveryPaysHalf()
    {
        // Sets the delivery timeout to 1 before the passenger is carried.
        GameSettings.Instance.PassengerDeliverTimeout = 1;
        var taxi = Carry<BearPassengerTaxi>(PassengerPrefab<BearPassengerTaxi>(PrefabNames.BearPassengerTaxi, (go, p) =>
        {
            p.TfmTimer = Child(go, "Timer").transform;
            p.TimerSlider = Add<Slider>(p.TfmTimer.gameObject, "Slider");
            (p.containerTop, p.containerBottom) = Halves(go);
        }));
        float start = Time.time;
        // Waits for the slider to pass its middle, then for the timer to hide; the whole run must
        // take 1.5 to 2.1 seconds.
        StepUntil(() => taxi.TimerSlider.value is > 0.3f and < 0.7f);
        StepUntil(() => !taxi.TfmTimer.gameObject.activeSelf);
        Assert.InRange(Time.time - start, 1.5f, 2.1f);

        WaitDropoffReady(to);
        taxi.transform.position = to.DropoffRing.transform.position;
        AssertHalvesThrown(taxi.containerTop, taxi.containerBottom);
        // Unity's == null is true once the passenger object has been destroyed.
        StepUntil(() => taxi == null);
        Assert.Equal(1, GameStatusManager.Instance.OrdersCompleted);
        // A late delivery is expected to pay 2 to 3.
        Assert.InRange(GameStatusManager.Instance.money, 2, 3);
        AssertNoExceptions();
    }

    [Fact]
    public void CollectionSpawnsPotsAtOtherZonesAndCollectingAllReadiesTheDropoff()
    {
        CoinPrefab();
        var pot = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("PfbPickupHoneyPot", typeof(Rigidbody), typeof(SphereCollider), typeof(PickupHoneyPot)) { layer = Layer("Collectible") };
            go.GetComponent<Rigidbody>().isKinematic = true;
            go.GetComponent<PickupHoneyPot>().honeyPot = Child(go, "Pot");
            go.GetComponent<PickupHoneyPot>().pfbPickupReward = Coin;
            return go;
        });
        var ui = PickupUIPrefab();
        var bear = Carry<BearPassengerCollection>(PassengerPrefab<BearPassengerCollection>(PrefabNames.BearPassengerCollectionHoneypots, (go, p) =>
        {
            p.pfbPickups = new[] { pot };
            p.pickupCollectionVolume = Add<PickupCollectionVolume>(go, "Volume");
            p.pickupCollectionVolumeLander = Add<PickupCollectionVolume>(go, "LanderVolume");
            p.pfbPickupUI = ui;
            (p.containerTop, p.containerBottom) = Halves(go);
        }));
        // One honey pot sits 5 units above every zone except the pickup and the drop-off; here
        // that is three pots, sorted by x to compare.
        var pots = UnityEngine.Object.FindObjectsOfType<PickupHoneyPot>().Select(p => p.transform).ToArray();
        var spots = pots.Select(p => p.position).OrderBy(v => v.x).ToArray();
        Assert.Equal(Zones.Except(new[] { from, to }).Select(z => z.transform.position + Vector3.up * 5).OrderBy(v => v.x), spots);

        var arrow = TypedObjectTracking<NotificationArrow>.Instances.Single();
        EngineHost.Step(20);
        // After 20 frames the arrow tracks one pot. Moving the bear to within 10 units of another
        // pot must not switch it within 5 frames, but must switch it within 55.
        var first = arrow.Tracking;
        var next = pots.First(p => p != first);
        bear.transform.position = next.position + (bear.transform.position - next.position).normalized * 10;
        EngineHost.Step(5);
        Assert.Same(first, arrow.Tracking);
        EngineHost.Step(50);
        Assert.Same(next, arrow.Tracking);

        float ends = GameStatusManager.Instance.RoundEnds;
        foreach (var spot in spots) MoveLander(spot);
        WaitDropoffReady(to);
        // Each collected pot adds PassengerCollectItemTimeBonus to RoundEnds, three times in all.
        Assert.Equal(ends + 3 * GameSettings.Instance.PassengerCollectItemTimeBonus, GameStatusManager.Instance.RoundEnds);
        Assert.True(GameStatusManager.Instance.money >= 9);
        StepUntil(() => arrow == null);
        // Once every pot is collected, the old arrow is destroyed and the only remaining arrow
        // tracks the drop-off ring.
        Assert.Same(to.DropoffRing.transform, TypedObjectTracking<NotificationArrow>.Instances.Single().Tracking);
        MoveLander(to.DropoffRing.transform.position);
        AssertHalvesThrown(bear.containerTop, bear.containerBottom);
        AssertNoExceptions();
    }

    [Fact]
    public void WreckingCratesBreakOnTheTetherAndOnMissilesThenTheDropoffOpens()
    {
        CoinPrefab();
        var crate = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("PfbCrate", typeof(Rigidbody), typeof(BoxCollider), typeof(DestructableCrate)) { layer = Layer("Destructable") };
            go.GetComponent<Rigidbody>().isKinematic = true;
            go.GetComponent<DestructableCrate>().PickupPrefabs = new[] { Coin };
            // Each crate drops two coins when it breaks.
            go.GetComponent<DestructableCrate>().PickupCount = 2;
            return go;
        });
        var ui = PickupUIPrefab();
        var bear = Carry<BearPassengerWrecking>(PassengerPrefab<BearPassengerWrecking>(PrefabNames.BearPassengerWrecking, (go, p) =>
        {
            p.PfbCrate = crate;
            p.pfbPickupUI = ui;
            p.CollisionMask = p.CrateMask = LayerMask.GetMask("Destructable");
            p.MissileMask = LayerMask.GetMask("Projectile");
            p.WreckingBall = Child(go, "Ball");
            p.BearWreckingModel = Child(go, "Model");
        }));
        var crates = bear.SpawnedCrates.ToArray();
        Assert.Equal(3, crates.Length);
        // Three crates are spawned, each within 1.3 units of a point 3.5 above the ring of a zone
        // other than the pickup and the drop-off.
        Assert.All(crates, c => Assert.Contains(Zones.Except(new[] { from, to }), z => Vector3.Distance(z.DropoffRing.transform.position + Vector3.up * 3.5f, c.transform.position) < 1.3f));

        var missile = new GameObject("Missile", typeof(Rigidbody), typeof(SphereCollider), typeof(BanditMissile)) { layer = Layer("Projectile") };
        missile.GetComponent<BanditMissile>().CrateMask = LayerMask.GetMask("Destructable");
        missile.GetComponent<Rigidbody>().useGravity = false;
        // A missile placed on the first crate must destroy both itself and the crate within two
        // frames, which leaves two crates tracked.
        missile.transform.position = crates[0].transform.position;
        EngineHost.Step(2);
        Assert.True(crates[0] == null && missile == null);
        Assert.Equal(2, bear.SpawnedCrates.Count);

        foreach (var c in crates.Skip(1))
        {
            // The bear is put 3 below each remaining crate while the lander moves to 3 above it.
            bear.transform.position = c.transform.position + Vector3.down * 3;
            MoveLander(c.transform.position + Vector3.up * 3);
        }
        Assert.All(crates, c => Assert.True(c == null));
        WaitDropoffReady(to);
        // 6 matches three crates with PickupCount 2 each.
        Assert.Equal(6, GameStatusManager.Instance.money);
        AssertNoExceptions();
    }

    [Fact]
    public void ScientistCompletesWhenTheBlackHoleHasSwallowedThreeHeldCars()
    {
        CoinPrefab();
        var trail = EngineHost.BuildPrefab(() => new GameObject("Trail", typeof(TrailRenderer)));
        var car = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("Car", typeof(Rigidbody), typeof(BoxCollider), typeof(CivilianVehicle));
            var v = go.GetComponent<CivilianVehicle>();
            v.Parked = true;
            // The car is parked and has both crash forces set to 1000.
            v.crashForceLow = v.crashForceHigh = 1000;
            return go;
        });
        var bear = Carry<BearPassengerScientist>(PassengerPrefab<BearPassengerScientist>(PrefabNames.BearPassengerScientist, (go, p) =>
        {
            p.Magnet = Child(go, "Magnet").transform;
            p.ProgressSlider = Add<Slider>(go, "Progress");
            p.MagnetAllowMask = LayerMask.GetMask("Default");
            p.MasterMixer = new AudioMixer();
            p.Joints = new Rigidbody[0];
            p.TriggerVolume = Child(go, "Trigger", typeof(SphereCollider), typeof(PassengerScientistTriggerVolume)).GetComponent<SphereCollider>();
            p.TriggerVolume.isTrigger = true;
            p.TriggerVolume.radius = 3;
            var hole = Child(go, "Blackhole", typeof(SphereCollider), typeof(ScientistBlackhole));
            hole.GetComponent<SphereCollider>().isTrigger = true;
            p.Blackhole = hole.GetComponent<ScientistBlackhole>();
            p.Blackhole.PickupPrefabs = new[] { Coin };
            p.Blackhole.PickupCount = 1;
            p.Blackhole.PfbTrailRendererForAbsorbedThings = trail;
        }));
        var hole = bear.Blackhole.transform;
        // Once the passenger is picked up, the black hole is detached from the bear.
        Assert.Null(hole.parent);
        EngineHost.Step(20);
        for (int i = 0; i < 3; i++)
        {
            // Each round puts the bear 40 units from the hole and spawns a car on it; two frames
            // later that car must be the magnet's body.
            bear.transform.position = hole.position + Vector3.right * 40;
            var body = UnityEngine.Object.Instantiate(car, bear.transform.position, Quaternion.identity).GetComponent<Rigidbody>();
            EngineHost.Step(2);
            Assert.Same(body, bear.MagnetedBody);
            // Moving the bear to 3 units from the hole and waiting until the magnet lets go counts
            // one swallowed car.
            bear.transform.position = hole.position + Vector3.right * 3;
            StepUntil(() => bear.MagnetedBody == null);
        }
        // After three cars, progress is 1 to 3 decimal places.
        Assert.Equal(1f, bear.ProgressValue, 3);
        StepUntil(() => Lander.CurrentPassenger == null);
        Assert.Equal(1, GameStatusManager.Instance.OrdersCompleted);
        // Both the bear and the hole are destroyed after the delivery.
        StepUntil(() => bear == null && hole == null);
        Assert.True(GameStatusManager.Instance.money > 3);
        AssertNoExceptions();
    }
}
