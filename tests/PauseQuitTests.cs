// The pause menu and time scale (PauseMenu, PlayerControllerInput, PauseTimeScaleManager), quitting (wrapper, Android and Oculus Go back keys).
using System;
using UnityEngine;
using Xunit;

public class PauseQuitTests : RoundScene
{
    readonly PauseMenu menu;
    readonly Transform tip;

    /// <summary>
    /// Each test gets its own pause menu and gamepad controller; tip is the controller's HoldPoint,
    /// whose rotation Press turns to aim at a button.
    /// </summary>
    public PauseQuitTests()
    {
        menu = BuildPauseMenu();
        var pad = new GameObject("Controller");
        tip = Part(pad, "Helper/HoldPoint").transform;
        pad.AddComponent<PlayerControllerInputGamepad>();
    }

    // Escape opens the menu; the controller's beam is aimed at a button and the trigger pulled.
    void Pause()
    {
        EngineHost.Step(2);
        Input.StandInPress(KeyCode.Escape);
        EngineHost.Step(30);
        Assert.True(menu.state);
        Assert.Equal(0, Time.timeScale);
    }

    void Press(string button)
    {
        // Aims the HoldPoint at the named button under the menu's ScaleNode, pulls the Thruster
        // axis for two frames, releases it, then runs 30 frames for the menu to act.
        tip.rotation = Quaternion.LookRotation(menu.transform.Find("ScaleNode/" + button).position - tip.position);
        Pad.SetAxis("Thruster", 1);
        EngineHost.Step(2);
        Pad.SetAxis("Thruster", 0);
        EngineHost.Step(30);
    }

    [Fact]
    public void EscapeOpensTheMenuAndStopsTimeAndResumeRestartsIt()
    {
        Pause();
        Press("Resume");
        Assert.False(menu.state);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void GamepadPauseButtonOpensTheMenuAndStopsTime()
    {
        EngineHost.Step(2);
        Pad.SetButton("Pause", true);
        EngineHost.Step(30);
        Assert.True(menu.state);
        Assert.Equal(0, Time.timeScale);
    }

    [Theory]
    [InlineData("Return", GameState.Title)]
    [InlineData("Tutorial", GameState.Tutorial)]
    [InlineData("Quit", GameState.Game)]
    public void MenuButtonsReturnToTitleStartTheTutorialOrQuit(string button, GameState after)
    {
        // Startup has to reach FirstTimeStartup before the state is moved to Game; the Quit row
        // expects the state to remain Game while HasQuit turns true, and every row expects the
        // time scale back at 1.
        Startup();
        States.ChangeGameState(GameState.Game);
        Pause();
        Press(button);
        Assert.Equal(after, States.gameState);
        Assert.Equal(button == "Quit", EngineHost.HasQuit);
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData(typeof(AndroidQuitHandling), true, 0)]
    [InlineData(typeof(OculusGoQuitHandling), false, 1)]
    public void AndroidBackKeyQuitsAndOculusGoBackKeyAsksForConfirmation(Type handler, bool quits, int confirmations)
    {
        // The rows differ only in the handler type added; on Android, Unity reports the back key
        // as KeyCode.Escape. The Android handler quits at once, while the Oculus Go handler shows
        // the confirm-quit dialog once and does not quit.
        Application.platform = RuntimePlatform.Android;
        Input.backButtonLeavesApp = true;
        OVRManager.isHmdPresent = true;
        new GameObject("QuitHandling", handler);
        EngineHost.Step(2);
        Input.StandInPress(KeyCode.Escape);
        EngineHost.Step(2);
        Assert.Equal(quits, EngineHost.HasQuit);
        Assert.Equal(confirmations, OVRManager.StandInConfirmQuitShown);
    }
}
