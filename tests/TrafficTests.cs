// Traffic (node spawners, convoys, crashes, road rage, clearing) and the police and fire station rounds.
using System.Linq;
using UnityEngine;
using Xunit;

public class TrafficTests : WorldSceneTest
{
    /// <summary>
    /// The car has a gravity-free, damped Rigidbody and a CivilianVehicle whose crash thresholds
    /// come from the arguments (500 and 1000 by default). Because gravity starts off, the tests can
    /// read useGravity becoming true as a crash.
    /// </summary>
    static GameObject CarPrefab(float crashLow = 500, float crashHigh = 1000) => EngineHost.BuildPrefab(() =>
    {
        var car = Go("Car", null, Vector3.zero, typeof(BoxCollider), typeof(Rigidbody));
        var body = car.GetComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = body.angularDrag = 5;
        Add<CivilianVehicle>(car, v => { v.crashForceLow = crashLow; v.crashForceHigh = crashHigh; });
        return car;
    });

    /// <summary>
    /// The node is linked to next; a null next leaves the node as a road end.
    /// </summary>
    static TrafficNode Node(Vector3 pos, TrafficNode next) => Add<TrafficNode>(Go("Node", null, pos), n => { if (next != null) n.connected.Add(next); });

    /// <summary>
    /// The scene is searched on every call, so destroyed cars drop out of the result.
    /// </summary>
    static CivilianVehicle[] Cars() => Object.FindObjectsOfType<CivilianVehicle>();

    [Fact]
    public void NodeSpawnerFillsTheRoadUpToTheCarLimitOnlyInPlayAndCarsDriveOffItsEnd()
    {
        Support();
        // The road runs from the spawner at the origin to a node at z 100 and then to a node at z
        // 200, which is the end. One second outside a play state must leave the road empty.
        GameSettings.Instance.TrafficCarLimit = 5;
        var mid = Node(new Vector3(0, 0, 100), Node(new Vector3(0, 0, 200), null));
        Add<TrafficNodeSpawner>(Go("Spawner", null, Vector3.zero), s => { s.pfbVehicles = new[] { CarPrefab() }; s.connected.Add(mid); });
        Seconds(1);
        Assert.Empty(Cars());

        Enter(GameState.Game);
        // The car count is sampled over 25 single steps, and its peak must reach exactly the limit
        // of 5.
        Assert.Equal(5, Enumerable.Range(0, 25).Max(i => { EngineHost.Step(); return Cars().Length; }));
        var cars = Cars();
        var start = cars.Select(c => c.transform.position.z).ToArray();
        Seconds(0.5f);
        // A car that is already destroyed counts as a pass; every other car must have moved more
        // than one unit along +z in half a second.
        Assert.All(cars.Zip(start, (c, z) => c == null || c.transform.position.z - z > 1), Assert.True);
        StepUntil(() => Cars().Length == 0, 30);
    }

    [Fact]
    public void CarCrashesOnAHardHitButShrugsOffASoftOne()
    {
        Support();
        // The thresholds 5 and 10 make this car easy to crash. A ball reaching it at speed 3 must
        // leave it uncrashed, with gravity still off and no crash popup.
        var car = (GameObject)Object.Instantiate(CarPrefab(5, 10));
        Body("Ball", new Vector3(3, 0, 0), "Default").GetComponent<Rigidbody>().velocity = Vector3.left * 3;
        Seconds(1.5f);
        Assert.False(car.GetComponent<Rigidbody>().useGravity);
        Assert.False(Popup("TAXI/CAR_CRASH_0"));

        // A rock coming from z 10 at speed 20 crashes it: gravity turns on and the crash popup
        // appears.
        Body("Rock", new Vector3(0, 0, 10), "Default").GetComponent<Rigidbody>().velocity = Vector3.back * 20;
        Seconds(0.5f);
        Assert.True(car.GetComponent<Rigidbody>().useGravity);
        Assert.True(Popup("TAXI/CAR_CRASH_0"));
        // Fifteen seconds after the crash, the car has been destroyed.
        Seconds(15);
        Assert.True(car == null);
    }

    [Fact]
    public void CarBlockedOnItsRoadRagesOnceItsPatienceRunsOut()
    {
        Support();
        // With pre-spawn off, only the car spawned by SpawnCar exists. The road runs to z 3000,
        // and a WorldSolid box from z 10 to z 2010 blocks it.
        GameSettings.Instance.TrafficPreSpawn = false;
        Add<TrafficNodeSpawner>(Go("Spawner", null, Vector3.zero), s => { s.pfbVehicles = new[] { CarPrefab() }; s.connected.Add(Node(new Vector3(0, 0, 3000), null)); });
        Box("Jam", null, new Vector3(0, 0, 1010), new Vector3(10, 10, 2000), "WorldSolid");
        Enter(GameState.Game);
        var car = TrafficManager.Instance.SpawnCar();
        Seconds(8);
        // After eight seconds the car sits between z 0 and z 15, almost stopped against the jam.
        Assert.InRange(car.transform.position.z, 0, 15);
        Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude < 0.5f);

