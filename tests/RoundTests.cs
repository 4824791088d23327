// The round timer and money (GameStatusManager).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoundTests : RoundScene
{
    [Fact]
    public void RoundStartsFromSettingsRunsOutToFinishAndReportsMoneyAndTime()
    {
        // A three-second round with ten starting money keeps the expected values easy to trace:
        // the round ends at start + 3, and after the two-second extension it ends at start + 5.
        GameSettings.Instance.RoundTimeSeconds = 3;
        GameSettings.Instance.GameMoneyInitial = 10;
        var status = GameStatusManager.Instance;
        var events = new List<string>();
        // Handlers are attached before Startup, so the money and time events of the round are
        // recorded in the order they fire. Money is recorded as "now old" and time as "seconds
        // after start, delta".
        EventManager.Instance.EventMoneyChanged += (now, old) => events.Add($"money {now} {old}");
        EventManager.Instance.EventTimeExtended += (ends, delta) => events.Add($"time {ends - status.RoundStarted} {delta}");
        Startup();

        States.ChangeGameState(GameState.Game);
        float start = Time.time;
        Assert.Equal(start, status.RoundStarted);
        Assert.Equal(start + 3, status.RoundEnds);
        Assert.Equal(10, status.money);
        status.AddMoney(25);
        status.ExtendGametime(2);
        // AddMoney(25) from 10 reports 35 and 10. ExtendGametime(2) moves the end from start+3 to
        // start+5, which is reported as 5 and 2.
        Assert.Equal(new[] { "money 35 10", "time 5 2" }, events);

        EngineHost.RunUntil(() => States.gameState == GameState.Finish);
        // The 0.05 s margin allows for the frame in which Finish is detected.
        Assert.InRange(Time.time, start + 5, start + 5.05f);
    }

    [Fact]
    public void TimerEndsOnlyPlayStatesAndGameHardFromGameOpensANewRound()
    {
        GameSettings.Instance.RoundTimeSeconds = 1;
        var status = GameStatusManager.Instance;
        Startup();
        States.ChangeGameState(GameState.Title);
        // One hundred steps run well past the one-second round, so still being in Title shows that
        // the timer does not end a non-play state.
        EngineHost.Step(100);
        Assert.Equal(GameState.Title, States.gameState);

        States.ChangeGameState(GameState.Game);
        status.AddMoney(50);
        EngineHost.Step(30);
        States.ChangeGameState(GameState.GameHard);
        // Money is back at the initial amount despite the 50 added, and the one-second timer
        // counts again from the switch.
        Assert.Equal(GameSettings.Instance.GameMoneyInitial, status.money);
        Assert.Equal(Time.time + 1, status.RoundEnds);
        EngineHost.RunUntil(() => States.gameState == GameState.Finish, 60);
        Assert.Equal(GameState.Finish, States.gameState);
    }
}
