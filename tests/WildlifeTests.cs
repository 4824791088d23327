// Birds (flocks, landing, hopping, scaring) and bears (spawning and the idle AI).
using System.Linq;
using UnityEngine;
using Xunit;

public class WildlifeTests : WorldSceneTest
{
    /// <summary>
    /// Builds a bird with a trigger sphere, a light rigidbody, an animator and an empty child named
    /// Visual, and wires them into the BirdUnit; the caller's set callback runs after those fields
    /// are filled, so it can add to or override them.
    /// </summary>
    static BirdUnit Bird(Transform parent, Vector3 pos, System.Action<BirdUnit> set)
    {
        var go = Go("Bird", parent, pos, typeof(SphereCollider), typeof(Rigidbody), typeof(Animator));
        go.GetComponent<SphereCollider>().isTrigger = true;
        var body = go.GetComponent<Rigidbody>();
        body.mass = 0.05f;
        body.drag = 1;
        var visual = Go("Visual", go.transform, Vector3.zero);
        return Add<BirdUnit>(go, b => { b.body = body; b.visual = visual; b.animator = go.GetComponent<Animator>(); set(b); });
    }

    [Fact]
    public void FlockFliesItsBirdsOutAndBringsThemBackPastTheirTravelDistance()
    {
        Support();
        // The prototype is built unparented with an empty setter, so every bird the flock makes
        // starts from the same default unit.
        var proto = EngineHost.BuildPrefab(() => Bird(null, Vector3.zero, b => { }).gameObject);
        // Gravity is turned off only on the prototype, so the flown-out birds are not pulled down
        // while they travel.
        proto.GetComponent<Rigidbody>().useGravity = false;
        // With birdSpread at 0 and birdTravelDistance at 20, half a second later each bird is
        // expected to be farther than 20 units from the flock.
        var flock = Add<BirdFlock>(Go("Flock", null, new Vector3(0, 20, 0)), f => { f.birdProto = proto; f.numBirds = 3; f.birdSpread = 0; f.birdTravelDistance = 20; f.birdRespawnInterval = 1; });
        Seconds(0.5f);
        var birds = flock.GetComponentsInChildren<BirdUnit>();
        Assert.Equal(3, birds.Length);
        Assert.All(birds, b => Assert.True(Vector3.Distance(b.transform.position, flock.transform.position) > 20));
        // Away birds are expected to be shrunk, with their Visual scaled below 0.1.
        Assert.All(birds, b => Assert.True(b.visual.transform.localScale.x < 0.1f));
        // Each flag latches through |=, so a bird only has to come within 1 unit once, and the
        // birds need not all be home on the same frame.
        var back = new bool[3];
        StepUntil(() =>
        {
            for (int i = 0; i < 3; i++) back[i] |= Vector3.Distance(birds[i].transform.position, flock.transform.position) < 1;
            return back.All(x => x);
        });
    }

    [Fact]
    public void LandedBirdHopsAroundItsSpotAndFliesOffForGoodWhenTheLanderComes()
    {
        Support();
        Enter(GameState.Title);
        var spot = new Vector3(5, 0, 5);
        var bird = Bird(null, spot, b => { b.doLandSeq = true; b.doDespawnOnScare = true; });
        var zone = bird.GetComponent<SphereCollider>();
        // After a single step the trigger zone is off, and it turns back on only once the landing
        // sequence has finished.
        EngineHost.Step();
        Assert.False(zone.enabled);
        StepUntil(() => zone.enabled);
        Near(spot, bird.transform.position);
        Assert.True(bird.animator.GetBool("TriggerAnimIdle"));
        // Takes 600 steps and records the bird's flat XZ distance from its spot; a maximum between
        // 0.01 and 0.5 means it hopped, yet stayed close.
        var hops = Enumerable.Range(0, 600).Select(i => { EngineHost.Step(); return (bird.transform.position - spot).FlattenXZ().magnitude; }).ToList();
        Assert.InRange(hops.Max(), 0.01f, 0.5f);

        // The lander appears 0.3 units from the spot, which must count as a scare.
        LanderBody(spot + Vector3.right * 0.3f);
        Seconds(0.5f);
        Assert.False(zone.enabled);
        Assert.True(bird.animator.GetBool("TriggerAnimTakeOff"));
        Assert.True(bird.transform.position.y > spot.y + 0.5f);
        // A destroyed Unity object compares equal to null, so this waits for the despawn that
        // doDespawnOnScare asks for.
        StepUntil(() => bird == null);
    }

    static GameObject BearPrefab() => EngineHost.BuildPrefab(() =>
    {
        var go = Go("Bear", null, Vector3.zero, typeof(CapsuleCollider), typeof(Rigidbody));
        // Bears sit on the Friendly layer, the same layer the blocker boxes use in the
        // spawn-blocking test.
        go.layer = LayerMask.NameToLayer("Friendly");
        var body = go.GetComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = body.angularDrag = 5;
        Go("Model", go.transform, Vector3.zero, typeof(Animator));
        go.AddComponent<Bear>();
        return go;
    });

