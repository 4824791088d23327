// Each input adapter turns its device stand-in's state into buttons, trigger, stick and the lander's target rotation.
using UnityEngine;
using Valve.VR;
using wvr;
using Xunit;

/// <summary>
/// Each case runs the same sequence: build the rig for one device, put the device at rest, then
/// write a fixed pose and button state through Hold, and read everything back through the lander
/// controller's input adapter.
/// </summary>
public class InputAdapterTests : RigWorld
{
    /// <summary>
    /// A 40 degree pitch about the x axis, given to every device case that reports an orientation;
    /// on its own it turns the up vector to about (0, 0.77, 0.64), so a target that follows it
    /// leans toward +z.
    /// </summary>
    static readonly Quaternion Tilt = Quaternion.Euler(40f, 0f, 0f);

    // Menu button down, trigger at 0.8 (or clicked), stick forward, the controller pitched forward.
    void Hold(string device, PlayerControllerInput input)
    {
        switch (device)
        {
            // An empty device name drives the Rewired player "Lander1" by action name instead of a
            // VR controller, so the 0.8 trigger value arrives through the "Thruster" axis.
            case "":
                var p = Rewired.ReInput.players.GetPlayer("Lander1");
                p.SetButton("Pause", true); p.SetAxis("Thruster", 0.8f); p.SetAxis("Tilt Vertical", 1f);
                break;
            case "oculus":
                // The two Oculus cases share the helper below and differ only in the trigger
                // button; the Go case presses the touchpad, which has no analog value, and its
                // test data expects 1.
                Hold(OVRInput.Device(((PlayerControllerInputOculus)input).controllerId), OVRInput.Button.PrimaryIndexTrigger);
                break;
            case "oculusgo":
                Hold(OVRInput.Device(((PlayerControllerInputOculusGo)input).controllerId), OVRInput.Button.PrimaryTouchpad);
                break;
            case "vive":
                // Index 3 is the same device index that the test connects through
                // OpenVR.System.StandInConnect, so the adapter reads this controller.
                var v = SteamVR_Controller.Input(3);
                v.SetPress(EVRButtonId.k_EButton_ApplicationMenu, true); v.SetPress(EVRButtonId.k_EButton_SteamVR_Trigger, true);
                v.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(0.8f, 0f)); v.SetAxis(EVRButtonId.k_EButton_Axis0, Vector2.up); v.rotation = Tilt;
                break;
            case "daydream":
                var s = GvrControllerInput.StandInState;
                // Only a click is set here, with no analog trigger value, which is why the test
                // data expects a trigger value of 1 for this case.
                s.connectionState = GvrConnectionState.Connected; s.appButtonState = s.clickButtonState = true; s.touchPos = Vector2.up; s.orientation = Tilt;
                break;
            case "wave":
                // The controller is chosen by the type on the input's own
                // WaveVR_DevicePoseTracker, so the test writes to the device the adapter reads.
                var w = WaveVR_Controller.Input(input.GetComponent<WaveVR_DevicePoseTracker>().type);
                w.connected = true; w.axis = Vector2.up; w.rotation = Tilt;
                w.SetPress(WVR_InputId.WVR_InputId_Alias1_Menu, true); w.SetPress(WVR_InputId.WVR_InputId_Alias1_Trigger, true);
                break;
        }
    }

    static void Hold(OVRInput.StandInDevice d, OVRInput.Button trigger)
    {
        // Button.Two is paired with the trigger button on every Oculus device, and the BTN_MENU
        // press-down assertion relies on it.
        d.connected = true; d.buttons = OVRInput.Button.Two | trigger; d.indexTrigger = 0.8f; d.thumbstick = Vector2.up; d.rotation = Tilt;
    }

    [Theory]
    [InlineData("", 0.8f)]
    [InlineData("oculus", 0.8f)]
    [InlineData("oculusgo", 1f)]
    [InlineData("vive", 0.8f)]
    [InlineData("daydream", 1f)]
    [InlineData("wave", 1f)]
    public void AdapterReadsItsDevice(string device, float trigger)
    {
        // This is set before Scene, so SteamVR counts as active only while the vive rig is built.
        SteamVR.active = device == "vive";
        Scene(device);
        EngineHost.Step(2);
        // Controller 3 is connected only after two frames have run, and two more frames pass
        // before the input is read.
        if (SteamVR.active) OpenVR.System.StandInConnect(3, ETrackedDeviceClass.Controller);
        EngineHost.Step(2);
        var input = lander.controller.input;
        // The trigger must be released at this point, so the press-down checked after Hold is a
        // real change from up to down.
        Assert.False(input.DeviceGetPress(InputActionButton.BTN_RAW_TRIGGER));
        Hold(device, input);
        EngineHost.Step(1);
        Assert.True(input.DeviceGetPressDown(InputActionButton.BTN_MENU));
        Assert.True(input.DeviceGetPressDown(InputActionButton.BTN_RAW_TRIGGER));
        // A second frame with the same state must clear press-down and keep press; this shows that
        // press-down lasts exactly one frame.
        EngineHost.Step(1);
        Assert.False(input.DeviceGetPressDown(InputActionButton.BTN_RAW_TRIGGER));
        Assert.True(input.DeviceGetPress(InputActionButton.BTN_RAW_TRIGGER) && input.DeviceGetHairTrigger());
        Assert.Equal(trigger, input.DeviceGetTriggerValue());
        Assert.Equal(Vector2.up, input.DeviceGetAxis());
        var target = Quaternion.identity;
        lander.controller.CalculateTargetRotationFromController(ref target);
        // For Rewired, the stick is taken relative to the camera's heading flattened onto the
        // ground; every VR case uses world forward. More than 0.1 of the target's up vector must
        // point along that direction.
        var forward = device == "" ? Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized : Vector3.forward;
        Assert.True(Vector3.Dot(target * Vector3.up, forward) > 0.1f);
    }
}