        // When the road-rage popup appears, the car must be faster than 10 within two seconds and
        // be destroyed 19 seconds after that.
        StepUntil(() => Popup("TAXI/CAR_ROAD_RAGE_0"), 60);
        Seconds(2);
        Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude > 10);
        Seconds(19);
        Assert.True(car == null);
    }

    [Fact]
    public void ConvoysDriveTheirRouteAndTitleCarsAreClearedWhenPlayBegins()
    {
        Support();
        _ = TrafficManager.Instance;
        Enter(GameState.Title);
        Add<CivilianVehicleSpawner>(Go("Convoys", null, Vector3.zero), s =>
        {
            s.pfbVehicles = new[] { CarPrefab() };
            // The convoy route goes from the origin, 60 forward, then 60 to the side. After three
            // seconds in Title there must be two to seven cars, and at least one must be past z 5.
            s.tfmRoute = new[] { Go("A", null, Vector3.zero).transform, Go("B", null, new Vector3(0, 0, 60)).transform, Go("C", null, new Vector3(60, 0, 60)).transform };
        });
        Seconds(3);
        var cars = Cars();
        Assert.InRange(cars.Length, 2, 7);
        Assert.True(cars.Max(c => c.transform.position.z) > 5);

        GameStateManager.Instance.ChangeGameState(GameState.Game);
        Seconds(0.2f);
        // Every car captured during Title is destroyed within 0.2 s of play starting.
        Assert.All(cars, c => Assert.True(c == null));
    }

    [Fact]
    public void PoliceCircleTheDestinationDuringAnOrderAndAPolicemanChasesOffABandit()
    {
        Support();
        // The police prefab circles at speed 30 and uses its own transform as the spotlight.
        // Gravity is turned off on the built prefab afterwards.
        var circle = EngineHost.BuildPrefab(() => Add<SearchlightCarCircle>(Go("PoliceCar", null, Vector3.zero, typeof(BoxCollider), typeof(Rigidbody)), c => { c.Spotlight = c.transform; c.Speed = 30; }).gameObject);
        circle.GetComponent<Rigidbody>().useGravity = false;
        Add<SpawnPolice>(Go("Police", null, Vector3.zero), p => p.PfbPoliceCircle = circle);
        var zone = Zone(null, new Vector3(100, 0, 0));
        Seconds(0.1f);
        // A pickup whose zone is at x 100 must bring 12 police cars, each 22 to 28 units from the
        // zone on the XZ plane. The dropoff then clears them all.
        EventManager.Instance.EventOnPickup(null, zone, zone);
        Seconds(2);
        var cars = Object.FindObjectsOfType<SearchlightCarCircle>();
        Assert.Equal(12, cars.Length);
        Assert.All(cars, c => Assert.InRange(Vector3.Distance(c.transform.position.FlattenXZ(), zone.transform.position), 22, 28));
        EventManager.Instance.EventOnDropoff(null, zone, zone);
        Seconds(0.1f);
        Assert.Empty(Object.FindObjectsOfType<SearchlightCarCircle>());

        // Each flier is a damped Body with the given vehicle kind added.
        GameObject Flier<T>(string name, Vector3 pos) where T : CivilianVehicle
        {
            var go = Body(name, pos, "Default");
            go.GetComponent<Rigidbody>().drag = 3;
            go.AddComponent<T>();
            return go;
        }
        // The bandit is at x -40 and the policeman at x -70. Both CHASE and FLEE popups must
        // appear, and then the bandit must move more than 3 units in 3 seconds.
        var bandit = Flier<Bandit>("Bandit", new Vector3(-40, 0, 0));
        Flier<BearPoliceman>("Policeman", new Vector3(-70, 0, 0));
        StepUntil(() => Popup("CHASE"), 30);
        Assert.True(Popup("FLEE"));
        var from = bandit.transform.position;
        Seconds(3);
        Assert.True(Vector3.Distance(from, bandit.transform.position) > 3);
    }

    [Fact]
    public void FireStationKeepsOneWaterBombReadyOnItsSpot()
    {
        Support();
        var bomb = EngineHost.BuildPrefab(() => Go("Bomb", null, Vector3.zero, typeof(SphereCollider), typeof(WaterBomb)));
        Add<FireStation>(Go("Station", null, Vector3.zero), f => { f.pfbWaterBomb = bomb; f.tfmSpawn = Go("Spot", f.transform, Vector3.up).transform; });
        // Within four seconds a single bomb appears near the spawn spot one unit above the
        // station, and six more seconds bring no second bomb.
        Seconds(4);
        var first = Assert.Single(Object.FindObjectsOfType<WaterBomb>());
        Near(Vector3.up, first.transform.position);
        Seconds(6);
        Assert.Single(Object.FindObjectsOfType<WaterBomb>());
        // Moving the bomb ten units off the spot must bring a replacement within eight seconds, so
        // two bombs exist.
        first.transform.position = Vector3.right * 10;
        Seconds(8);
        Assert.Equal(2, Object.FindObjectsOfType<WaterBomb>().Length);
    }
}
