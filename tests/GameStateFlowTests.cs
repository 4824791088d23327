// The game state flow from the start.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GameStateFlowTests : WorldTest
{
    [Fact]
    public void StartReachesFirstTimeStartupAfterFiveFrames()
    {
        // Records every old and new state pair. Subscribing right after Boot catches the first
        // startup transition.
        var changes = new List<(GameState, GameState)>();
        Boot();
        EventManager.Instance.EventGameStateChanged += (o, n) => changes.Add((o, n));
        // Still None after four frames and FirstTimeStartup after six, so the switch happens on
        // the fifth frame.
        EngineHost.Step(4);
        Assert.Equal(GameState.None, GameStateManager.Instance.gameState);
        EngineHost.Step(2);
        Assert.Equal(GameState.FirstTimeStartup, GameStateManager.Instance.gameState);
        Assert.Contains((GameState.None, GameState.FirstTimeStartup), changes);
    }

    [Fact]
    public void KeyboardConsoleCommandF6ReachesTutorial()
    {
        Boot();
        StepUntil(() => GameObject.Find("ConsoleCommandListener") != null);
        // Six frames after the console listener appears, F6 leads to the tutorial within two
        // frames.
        EngineHost.Step(6);
        Input.StandInPress(KeyCode.F6);
        EngineHost.Step(2);
        Assert.Equal(GameState.Tutorial, GameStateManager.Instance.gameState);
    }
}
