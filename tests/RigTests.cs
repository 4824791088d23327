// Rig and device set-up from the detected or overridden devices.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RigTests : RigWorld
{
    [Fact]
    public void NoHeadsetGivesGamepadRigBoundToLander()
    {
        var binds = new List<(Lander, PlayerControllerLander)>();
        // Records every lander-to-controller bind; Scene() without a device override gives the
        // gamepad rig.
        EventManager.Instance.EventLanderBindToController += (l, c) => binds.Add((l, c));
        Scene();
        EngineHost.Step(3);
        Assert.NotNull(rig.GetComponentInChildren<Camera>().GetComponent<PlayerThirdPersonCamera>());
        Assert.NotNull(rig.GetComponent<PlayerInputManagerGamepad>());
        var controller = rig.GetComponentInChildren<PlayerControllerLanderGamepad>();
        Assert.NotNull(controller.GetComponent<PlayerControllerInputGamepad>());
        // Exactly one bind, of the scene's lander to the rig's gamepad controller, and the lander
        // keeps that same controller.
        Assert.Equal(new[] { (lander, (PlayerControllerLander)controller) }, binds);
        Assert.Same(controller, lander.controller);
    }

    [Fact]
    public void ChaseCameraWithItsLanderGoneLetsAStateChangeReachEveryListener()
    {
        Scene();
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        // Destroy takes effect at the end of the frame, so a step runs before the listener is
        // added. Changing to Title must then reach that listener once, and the chase camera's
        // target reads null.
        Object.Destroy(lander.gameObject);
        EngineHost.Step();
        var seen = new List<GameState>();
        EventManager.Instance.EventGameStateChanged += (from, to) => seen.Add(to);
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        Assert.Equal(new[] { GameState.Title }, seen);
        Assert.Null(rig.GetComponentInChildren<PlayerThirdPersonCamera>().target);
    }

    [Theory]
    [InlineData("oculus", typeof(PlayerInputManagerOculus), typeof(PlayerControllerInputOculus), 2)]
    [InlineData("oculusgo", typeof(PlayerInputManagerOculusGo), typeof(PlayerControllerInputOculusGo), 1)]
    [InlineData("vive", typeof(PlayerInputManagerVive), typeof(PlayerControllerInputVive), 1)]
    [InlineData("daydream", typeof(PlayerInputManagerDaydream), typeof(PlayerControllerInputDaydream), 1)]
    [InlineData("wave", typeof(PlayerRigAutoselect), typeof(PlayerControllerInputWave), 2)]
    public void OverrideSetsUpItsManagerAndAdapters(string device, System.Type manager, System.Type adapter, int controllers)
    {
        // SteamVR is active only for the vive row, which also connects a controller at device
        // index 3 after two frames.
        SteamVR.active = device == "vive";
        Scene(device);
        EngineHost.Step(2);
        if (SteamVR.active) Valve.VR.OpenVR.System.StandInConnect(3, Valve.VR.ETrackedDeviceClass.Controller);
        EngineHost.Step(2);
        Assert.NotNull(rig.GetComponent(manager));
        var links = Object.FindObjectsOfType<PlayerControllerLander>();
        // The oculus and wave rows expect two controllers and the others one; every controller's
        // input must be the row's adapter type.
        Assert.Equal(controllers, links.Length);
        Assert.All(links, l => Assert.IsType(adapter, l.input));
        Assert.Contains(lander.controller, links);
        // An OVRManager is on the rig only for the oculus and oculusgo rows.
        Assert.Equal(device.StartsWith("oculus"), rig.GetComponent<OVRManager>() != null);
    }
}
