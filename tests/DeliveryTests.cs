// Job 8: orders at drop-off zones, pickup, the destination ring, rewards, abort and the end of a game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeliveryTests : DeliveryScene
{
    readonly List<string> events = new List<string>();

    GameObject[] TaxiScene()
    {
        CoinPrefab();
        var taxi = OrderPrefab<BearOrderTaxi>(PrefabNames.BearOrderTaxi, PrefabNames.BearPassengerTaxi);
        BuildScene(taxi, PassengerPrefab<BearPassengerTaxi>(PrefabNames.BearPassengerTaxi, (go, p) => { p.TfmTimer = Child(go, "Timer").transform; p.mobileDestroy = true; p.mobilePassengerMesh = Child(go, "Mesh").transform; }));
        EventManager.Instance.EventOnPickup += (l, f, t) => events.Add("pickup");
        EventManager.Instance.EventOnDropoff += (l, f, t) => events.Add("dropoff");
        EventManager.Instance.EventOnAbort += (l, f, t) => events.Add("abort");
        return new[] { taxi };
    }

    [Fact]
    public void OrderIsPickedUpCarriedAndDeliveredThroughTheRing()
    {
        var orders = TaxiScene();
        Zone(new Vector3(40, 0, 0), orders);
        Zone(new Vector3(-40, 0, 0), orders);
        StartGame();
        StepUntil(() => Zones.Any(z => z.Status == DropoffStatus.PickupReady));
        var from = Zones.Single(z => z.Status == DropoffStatus.PickupReady);
        var to = Zones.Single(z => z != from);
        var status = GameStatusManager.Instance;
        float ends = status.RoundEnds;

        var passenger = PickUp(from);
        Assert.IsType<BearPassengerTaxi>(passenger);
        Assert.Equal(new[] { "pickup" }, events);
        Assert.Same(to, passenger.Dropoff);
        Assert.Empty(TypedObjectTracking<BearOrder>.Instances);
        Assert.True(status.RoundEnds > ends);
        Assert.Equal(DropoffStatus.DropoffPending, to.Status);
        Assert.Equal(DropoffStatus.Empty, from.Status);

        WaitDropoffReady(to);
        var arrow = TypedObjectTracking<NotificationArrow>.Instances.Single();
        Assert.Same(to.DropoffRing.transform, arrow.Tracking);
        ends = status.RoundEnds;
        MoveLander(to.DropoffRing.transform.position);
        StepUntil(() => events.Contains("dropoff"));
        Assert.Equal(1, status.OrdersCompleted);
        Assert.Equal(DropoffStatus.Empty, to.Status);
        Assert.Null(Lander.CurrentPassenger);
        StepUntil(() => passenger == null && status.money > 0);
        Assert.True(status.RoundEnds > ends);
        Assert.Empty(TypedObjectTracking<NotificationArrow>.Instances);
        AssertNoExceptions();
    }
}
