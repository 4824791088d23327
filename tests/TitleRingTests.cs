// The title rings (InteractiveRing kinds, LevelManager's ring hooks): start, auto-start, hard mode, bullet hell, exit.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using Xunit;

public class TitleRingTests : RoundScene
{
    /// <summary>
    /// The ring is built inactive and gets its trigger collider, scale node, painted enabled mesh
    /// and labels before SetActive(true). Its enable-time code therefore sees every reference set.
    /// RingMeshDisabled and LabelNotUnlocked are only created as named children and are not
    /// assigned to any field.
    /// </summary>
    static InteractiveRing Ring(Type kind, Vector3 at)
    {
        var go = Inactive(kind.Name);
        go.transform.position = at;
        go.AddComponent<SphereCollider>().isTrigger = true;
        var r = (InteractiveRing)go.AddComponent(kind);
        r.PlayerMask = LayerMask.GetMask("Lander");
        r.ScaleNode = Part(go, "ScaleNode");
        r.Ring = Painted(Part<MeshRenderer>(go, "ScaleNode/RingMeshEnabled"));
        Part(go, "ScaleNode/RingMeshDisabled");
        r.Label = Part<TextMeshPro>(go, "Label");
        Part(go, "LabelNotUnlocked");
        r.HowToUnlockInstructionsLabel = Part<TextMeshPro>(go, "HowToUnlock").transform;
        go.SetActive(true);
        return r;
    }

    // The title with a landed lander at its spawn.
    static Lander OnTitle()
    {
        // The lander is made before Startup and before Title is entered. The method waits until it
        // has landed, so each ring test starts with the lander at rest.
        var lander = MakeLander(Vector3.zero);
        Startup();
        States.ChangeGameState(GameState.Title);
        StepUntil(() => lander.landerState == Lander.LanderState.Landed);
        return lander;
    }

    static void Enter(Lander lander, InteractiveRing ring)
    {
        // The lander is moved to the ring's centre, and two steps let the physics trigger register
        // the overlap.
        lander.transform.position = ring.transform.position;
        EngineHost.Step(2);
    }

    [Fact]
    public void LanderEnteringTheStartRingStartsGame()
    {
        var ring = Ring(typeof(InteractiveRingStartGame), new Vector3(0, 10, 20));
        var lander = OnTitle();
        // Fifty steps with the lander parked away from the ring leave the title in place; only
        // entering the ring starts the game.
        EngineHost.Step(50);
        Assert.Equal(GameState.Title, States.gameState);
        Enter(lander, ring);
        Assert.Equal(GameState.Game, States.gameState);
    }

    [Fact]
    public void FlyingOnTitleStartsGameAfterTheAutoStartTime()
    {
        Ring(typeof(InteractiveRingStartGame), new Vector3(0, 10, 20));
        var lander = OnTitle();
        EngineHost.Step(100);
        // No ring is entered after launch. The game must start by itself AutoStartTimeSeconds
        // after the lander starts flying, within a 0.05 s margin.
        Launch(lander);
        float flying = Time.time;
        StepUntil(() => States.gameState == GameState.Game);
        Assert.InRange(Time.time - flying, GameSettings.Instance.AutoStartTimeSeconds, GameSettings.Instance.AutoStartTimeSeconds + 0.05f);
    }

