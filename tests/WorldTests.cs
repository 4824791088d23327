// Platforms, grid pathfinding, rocket orders and the props that act on what enters them.
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : WorldSceneTest
{
    /// <summary>
    /// Builds a platform prefab: a kinematic root with a drop-off zone one unit above it.
    /// BuildPrefab keeps it dormant until it is instantiated.
    /// </summary>
    static GameObject PlatformPrefab(string name) => EngineHost.BuildPrefab(() =>
    {
        var root = Go(name, null, Vector3.zero, typeof(Rigidbody));
        root.GetComponent<Rigidbody>().isKinematic = true;
        Zone(root.transform, Vector3.up);
        return root;
    });

    [Fact]
    public void LevelManagerFillsAnchorsFromItsLotteryAndTradesPlatformsOnDropoffs()
    {
        Support();
        // A's limit of 1 caps it at one copy, B has chance 1 and limit 9, and C stays locked until
        // one drop-off.
        var types = new[] { new Platform { Prefab = PlatformPrefab("A"), Chance = 25, LimitCount = 1 },
            new Platform { Prefab = PlatformPrefab("B"), Chance = 1, LimitCount = 9 },
            new Platform { Prefab = PlatformPrefab("C"), Chance = 25, LimitCount = 9, AppearAfterDropoffCount = 1 } };
        // Six anchors at x = 0, 10, 20, 30, 40 and 50.
        var anchors = Enumerable.Range(0, 6).Select(i => new PlatformAnchor { Anchor = Go("Anchor", null, new Vector3(i * 10, 0, 0)).transform }).ToArray();
        // Starts with 3 platforms and adds 2 per drop-off.
        Add<LevelManager>(Go("Level", null, Vector3.zero), m => { m.StartingPlatformsCount = 3; m.PlatformsPerTrip = 2; m.PlatformAnchors = anchors; m.PossiblePlatforms = types; });
        // A despawn chance of 0 means the first drop-off below only adds platforms.
        GameSettings.Instance.GameOptionPlatformDespawnChance = 0;
        // Counts anchors whose current platform is the given entry of types.
        int Count(int type) => anchors.Count(a => a.CurrentPlatform == types[type]);

        Enter(GameState.Game);
        StepUntil(() => anchors[0].InUse);
        var first = anchors[0].SpawnedPlatform;
        // A platform that has just spawned sits more than 4 units below its anchor, with its zone
        // hidden; the true argument is needed to find an inactive zone.
        Assert.True(first.transform.localPosition.y < -4);
        Assert.False(first.GetComponentInChildren<DropoffZone>(true).gameObject.activeSelf);
        Seconds(1.5f);
        // Of the 3 starting platforms, A's limit allows one, C is still locked, and B fills the
        // other two.
        Assert.Equal(new[] { 1, 2, 0 }, new[] { Count(0), Count(1), Count(2) });
        // After 1.5 s the platform has risen to its anchor height (within 3 decimals) and its zone
        // shows.
        Assert.Equal(0f, first.transform.localPosition.y, 3);
        Assert.True(first.GetComponentInChildren<DropoffZone>().gameObject.activeSelf);

        // One completed order meets C's AppearAfterDropoffCount of 1 before the drop-off event
        // fires.
        GameStatusManager.Instance.OrdersCompleted = 1;
        EventManager.Instance.EventOnDropoff(null, null, null);
        Seconds(1.5f);
        // 3 platforms plus 2 per trip makes 5 occupied anchors.
        Assert.Equal(5, anchors.Count(a => a.InUse));
        Assert.True(Count(2) > 0);

        // With despawn certain, the next drop-off is expected to leave exactly the middle three
        // anchors occupied.
        GameSettings.Instance.GameOptionPlatformDespawnChance = 1;
        EventManager.Instance.EventOnDropoff(null, null, null);
        Seconds(1.5f);
        Assert.Equal(new[] { false, false, true, true, true, false }, anchors.Select(a => a.InUse));

        Enter(GameState.Finish);
        // Finish frees every anchor right away; the zones are expected to be gone within 1.2 s.
        Assert.DoesNotContain(anchors, a => a.InUse);
        Seconds(1.2f);
        Assert.Empty(Object.FindObjectsOfType<DropoffZone>());
    }

    [Fact]
    public void LevelManagerNeverDrawsATypeBeforeItsDropoffCount()
    {
        Support();
        // A and C are locked until one drop-off and no drop-off happens here, so every anchor has
        // to draw B.
        var types = new[] { new Platform { Prefab = PlatformPrefab("A"), AppearAfterDropoffCount = 1 },
            new Platform { Prefab = PlatformPrefab("B"), LimitCount = 9 },
            new Platform { Prefab = PlatformPrefab("C"), AppearAfterDropoffCount = 1 } };
        var anchors = Enumerable.Range(0, 6).Select(i => new PlatformAnchor { Anchor = Go("Anchor", null, new Vector3(i * 10, 0, 0)).transform }).ToArray();
        Add<LevelManager>(Go("Level", null, Vector3.zero), m => { m.StartingPlatformsCount = 6; m.PlatformAnchors = anchors; m.PossiblePlatforms = types; });

        Enter(GameState.Game);
        Seconds(4);
        // The null-conditional turns an empty anchor into a failed comparison rather than an
        // exception.
        Assert.All(anchors, a => Assert.Equal("B", a.CurrentPlatform?.Prefab.name));
    }

    [Fact]
    public void LevelManager2RaisesInitialPlatformsAndRollsOneMorePerDropoffWhateverTheGamesPlayed()
    {
        Support();
        Level2();
        // Counts only active zones, because FindObjectsOfType skips inactive ones.
        int Raised() => Object.FindObjectsOfType<DropoffZone>().Length;
        // All 24 zones Level2 built are expected to be hidden before any game starts.
        Assert.Equal(0, Raised());

        Enter(GameState.Game);
        Seconds(3);
        // Exactly the configured initial count is raised.
        Assert.Equal(GameSettings.Instance.GameOptionPlatformInitialCount, Raised());
        Enter(GameState.Finish);
        Enter(GameState.Title);
        Seconds(0.5f);
        // Going through Finish back to Title lowers them all again.
        Assert.Equal(0, Raised());

        Enter(GameState.Game);
        Seconds(3);
        // Forcing the spawn chance to 1 means the drop-off must raise exactly one more platform.
        GameSettings.Instance.GameOptionPlatformSpawnChance = 1;
        EventManager.Instance.EventOnDropoff(null, null, null);
        Seconds(3);
        Assert.Equal(GameSettings.Instance.GameOptionPlatformInitialCount + 1, Raised());
    }

    [Fact]
    public void GridManagerPathsThroughTheGapInAWallWithinItsLimits()
    {
        Support();
        // The wall spans x from -1 to 1 and z from -50 to 19 (centre -15.5, half-length 34.5), so
        // the only way between the two sides is past z = 19.
        Box("Wall", null, new Vector3(0, 0, -15.5f), new Vector3(2, 100, 69), "WorldSolid");
        var grid = Add<GridManager>(Go("Grid", null, Vector3.zero), g => { g.cellCount = 8; g.gridSize = 64; });
        grid.gameObject.AddComponent<GridCollisionScanner>();
        // One frame lets the newly added scanner run before the first query.
        EngineHost.Step();
        var path = new System.Collections.Generic.List<Vector3>();
        Vector3 src = new Vector3(-20, 0, -20), dst = new Vector3(20, 0, -20);

        grid.QueryPath(path, src, dst);
        // Drops the two endpoints, so only the intermediate waypoints are checked as walkable grid
        // cells.
        var cells = path.Skip(1).Take(path.Count - 2).Select(grid.WorldToGrid).ToList();
        Assert.All(cells, c => Assert.True(grid.grid.GetNode(c).walkable));
        // The route must go through cell x 4, z 7, in the gap past the wall's end.
        Assert.Contains(cells, c => c.x == 4 && c.z == 7);

        // Open and closed set limits of 8 are too small for the detour, so the coroutine query is
        // expected to give up and return just the two endpoints.
        grid.queryOpenSetLimit = grid.queryClosedSetLimit = 8;
        grid.StartCoroutine(grid.DoQueryPath(path, src, dst));
        Seconds(1);
        Assert.Equal(new[] { src, dst }, path);
    }

    static GameObject Piece(RocketPiece.RocketPieceType type, Vector3 pos)
    {
        var go = Go(type.ToString(), null, pos, typeof(Rigidbody), typeof(ConfigurableJoint), typeof(ConnectionSlotHost), typeof(BoxCollider));
        go.layer = LayerMask.NameToLayer("RocketPiece");
        go.GetComponent<Rigidbody>().isKinematic = true;
        var host = go.GetComponent<ConnectionSlotHost>();
        // Boosters get no male slot. Other pieces get a Cargo male slot one unit below, and every
        // piece has a Winch female trigger one unit above on the WinchSlot layer.
        if (type != RocketPiece.RocketPieceType.Booster)
            (host.hostMale = Go("Male", go.transform, Vector3.down, typeof(ConnectionSlotMale)).GetComponent<ConnectionSlotMale>()).slotConnectType = ConnectionSlotFemale.SlotConnectFilter.Cargo;
        host.hostFemale = Box("Female", go.transform, Vector3.up, Vector3.one * 0.2f, "WinchSlot", true).AddComponent<ConnectionSlotFemale>();
        host.hostFemale.slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Winch;
        // Add assigns the booster's trail renderer and particles before the component wakes.
        RocketPiece piece = type == RocketPiece.RocketPieceType.Booster ? Add<RocketPieceBooster>(go, b => { b.trailRenderer = go.AddComponent<TrailRenderer>(); b.trailParticles = go.AddComponent<ParticleSystem>(); })
            : type == RocketPiece.RocketPieceType.Top ? Add<RocketPieceTop>(go, t => { }) : Add<RocketPiece>(go, t => { });
        piece.rocketPieceType = type;
        return go;
    }

    static RocketOrder Order(int promotion, params RocketPiece.RocketPieceType[] types) =>
        new RocketOrder { types = types.ToList(), built = types.Select(t => false).ToList(), orderTime = 5, rewardMoney = 1000, rewardPromotion = promotion };

    [Fact]
    public void RocketBuiltOnTheLaunchPadCompletesItsOrderAndPromotesABearWhileTheUnbuiltOrderIsPunished()
    {
        Support();
        var police = EngineHost.BuildPrefab(() => Go("Police", null, Vector3.zero, typeof(Rigidbody), typeof(SphereCollider), typeof(BearPoliceman)));
        police.GetComponent<Rigidbody>().useGravity = false;
        Add<BearPromotionManager>(Go("Promotion", null, Vector3.zero), m => m.pfbBearPoliceman = police);
        var bear = Go("Bear", null, new Vector3(5, 0, 5), typeof(Rigidbody), typeof(Bear));
        bear.GetComponent<Rigidbody>().useGravity = false;
        // The pad uses its own transform as the slot and builds boosters from a dormant prefab.
        Add<LaunchPad>(Go("Pad", null, Vector3.zero), p => { p.tfmPadSlot = p.transform; p.pfbBooster = EngineHost.BuildPrefab(() => Piece(RocketPiece.RocketPieceType.Booster, Vector3.zero)); });
        Enter(GameState.Game);
        var status = GameStatusManager.Instance;
        // The first order (booster, Resource0, top) promotes by 1. The second (booster, top) has
        // promotion -1 and is never built.
        RocketOrderManager.Instance.OrderAdd(Order(1, RocketPiece.RocketPieceType.Booster, RocketPiece.RocketPieceType.Resource0, RocketPiece.RocketPieceType.Top));
        RocketOrderManager.Instance.OrderAdd(Order(-1, RocketPiece.RocketPieceType.Booster, RocketPiece.RocketPieceType.Top));
        float ends = status.RoundEnds;
        int money = status.money;
        Seconds(1.5f);
        // Within 1.5 s the pad provides exactly one booster.
        Assert.Single(Object.FindObjectsOfType<RocketPieceBooster>());

        // Each piece is placed 2 units above the previous one and given two frames to connect.
        Piece(RocketPiece.RocketPieceType.Resource0, new Vector3(0, 2, 0));
        EngineHost.Step(2);
        Piece(RocketPiece.RocketPieceType.Top, new Vector3(0, 4, 0));
        EngineHost.Step(2);
        // Completing the first order adds one completion, 1000 money and 30 seconds to the round
        // end.
        Assert.Equal((1, money + 1000, ends + 30), (status.OrdersCompleted, status.money, status.RoundEnds));
        // Unity's overloaded equality reports the destroyed bear as null.
        Assert.True(bear == null);
        // The policeman is expected where the bear stood, at (5, 0, 5).
        Near(new Vector3(5, 0, 5), Object.FindObjectOfType<BearPoliceman>().transform.position);

        Seconds(5);
        // After the second order's 5 seconds run out, it counts as missed and the round end drops
        // back from ends + 30 to ends.
        Assert.Equal((1, ends), (status.OrdersMissed, status.RoundEnds));
    }

    [Fact]
    public void FactoryCrewFillsEachPieceAndProducesWhileItsSpotIsFreeUntilTheShuttleRefillsIt()
    {
        Support();
        var crew = EngineHost.BuildPrefab(() => Go("Crew", null, Vector3.zero, typeof(Rigidbody), typeof(SphereCollider), typeof(TMPro.TextMeshPro)));
        crew.GetComponent<Rigidbody>().useGravity = false;
        Add<RocketPieceCrew>(crew, c => c.occupyText = crew.GetComponent<TMPro.TextMeshPro>());
        // The factory starts full, with supply 2 of 2, and spawns crew pieces at its own position;
        // the shuttle delivers 5 units above it.
        var factory = Add<FactoryCrew>(Go("Factory", null, Vector3.zero, typeof(TMPro.TextMeshPro)), f => { f.supplyCountText = f.GetComponent<TMPro.TextMeshPro>(); f.pfbPieces = new[] { crew }; f.tfmSpawn = f.transform; f.tfmShipmentDelivery = Go("Delivery", f.transform, new Vector3(0, 5, 0)).transform; f.supplyMax = f.supply = 2; });
        var shuttle = Add<FactoryShipment>(Go("Shuttle", null, new Vector3(30, 5, 0)), s => s.factoryObj = factory.gameObject);
        RocketPieceCrew[] Pieces() => Object.FindObjectsOfType<RocketPieceCrew>();

        Seconds(4.5f);
        // After 4.5 s there is one piece, whose text reads "3/3".
        Assert.Equal("3/3", Assert.Single(Pieces()).occupyText.text);
        // Moving the piece 20 units up frees the spawn spot, and within 1.1 s a second piece
        // appears, leaving supply at 0.
        Pieces()[0].transform.position = Vector3.up * 20;
        Seconds(1.1f);
        Assert.Equal((2, 0, "0"), (Pieces().Length, factory.supply, factory.supplyCountText.text));
        // Freeing the spot again with no supply left must not add a third piece.
        Pieces().First(p => p.transform.position.y < 1).transform.position = Vector3.left * 20;
        Seconds(1.1f);
        Assert.Equal(2, Pieces().Length);

        // Waits up to 60 s for the shuttle to refill the supply to 2, then checks that the shuttle
        // stands at the delivery point.
        StepUntil(() => factory.supply == 2, 60);
        Near(factory.tfmShipmentDelivery.position, shuttle.transform.position);
        Seconds(1.1f);
        // With the spot free and supply back, one more piece spawns and uses one unit.
        Assert.Equal((3, 1, "1"), (Pieces().Length, factory.supply, factory.supplyCountText.text));
    }

    [Fact]
    public void RefineryMakesTheColourItsSwitchesSetAndItsDoorSwallowsPieces()
    {
        Support();
        var refinery = Add<RefineryConveyor>(Go("Refinery", null, Vector3.zero), r =>
        {
            r.tfmOutput = Go("Out", r.transform, new Vector3(10, 0, 0)).transform;
            r.pfbRed = EngineHost.BuildPrefab(() => Go("Red", null, Vector3.zero));
            r.pfbGreen = EngineHost.BuildPrefab(() => Go("Green", null, Vector3.zero));
            r.tfmSwitchRed = Go("SwitchRed", r.transform, Vector3.zero).transform;
            r.tfmSwitchGreen = Go("SwitchGreen", r.transform, Vector3.zero).transform;
        });
        // The green switch trigger sits at z 5 and the door at z -5, both under the refinery.
        Box("GreenTrigger", refinery.transform, new Vector3(0, 0, 5), Vector3.one, "Trigger", true).AddComponent<RefineryGreenSwitchTrigger>();
        Box("Door", refinery.transform, new Vector3(0, 0, -5), Vector3.one, "Trigger", true).AddComponent<RefineryConveyorTriggerDoor>();
        // The floating piece hangs 10 units above the door and stays outside it until it is moved.
        var piece = Body("Piece", new Vector3(0, 10, -5), "RocketPiece");
        piece.AddComponent<RocketPiece>();

        Seconds(7.1f);
        // After 7.1 s one red piece has been made and no green one.
        Assert.Equal((1, 0), (Named("Red(Clone)"), Named("Green(Clone)")));
        // A Lander-layer body in the green trigger presses the green switch down to a local y of
        // -0.35.
        Body("Hand", new Vector3(0, 0, 5), "Lander");
        Seconds(0.2f);
        Assert.Equal(-0.35f, refinery.tfmSwitchGreen.localPosition.y, 3);
        Seconds(7);
        // After 7 s more, one green piece is also made.
        Assert.Equal((1, 1), (Named("Red(Clone)"), Named("Green(Clone)")));

        // Dropping the piece into the door destroys it within 0.4 s.
        piece.transform.position = new Vector3(0, 0, -5);
        Seconds(0.4f);
        Assert.True(piece == null);
    }

    [Fact]
    public void SwitchesFireTheirEventsAndTheSpinDoorRefinesAPieceWithTheBeltStopped()
    {
        Support();
        int pushed = 0, spun = 0;
        // The slide is a kinematic Trigger-layer body under the switch; pressing it means moving
        // it onto the trigger 2 units below.
        var push = Add<PushSwitch>(Go("Push", null, Vector3.zero), p => { p.tfmSlide = Body("Slide", Vector3.zero, "Trigger").transform; p.tfmSlide.SetParent(p.transform); p.pushEvent = new UnityEngine.Events.UnityEvent(); });
        push.tfmSlide.gameObject.AddComponent<PushSwitchSlide>();
        push.tfmSlide.GetComponent<Rigidbody>().isKinematic = true;
        Box("Bottom", push.transform, Vector3.down * 2, Vector3.one, "Trigger", true).AddComponent<PushSwitchTrigger>();
        push.pushEvent.AddListener(() => pushed++);
        var spin = Add<SpinSwitch>(Go("Spin", null, new Vector3(20, 0, 0)), s => { s.tfmCenterMount = Go("Mount", s.transform, Vector3.zero, typeof(Rigidbody)).transform; s.switchEvent = new UnityEngine.Events.UnityEvent(); });
        spin.switchEvent.AddListener(() => spun++);
        var belt = Go("Belt", null, new Vector3(-20, 0, 0), typeof(Rigidbody), typeof(ConveyorBelt)).GetComponent<ConveyorBelt>();
        belt.GetComponent<Rigidbody>().isKinematic = true;
        // Add wires the door's output, platform positions and belt before it wakes.
        var door = Add<SpinSwitchTriggerDoor>(Box("SpinDoor", null, new Vector3(-20, 0, 5), Vector3.one, "Trigger", true), d =>
        {
            d.tfmOutput = Go("Out", null, new Vector3(-20, 0, 10)).transform;
            d.tfmSpinPlatform = Go("Platform", null, new Vector3(-20, 0, 5)).transform;
            d.tfmSpinPlatformDown = Go("Down", null, new Vector3(-20, -2, 5)).transform;
            d.conveyerBelt = belt;
        });
        // The piece starts inside the spin door, and its refined prefab is what should come out.
        var piece = Body("Piece", new Vector3(-20, 0, 5), "RocketPiece");
        piece.AddComponent<RocketPiece>().pfbRefined = EngineHost.BuildPrefab(() => Go("Refined", null, Vector3.zero));

        // A Lander-layer body waits in the bottom trigger, and the slide is moved onto it.
        Body("Hand", Vector3.down * 2, "Lander");
        push.tfmSlide.position = Vector3.down * 2;
        spin.ForceSpin();
        Seconds(0.5f);
        Assert.Equal(1, pushed);
        Assert.False(belt.enabled);
        // Within 0.5 s the push event fires once, the belt stops and the piece is taken in.
        Assert.True(piece == null);
        Seconds(2);
        Assert.Equal(1, spun);
        // By 2.5 s the spin event has fired once and the mount has sunk more than 2 units.
        Assert.True(spin.tfmCenterMount.localPosition.y < -2);
        Seconds(6);
        // After 6 s more, the refined piece stands at the door's output while the belt is still
        // stopped.
        Near(door.tfmOutput.position, GameObject.Find("Refined(Clone)").transform.position);
        Assert.False(belt.enabled);
        Seconds(2.5f);
        // The belt starts again 2.5 s later.
        Assert.True(belt.enabled);
    }

    [Fact]
    public void RefuelPadFillsALanderOnceItStandsStill()
    {
        Support();
        // The refuel trigger is a 4-unit cube centred on the pad.
        Add<RefuelPad>(Go("Pad", null, Vector3.zero), p => Box("Trigger", p.transform, Vector3.zero, Vector3.one * 4, "Trigger", true).AddComponent<RefuelPadTrigger>());
        var lander = LanderBody(new Vector3(0, 3, 0));
        lander.fuelMax = 100;
        lander.fuel = 20;
        var status = GameStatusManager.Instance;
        int refuels = status.Refuels;

        lander.body.velocity = Vector3.down * 2;
        Seconds(1);
        // While the lander moves at 2 units per second, no fuel is added.
        Assert.Equal(20, lander.fuel);
        lander.body.velocity = Vector3.zero;
        Seconds(2.5f);
        Assert.True(lander.fuel >= 100);
        // Once it is still, it fills to at least fuelMax within 2.5 s and counts exactly one
        // refuel.
        Assert.Equal(refuels + 1, status.Refuels);
    }

    [Fact]
    public void WindBarrierEjectsALanderOutsideBulletHellAndFansBlowWhatStaysInThem()
    {
        Support();
        Go("Barrier", null, Vector3.zero, typeof(BoxCollider), typeof(WindBarrier)).GetComponent<BoxCollider>().isTrigger = true;
        Go("Fan", null, new Vector3(50, 0, 0), typeof(SphereCollider), typeof(Fan)).GetComponent<SphereCollider>().isTrigger = true;
        var crate = Body("Crate", new Vector3(50, 0, 0), "Default");
        Enter(GameState.BulletHell);
        var lander = LanderBody(Vector3.zero);
        Seconds(0.5f);
        // In BulletHell the barrier leaves the lander's velocity untouched, while the fan pushes
        // the crate towards +z.
        Assert.Equal(Vector3.zero, lander.body.velocity);
        Assert.True(crate.GetComponent<Rigidbody>().velocity.z > 0);

        // Moving the lander out and back after switching to Game makes it enter the barrier again
        // under the new state; it is then pushed upward faster than 5.
        lander.transform.position = Vector3.up * 50;
        Enter(GameState.Game);
        Seconds(0.1f);
        lander.transform.position = Vector3.zero;
        Seconds(0.5f);
        Assert.True(lander.body.velocity.y > 5);
    }

    [Fact]
    public void WindBarrierKeepsPushingTheLanderWhenAnotherBodyLeavesIt()
    {
        Support();
        // The barrier is a 200-unit trigger cube, so the crate leaves it only when moved to x =
        // 500.
        Box("Barrier", null, Vector3.zero, Vector3.one * 200, "Default", true).AddComponent<WindBarrier>();
        var crate = Body("Crate", new Vector3(10, 0, 0), "Default");
        Enter(GameState.Game);
        var lander = LanderBody(Vector3.zero);
        Seconds(0.2f);
        crate.transform.position = Vector3.right * 500;
        Seconds(1);
        // Zeroing the velocity before two more frames proves the push continues after the other
        // body's exit.
        lander.body.velocity = Vector3.zero;
        EngineHost.Step(2);
        Assert.True(lander.body.velocity.y > 0, $"lander not pushed: {lander.body.velocity}");
    }

    [Fact]
    public void WorldCageShowsTheCageOfTheStateAndItsWallsPushBack()
    {
        Support();
        var cage = Add<WorldCage>(Go("Cage", null, Vector3.zero), c =>
        {
            c.cageTitle = Go("Title", c.transform, Vector3.zero);
            c.cageGame = Go("Game", c.transform, Vector3.zero);
            c.cageBulletHell = Go("BulletHell", c.transform, Vector3.zero);
        });
        // The wall faces -z at z = 10, inside the game cage.
        Box("Wall", cage.cageGame.transform, new Vector3(0, 0, 10), new Vector3(20, 20, 1), "WorldSolid").AddComponent<WorldCageWall>().transform.rotation = Quaternion.LookRotation(Vector3.back);
        bool[] Shown() => new[] { cage.cageTitle.activeSelf, cage.cageGame.activeSelf, cage.cageBulletHell.activeSelf };
        // All three cages stay hidden until a state is entered.
        Assert.Equal(new[] { false, false, false }, Shown());
        Enter(GameState.Title);
        Assert.Equal(new[] { true, false, false }, Shown());
        Enter(GameState.Game);
        Assert.Equal(new[] { false, true, false }, Shown());

        // A Friendly body at z 8 moving +z at 5 units per second reaches the wall within 0.5 s and
        // must end up moving back.
        var bear = Body("Bear", new Vector3(0, 0, 8), "Friendly").GetComponent<Rigidbody>();
        bear.velocity = Vector3.forward * 5;
        Seconds(0.5f);
        Assert.True(bear.velocity.z < 0);
        Enter(GameState.BulletHell);
        Assert.Equal(new[] { false, false, true }, Shown());
    }

    [Fact]
    public void MoverDrivesTheBodyItIsGivenAlongABounceEase()
    {
        Support();
        var platform = Body("Platform", Vector3.zero, "WorldSolid").GetComponent<Rigidbody>();
        platform.isKinematic = true;
        Add<Mover>(Go("Mover", null, Vector3.zero), m => { m.targetBody = platform; m.ease = DG.Tweening.Ease.OutBounce; m.dstPositionLocal = Vector3.up * 10; });
        // Records the platform's height after each of 55 frames.
        var heights = Enumerable.Range(0, 55).Select(i => { EngineHost.Step(); return platform.position.y; }).ToList();
        Assert.True(heights[0] < 1);
        // The height peaks at the 10-unit target, with a small float allowance.
        Assert.InRange(heights.Max(), 9.9f, 10.01f);
        // Among the first 45 consecutive pairs, at least one drop must occur, which shows the
        // bounce ease falling back before it settles.
        Assert.Contains(heights.Zip(heights.Skip(1), (a, b) => b < a).Take(45), down => down);
    }
}
