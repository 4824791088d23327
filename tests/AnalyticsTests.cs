// The analytics session and its upload to a loopback listener of the test's own.
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class AnalyticsTests : WorldTest
{
    /// <summary>
    /// Every message the engine logs during the test, filled by the handler StartGame adds;
    /// AnalyticsOffSendsNothing searches it for the upload's log line.
    /// </summary>
    readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
    readonly int port = FreePort();

    /// <summary>
    /// Binds port 0 so the OS picks a free loopback port, reads the number it chose, then releases
    /// it so the test's HttpListener and the game's server override can both use it.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Points the game's analytics at this test's port, sets the opt-in flag, then steps the game
    /// to FirstTimeStartup and moves it into the Game state.
    /// </summary>
    AnalyticsManager StartGame(bool enabled)
    {
        Application.logMessageReceived += (m, s, t) => log.Enqueue(m);
        AudioScene.Register(AudioScene.Event("game_timer_low_alert", 1f, true));
        GameSettings.Instance.AnalyticsServerOverride = $"http://127.0.0.1:{port}/";
        GameSettings.Instance.OptionEnableAnonymousAnalytics = enabled;
        // Read only for its side effect, ahead of AnalyticsManager.Instance.
        _ = GameStatusManager.Instance;
        var analytics = AnalyticsManager.Instance;
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        GameStateManager.Instance.ChangeGameState(GameState.Game);
        return analytics;
    }

    [Fact]
    public async Task GameSessionRecordsEventsAndIsPostedOnFinish()
    {
        PlayerPrefs.SetInt("SessionNumber", 4);
        PlayerPrefs.SetString("AnonymousId", "anon");
        using (var server = new HttpListener())
        {
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // The listener starts waiting for a request before the game starts, so the upload sent
            // on Finish has somewhere to arrive.
            var request = server.GetContextAsync();
            var analytics = StartGame(true);
            var holder = new GameObject("Lander");
            holder.SetActive(false);
            var lander = holder.AddComponent<Lander>();
            lander.CurrentPassenger = holder.AddComponent<BearPassengerTaxi>();
            var events = EventManager.Instance;
            // Pickup and dropoff are 50 steps apart; the test expects them to come out as one
            // Timed delivery averaging about one second.
            events.EventOnPickup(lander, null, null);
            EngineHost.Step(50);
            events.EventOnDropoff(lander, null, null);
            // Only the 30 added between frenzy start and end is expected as
            // GoldCarsCoinsCollected; with the 70 added after it, CurrentScore is 30 + 70 = 100.
            events.EventLanderFrenzyStart(lander);
            GameStatusManager.Instance.AddMoney(30);
            events.EventLanderFrenzyEnd(lander);
            GameStatusManager.Instance.AddMoney(70);
            // Of these two, only the error's message is expected in session.Exceptions; the
            // warning is left out.
            Debug.LogWarning("not recorded");
            Debug.LogError("boom");
            GameStateManager.Instance.ChangeGameState(GameState.Finish);

            // Steps the game until the request has arrived, so the await below finds it already
            // completed.
            StepUntil(() => request.IsCompleted);
            var context = await request;
            var session = JsonUtility.FromJson<AnalyticsSession>(new StreamReader(context.Request.InputStream).ReadToEnd());
            var answer = Encoding.UTF8.GetBytes("OK");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Closing the response ends the request; the test then steps until the manager reports
            // it is no longer sending.
            context.Response.Close();
            StepUntil(() => !analytics.BusySending);

            Assert.Equal("/submitanalytics", context.Request.Url.AbsolutePath);
            Assert.Equal(100, session.CurrentScore);
            // SessionNumber 4, saved before the start, is expected to be posted, and saved back,
            // as 6.
            Assert.Equal(6, session.SessionNumber);
            Assert.Equal(6, PlayerPrefs.GetInt("SessionNumber"));
            Assert.Equal("anon", session.AnonymousId);
            Assert.Equal(DeliveryType.Timed, session.Snapshots.Single().CurrentDelivery);
            // The snapshot's Time is read as seconds on the same scale as DateTime.Now ticks
            // divided by ticks per second, and must lie between 0 and 30 s behind now.
            Assert.InRange(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond - (double)session.Snapshots.Single().Time, 0, 30);
            var stats = session.DeliveryStats.Single();
            Assert.Equal((DeliveryType.Timed, 1), (stats.BearType, stats.DeliveryCount));
            Assert.InRange(stats.AverageDeliveryTime, 0.99f, 1.01f);
            Assert.Equal(30, session.GoldCarsCoinsCollected);
            Assert.Equal(new[] { "boom" }, session.Exceptions.Select(e => e.Message));
        }
    }

    [Fact]
    public void AnalyticsOffSendsNothing()
    {
        var analytics = StartGame(false);
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        EngineHost.Step(5);
        Assert.DoesNotContain(log, m => m.StartsWith("Submitting analytics"));
    }

    [Fact]
    public void ServerDownLeavesTheSessionsExceptionsAloneAndGameGoesOn()
    {
        var analytics = StartGame(true);
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        // No listener is on the port here, so the upload fails; BusySending is already true right
        // after the Finish change, before any step.
        Assert.True(analytics.BusySending);
        StepUntil(() => !analytics.BusySending);
        // The upload thread's error messages are not the main thread's: the session does not record them.
        Assert.Empty(AnalyticsManager.CurrentSession.Exceptions);
        // After the failed upload the session still follows later state changes.
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        Assert.Equal(GameState.Title, AnalyticsManager.CurrentSession.SessionState);
    }
}