    [Fact]
    public void BearSpawnPopulatesHalfItsNodesAndIdleBearsWalkAndAct()
    {
        Support();
        var bear = BearPrefab();
        // Index i holds the entry for PrefabNames value i, so a lookup by enum finds the built
        // bear in the Bear slot and a named prefab in each other slot.
        RegisterPrefabs(Enumerable.Range(0, (int)PrefabNames.Bear + 1).Select(i => i == (int)PrefabNames.Bear ? bear : Prefab(((PrefabNames)i).ToString())).ToArray());
        Box("Ground", null, Vector3.down * 0.5f, new Vector3(100, 1, 100), "Default");
        LanderBody(new Vector3(0, 5, -10));
        var spawn = Go("BearSpawn", null, Vector3.zero);
        // Four nodes are made; the test expects two bears, half of them.
        foreach (var x in new[] { -6, -2, 2, 6 }) Go("Node", spawn.transform, new Vector3(x, 0.25f, 0), typeof(BearSpawnNode));
        spawn.AddComponent<BearSpawn>();

        Seconds(2.4f);
        Assert.Empty(Object.FindObjectsOfType<Bear>());
        Seconds(2);
        var bears = Object.FindObjectsOfType<Bear>();
        Assert.Equal(2, bears.Length);
        // Assert.Contains uses exact equality, so each bear must stand exactly on a node's
        // position.
        Assert.All(bears, b => Assert.Contains(b.transform.position, spawn.GetComponentsInChildren<BearSpawnNode>().Select(n => n.transform.position)));
        Assert.All(bears, b => Assert.Equal(Vector3.one, b.transform.localScale));

        var start = bears.Select(b => b.transform.position).ToArray();
        var acts = new[] { "LookAround", "Yawn", "Dance01", "Sleeping", "WavingFull", "PointingFull", "HailTaxi", "TalkingLoop" };
        float walked = 0;
        StepUntil(() =>
        {
            // walked keeps the largest flat displacement any bear has reached since spawning, so a
            // bear that walks away and then comes back still counts.
            walked = Mathf.Max(walked, bears.Zip(start, (b, p) => (b.transform.position - p).FlattenXZ().magnitude).Max());
            return walked > 0.5f && bears.Any(b => b.GetComponentInChildren<Animator>() is var a && a.enabled && acts.Any(a.GetBool)) && bears.Any(b => b.GetComponentsInChildren<AudioSource>().Any(a => a.isPlaying));
        }, 30);
    }

    [Fact]
    public void BearSpawnLetsFramesRunWhileEveryNodeIsBlockedAndSpawnsOnceOneFrees()
    {
        Support();
        RegisterPrefabs(Prefab("Bear"));
        var spawn = Go("BearSpawn", null, Vector3.zero);
        // Each Node gets a Friendly-layer box at its own position, so both nodes are blocked from
        // the start.
        var blockers = new[] { -2, 2 }.Select(x => Box("Blocker", null, Go("Node", spawn.transform, new Vector3(x, 0, 0)).transform.position, Vector3.one, "Friendly")).ToArray();
        spawn.AddComponent<BearSpawn>();

        // Stepped off the test thread so a frame that never ends shows as a timeout.
        var frames = System.Threading.Tasks.Task.Run(() => Seconds(4));
        bool ran = frames.Wait(System.TimeSpan.FromSeconds(5));
        // The blocker is moved away even if the first wait timed out, so the second wait can still
        // finish.
        blockers[0].transform.position = Vector3.up * 50;
        Assert.True(ran && frames.Wait(System.TimeSpan.FromSeconds(5)), "frames stalled while every node was blocked");
        Assert.Equal(0, Named("Bear(Clone)"));
        Seconds(1);
        Assert.Equal(1, Named("Bear(Clone)"));
    }

    [Fact]
    public void TiltedBearRightsItselfAndNeverWandersOffItsGround()
    {
        Support();
        Box("Ground", null, Vector3.up * 0.25f, Vector3.one, "Default");
        // A fixed seed makes the bear's random wander targets the same on every run.
        Random.InitState(7);
        var bear = Object.Instantiate(BearPrefab(), Vector3.up * 0.75f, Quaternion.Euler(40f, 0f, 0f) * Quaternion.Euler(0f, 180f, 0f)).GetComponent<Bear>();
        bear.StartCoroutine(bear.DoUpright());
        Seconds(0.6f);
        // A dot product above 0.97 means the bear's up axis is within about 14 degrees of
        // vertical.
        Assert.True(Vector3.Dot(bear.transform.up, Vector3.up) > 0.97f);

        // Every wander target lies off the one-metre ground, so none is walked to.
        float strayed = 0;
        for (int i = 0; i < 120; i++)
        {
            Seconds(1);
            strayed = Mathf.Max(strayed, bear.transform.position.FlattenXZ().magnitude);
        }
        // Over 120 one-second steps, the bear's largest flat distance from the origin must stay
        // below 0.3.
        Assert.True(strayed < 0.3f, $"strayed {strayed}");
    }
}