    /// <summary>
    /// Each key listed in a case is set to 1 in PlayerPrefs. The hard ring needs HardModeUnlocked,
    /// and the bullet hell ring needs both keys. A locked ring keeps the title; the how-to-unlock
    /// label shows for a hard ring with no keys and for a bullet hell ring with only
    /// HardModeUnlocked, but not for a bullet hell ring with no keys.
    /// </summary>
    [Theory]
    [InlineData(typeof(InteractiveRingStartGameHard), "", GameState.Title, true)]
    [InlineData(typeof(InteractiveRingStartGameHard), "HardModeUnlocked", GameState.GameHard, false)]
    [InlineData(typeof(InteractiveRingStartBulletHell), "", GameState.Title, false)]
    [InlineData(typeof(InteractiveRingStartBulletHell), "HardModeUnlocked", GameState.Title, true)]
    [InlineData(typeof(InteractiveRingStartBulletHell), "HardModeUnlocked BulletHellUnlocked", GameState.BulletHell, false)]
    public void UnlockRingsStartTheirModeOnlyWithTheirKeys(Type kind, string keys, GameState after, bool howToUnlock)
    {
        foreach (var key in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries)) PlayerPrefs.SetInt(key, 1);
        var ring = Ring(kind, new Vector3(0, 10, 20));
        var lander = OnTitle();
        // A ring is enabled exactly when its case expects its mode to start.
        Assert.Equal(after != GameState.Title, ring.Enabled);
        Enter(lander, ring);
        Assert.Equal(after, States.gameState);
        Assert.Equal(howToUnlock, ring.HowToUnlockInstructionsLabel.gameObject.activeSelf);
    }

    [Fact]
    public void InstructionsLabelPopsUpAgainOnASecondEntryAfterTheFirstHid()
    {
        // This plain InteractiveRing gets an instructions label as a child that is added after the
        // ring was built.
        var ring = Ring(typeof(InteractiveRing), new Vector3(0, 10, 20));
        ring.InstructionsLabel = Part(ring.gameObject, "Instructions").transform;
        var lander = OnTitle();
        Enter(lander, ring);
        // The first entry shows the label, and the test waits for it to hide again by itself.
        StepUntil(() => !ring.InstructionsLabel.gameObject.activeSelf);
        lander.transform.position = Vector3.zero;
        // ScaleIn brings the ring back. The second entry waits until the collider is enabled,
        // because a disabled collider raises no trigger.
        ring.ScaleIn();
        StepUntil(() => ring.GetComponent<Collider>().enabled);
        Enter(lander, ring);
        EngineHost.Step(50);
        Assert.True(ring.InstructionsLabel.gameObject.activeSelf);
        // Both the label being active and its full (1,1,1) scale are checked after fifty steps.
        Assert.Equal(Vector3.one, ring.InstructionsLabel.localScale);
    }

    [Fact]
    public void LevelManagerHooksStartGameFromItsStartRingAndQuitFromItsExitRing()
    {
        // Both rings are plain InteractiveRings. The LevelManager, built inactive and wired before
        // activation, gives them their start and exit roles.
        var start = Ring(typeof(InteractiveRing), new Vector3(0, 10, 20));
        var exit = Ring(typeof(InteractiveRing), new Vector3(20, 10, 20));
        var go = Inactive("LevelManager");
        var level = go.AddComponent<LevelManager>();
        level.RingStartGame = start;
        level.RingExitGame = exit;
        go.SetActive(true);
        var lander = OnTitle();
        Enter(lander, start);
        Assert.Equal(GameState.Game, States.gameState);
        EngineHost.Step(50);
        // During play, the exit ring's collider is off.
        Assert.False(exit.GetComponent<Collider>().enabled);

        States.ChangeGameState(GameState.Title);
        // After returning to Title, the test waits both for the exit ring's collider to turn on
        // and for the lander to land, so the exit is entered from rest.
        StepUntil(() => exit.GetComponent<Collider>().enabled && lander.landerState == Lander.LanderState.Landed);
        Enter(lander, exit);
        Assert.True(EngineHost.HasQuit);
    }

    [Fact]
    public void ExitRingSubmitsTheSessionWaitsWhileItIsSendingThenQuits()
    {
        // Binding a listener to port 0 gives a free loopback port. The listener is then stopped,
        // so HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string server = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using (var http = new HttpListener())
        {
            http.Prefixes.Add(server);
            http.Start();
            HttpListenerContext context = null;
            // The callback stores the first request, and the test polls context from its own
            // thread.
            http.BeginGetContext(result => context = http.EndGetContext(result), null);
            GameSettings.Instance.AnalyticsServerOverride = server;
            new GameObject("AnalyticsManager", typeof(AnalyticsManager));
            var ring = Ring(typeof(InteractiveRingExitGame), new Vector3(0, 10, 20));
            bool sendingWhenEntered = false;
            // BusySending is sampled inside the entered event, which shows that the upload is
            // already running when that event fires.
            ring.EventLanderEntered += (l, r) => sendingWhenEntered = AnalyticsManager.Instance.BusySending;
            var lander = OnTitle();
            Enter(lander, ring);
            Assert.True(sendingWhenEntered);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => context != null, 10000));
            // The request is held unanswered through 150 steps, and the game must not quit during
            // that time.
            EngineHost.Step(150);
            Assert.False(EngineHost.HasQuit);
            Assert.EndsWith("/submitanalytics", context.Request.Url.AbsolutePath);
            // The body carries SessionState as the integer value of Title.
            Assert.Contains("\"SessionState\":" + (int)GameState.Title, new StreamReader(context.Request.InputStream).ReadToEnd());
            // Answering "OK" ends the send. Only after that does the quit come, with the ring
            // label reading "Thanks for playing!".
            context.Response.Close(new byte[] { (byte)'O', (byte)'K' }, false);
            StepUntil(() => EngineHost.HasQuit);
            Assert.Equal("Thanks for playing!", ring.Label.text);
        }
    }
}
