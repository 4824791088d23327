// Orders at drop-off zones, pickup, the destination ring, rewards, abort and the end of a game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeliveryTests : DeliveryScene
{
    /// <summary>
    /// Holds the kinds of pickup, dropoff and abort events in the order they fire, so a test can
    /// assert the exact sequence, such as pickup followed by abort.
    /// </summary>
    readonly List<string> events = new List<string>();

    /// <summary>
    /// Builds a scene from the coin prefab, the taxi order prefab, its taxi passenger prefab and
    /// any extra prefabs given. It then subscribes the event recorders and returns only the order
    /// prefab, ready to be offered by zones.
    /// </summary>
    GameObject[] TaxiScene(params GameObject[] more)
    {
        CoinPrefab();
        var taxi = OrderPrefab<BearOrderTaxi>(PrefabNames.BearOrderTaxi, PrefabNames.BearPassengerTaxi);
        // The passenger's timer and mesh are wired to its children named Timer and Mesh, and
        // mobileDestroy is switched on.
        BuildScene(more.Concat(new[] { taxi, PassengerPrefab<BearPassengerTaxi>(PrefabNames.BearPassengerTaxi, (go, p) => { p.TfmTimer = Child(go, "Timer").transform; p.mobileDestroy = true; p.mobilePassengerMesh = Child(go, "Mesh").transform; }) }).ToArray());
        // The handlers ignore their arguments and only log which kind of event came.
        EventManager.Instance.EventOnPickup += (l, f, t) => events.Add("pickup");
        EventManager.Instance.EventOnDropoff += (l, f, t) => events.Add("dropoff");
        EventManager.Instance.EventOnAbort += (l, f, t) => events.Add("abort");
        return new[] { taxi };
    }

    // Two zones offering the orders, then a game.
    void StartWithTwoZones(GameObject[] orders)
    {
        Zone(new Vector3(40, 0, 0), orders);
        Zone(new Vector3(-40, 0, 0), orders);
        StartGame();
    }

    /// <summary>
    /// Single fails the test if more than one zone became pickup-ready in the same frame.
    /// </summary>
    DropoffZone FirstOrderZone()
    {
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        return Zones.Single(z => z.Status == DropoffStatus.PickupReady);
    }

    [Fact]
    public void OrderIsPickedUpCarriedAndDeliveredThroughTheRing()
    {
        // With only two zones, the zone not offering the order is the only possible destination,
        // which the check on passenger.Dropoff relies on.
        StartWithTwoZones(TaxiScene());
        var from = FirstOrderZone();
        var to = Zones.Single(z => z != from);
        var status = GameStatusManager.Instance;
        // Baseline that shows a pickup pushes the round end later.
        float ends = status.RoundEnds;

        var passenger = PickUp(from);
        Assert.IsType<BearPassengerTaxi>(passenger);
        Assert.Equal(new[] { "pickup" }, events);
        Assert.Same(to, passenger.Dropoff);
        // Once its passenger is picked up, the order object is gone from tracking.
        Assert.Empty(TypedObjectTracking<BearOrder>.Instances);
        Assert.True(status.RoundEnds > ends);
        Assert.Equal(DropoffStatus.DropoffPending, to.Status);
        Assert.Equal(DropoffStatus.Empty, from.Status);

        // When the destination ring is ready, exactly one notification arrow exists and it tracks
        // that ring.
        WaitDropoffReady(to);
        var arrow = TypedObjectTracking<NotificationArrow>.Instances.Single();
        Assert.Same(to.DropoffRing.transform, arrow.Tracking);
        // The baseline is taken again so the later comparison covers the dropoff alone.
        ends = status.RoundEnds;
        MoveLander(to.DropoffRing.transform.position);
        StepUntil(() => events.Contains("dropoff"));
        Assert.Equal(1, status.OrdersCompleted);
        Assert.Equal(DropoffStatus.Empty, to.Status);
        Assert.Null(Lander.CurrentPassenger);
        // The reward and the passenger's removal come after the dropoff event, so the test steps
        // until both. The null check uses Unity's equality, which is true for a destroyed object.
        StepUntil(() => passenger == null && status.money > 0);
        Assert.True(status.RoundEnds > ends);
        Assert.Empty(TypedObjectTracking<NotificationArrow>.Instances);
        AssertNoExceptions();
    }

    [Fact] // With the drop chance sure to pass, a delivery's rewards end with a golden bear fragment.
    public void DeliveryDropsAGoldenBearFragmentWhenTheDropChancePasses()
    {
        // The HoneyTrail field is looked up by reflection, and the null-conditional call skips any
        // of the two types that has no such public field.
        var golden = new[] { typeof(PickupGoldenBear), typeof(PickupGoldenBearFragment) }.Select(t => EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject(t.Name, typeof(SphereCollider), t);
            t.GetField("HoneyTrail")?.SetValue(go.GetComponent(t), Child(go, "Trail", typeof(TrailRenderer)).GetComponent<TrailRenderer>());
            return go;
        })).ToArray();
        var orders = TaxiScene(golden);
        var settings = GameSettings.Instance;
        // Golden bears are on with the immediate start, and random fragment spawns are off, so the
        // only fragment can come from the delivery.
        settings.GameOptionGoldenBears = settings.GameOptionGoldenBearsImmediateStart = true;
        settings.GameOptionGoldenBearsRandomFragmentSpawns = false;
        // The per-pickup chance and its cap are both 1, so the drop check on dropoff passes.
        settings.GoldenBearFragmentSpawnOnDropoffChancePerPickup = settings.GoldenBearFragmentSpawnOnDropoffChanceCap = 1f;
        StartWithTwoZones(orders);
        var from = FirstOrderZone();
        var to = Zones.Single(z => z != from);
        PickUp(from);
        // The pickup itself gives no fragment.
        Assert.Empty(TypedObjectTracking<PickupGoldenBearFragment>.Instances);
        WaitDropoffReady(to);
        MoveLander(to.DropoffRing.transform.position);
        StepUntil(() => TypedObjectTracking<PickupGoldenBearFragment>.Instances.Count == 1);
        AssertNoExceptions();
    }

    [Fact]
    public void OrdersFollowWeightsCappedByCompletedOrdersAndLeavingGameClearsThem()
    {
        CoinPrefab();
        // Two order kinds, taxi first and wrecking second.
        var orders = new[] { OrderPrefab<BearOrderTaxi>(PrefabNames.BearOrderTaxi, PrefabNames.BearPassengerTaxi), OrderPrefab<BearOrderWrecking>(PrefabNames.BearOrderWrecking, PrefabNames.BearPassengerWrecking) };
        BuildScene(orders);
        // Five zones 72 degrees apart on a circle of radius 40, each with the array {0, 1} as
        // weights. With no orders completed only the taxi order appears, and with three completed
        // only wrecking orders do.
        for (int i = 0; i < 5; i++) Zone(Quaternion.Euler(0, 72 * i, 0) * Vector3.forward * 40, orders, new[] { 0f, 1f });
        StartGame();
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        // Sixty more frames check that no second zone readies in the meantime.
        EngineHost.Step(60);
        var ready = Zones.Single(z => z.Status == DropoffStatus.PickupReady);
        Assert.IsType<BearOrderTaxi>(TypedObjectTracking<BearOrder>.Instances.Single());
        Assert.Equal(Color.red, ready.StatusRenderer.material.GetColor("_ColorBottom"));

        // Finishing the game must remove every order and leave each zone empty but still active.
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        EngineHost.Step(10);
        Assert.Empty(TypedObjectTracking<BearOrder>.Instances);
        Assert.All(Zones, z => Assert.True(z.Status == DropoffStatus.Empty && z.isActiveAndEnabled));

        StartGame();
        // Set right after the start, before any order has spawned.
        GameStatusManager.Instance.OrdersCompleted = 3;
        StepUntil(() => TypedObjectTracking<BearOrder>.Instances.Count > 0);
        Assert.Equal(3, Zones.Count(z => z.Status == DropoffStatus.PickupReady));
        Assert.All(TypedObjectTracking<BearOrder>.Instances, o => Assert.IsType<BearOrderWrecking>(o));
        AssertNoExceptions();
    }

    [Fact]
    public void AbortFailsThePassengerHidesTheRingAndOrdersComeAgain()
    {
        StartWithTwoZones(TaxiScene());
        // PickUp returns the passenger, whose Dropoff is the destination zone.
        var to = PickUp(FirstOrderZone()).Dropoff;
        var passenger = Lander.CurrentPassenger;
        WaitDropoffReady(to);

        // Returns true here because a passenger is being carried.
        Assert.True(Lander.ForceDropPassenger());
        EngineHost.Step();
        Assert.Equal(new[] { "pickup", "abort" }, events);
        Assert.Equal(DropoffStatus.Empty, to.Status);
        // The abort deactivates the destination ring.
        Assert.False(to.DropoffRing.gameObject.activeSelf);
        StepUntil(() => passenger == null && TypedObjectTracking<NotificationArrow>.Instances.Count == 0);
        // After the abort, a new order is offered again.
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        AssertNoExceptions();
    }

    [Fact]
    public void ZoneReadiedRightAfterEmptyingKeepsItsStatusLightShown()
    {
        // Scene with no prefabs and no started game, and a zone that offers no orders.
        BuildScene();
        var zone = Zone(new Vector3(40, 0, 0), new GameObject[0]);
        // Two frames let the zone settle as empty before it is readied by hand, and the light must
        // still show 60 frames later.
        EngineHost.Step(2);
        zone.SetStatus(DropoffStatus.PickupReady);
        EngineHost.Step(60);
        Assert.True(zone.StatusRenderer.gameObject.activeSelf, "status light hidden while pickup-ready");
        AssertNoExceptions();
    }

    [Fact]
    public void DebugOrderReadiesItsOwnZone()
    {
        var orders = TaxiScene();
        StartWithTwoZones(orders);
        // A few frames let the game start before the debug order is made.
        EngineHost.Step(3);
        Manager.pfbDebugTaxi = orders[0];
        Manager.DebugMakeOrderTaxi();
        // The order's Pickup zone is the one that was readied, while the other zone stays empty.
        var zone = TypedObjectTracking<BearOrder>.Instances.Single().Pickup;
        Assert.Equal(DropoffStatus.PickupReady, zone.Status);
        Assert.Equal(DropoffStatus.Empty, Zones.Single(z => z != zone).Status);
        Assert.IsType<BearPassengerTaxi>(PickUp(zone));
        AssertNoExceptions();
    }
}
