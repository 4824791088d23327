/*
 * Feeds a tracked Touch controller into the PlayerControllerInput interface through OVRInput, with
 * controllerId choosing the controller for every query. Update copies the tracked local pose onto
 * this transform with fixed rotation and position offsets. Button and touch queries translate
 * InputActionButton values into OVRInput flags. Throw queries move tracked velocities into world
 * space through movableRig, using the throwVolumeHelper body for the linear velocity.
 */
using UnityEngine;

public class PlayerControllerInputOculus : PlayerControllerInput
{
    [ReadOnlyAttribute]
    public OVRInput.Controller controllerId;

    private Transform beamTip;

    /// <summary>
    /// A -15 degree turn about X, applied after the tracked rotation in Update.
    /// </summary>
    private static Vector3 controllerRotLocalOffset = Vector3.right * -15f;
    /// <summary>
    /// Offsets the position 4 cm forward and 3 cm down in the controller's rotated frame.
    /// </summary>
    private static Vector3 controllerPosLocalOffset = (Vector3.forward * 0.04f) + (Vector3.down * 0.03f);

    private const float throwVelocityBoost = 1f;

    private OVRInput.Button FromInputActionButtonToButton(InputActionButton InputActionButton)
    {

        // Unlisted values fall back to Button.One; BTN_MENU shares Two with BTN_TWO, and BTN_WINCH
        // shares One with BTN_ONE.
        OVRInput.Button button = OVRInput.Button.One;
        switch (InputActionButton)
        {
            case InputActionButton.BTN_MENU:
                button = OVRInput.Button.Two;
                break;
            case InputActionButton.BTN_ONE:
                button = OVRInput.Button.One;
                break;
            case InputActionButton.BTN_TWO:
                button = OVRInput.Button.Two;
                break;
            case InputActionButton.BTN_THREE:
                button = OVRInput.Button.Three;
                break;
            case InputActionButton.BTN_FOUR:
                button = OVRInput.Button.Four;
                break;
            case InputActionButton.BTN_WINCH:
                button = OVRInput.Button.One;
                break;
            case InputActionButton.BTN_RAW_TRACKPAD:
                button = OVRInput.Button.PrimaryThumbstick;
                break;
            case InputActionButton.BTN_RAW_TRIGGER:
                button = OVRInput.Button.PrimaryIndexTrigger;
                break;
            case InputActionButton.BTN_RAW_GRIP:
                button = OVRInput.Button.PrimaryHandTrigger;
                break;
        }

        return button;
    }

    private OVRInput.Touch FromActionBtnToTouch(InputActionButton actionBtn)
    {
        // Only trackpad, trigger and grip have cases; grip maps to None, and anything else falls
        // back to Touch.One.
        OVRInput.Touch touch = OVRInput.Touch.One;
        switch (actionBtn)
        {
            case InputActionButton.BTN_RAW_TRACKPAD:
                touch = OVRInput.Touch.PrimaryThumbstick;
                break;
            case InputActionButton.BTN_RAW_TRIGGER:
                touch = OVRInput.Touch.PrimaryIndexTrigger;
                break;
            case InputActionButton.BTN_RAW_GRIP:
                touch = OVRInput.Touch.None;
                break;
        }
        return touch;
    }

    protected override Transform GetBeamTip()
    {
        // If the child path is missing, the transform itself is cached, so later calls skip the
        // search and the beam starts at the controller origin.
        if(beamTip == null)
            beamTip = transform.Find("Visual/ControllerFBX/RootJoint/AntennaAnchorJoint");

        if (beamTip == null)
            beamTip = transform;

        return beamTip;
    }

    public override Vector3 GetThrowVelocity()
    {
        return GetThrowVelocity(transform.position);
    }

    public override Vector3 GetThrowVelocity(Vector3 pos)
    {
        // Tracked velocity is in tracking space; the rig rotation turns it into world space.
        Vector3 velocity = OVRInput.GetLocalControllerVelocity(controllerId);
        if (movableRig)
        {
            velocity = movableRig.transform.rotation * velocity;
        }
        // The helper body serves as a calculator: placed at the controller with that velocity,
        // GetPointVelocity adds any spin-induced part at pos, and the body's linear velocity is
        // zeroed afterwards.
        Rigidbody body = throwVolumeHelper;
        body.transform.position = transform.position;
        body.velocity = velocity;
        Vector3 pointVelocity = body.GetPointVelocity(pos) * throwVelocityBoost;
        body.velocity = Vector3.zero;

        return pointVelocity;
    }

    public override Vector3 GetThrowAngularVelocity()
    {
        float angle;
        Vector3 axis;

        Vector3 rot = OVRInput.GetLocalControllerAngularVelocity(controllerId);

        // The angle-axis split yields a world-space angular velocity in radians per second
        // when the rig rotates.
        angle = rot.magnitude * Mathf.Rad2Deg;
        // A zero angular velocity normalizes to a zero axis and gives zero; 2 rad/s becomes 114.6
        // degrees and converts back to 2 rad/s.
        axis = rot.normalized;

        if (movableRig)
        {
            axis = movableRig.transform.rotation * axis;
        }

        Vector3 angularVelocity = axis * angle * Mathf.Deg2Rad;

        return angularVelocity;
    }

    /// <summary>
    /// Held, press and release checks share one button mapping.
    /// </summary>
    public override bool DeviceGetPress(InputActionButton InputActionButton)
    {
        return OVRInput.Get(FromInputActionButtonToButton(InputActionButton), controllerId);
    }

    public override bool DeviceGetPressDown(InputActionButton InputActionButton)
    {
        return OVRInput.GetDown(FromInputActionButtonToButton(InputActionButton), controllerId);
    }

    public override bool DeviceGetPressUp(InputActionButton InputActionButton)
    {
        return OVRInput.GetUp(FromInputActionButtonToButton(InputActionButton), controllerId);
    }

    public override float DeviceGetTriggerValue()
    {
        return OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, controllerId);
    }

    /// <summary>
    /// Uses OVRInput's own trigger button state, with no threshold here.
    /// </summary>
    public override bool DeviceGetHairTrigger()
    {
        return DeviceGetPress(InputActionButton.BTN_RAW_TRIGGER);
    }

    public override bool DeviceGetHairTriggerUp()
    {
        return DeviceGetPressUp(InputActionButton.BTN_RAW_TRIGGER);
    }

    public override bool DeviceGetHairTriggerDown()
    {
        return DeviceGetPressDown(InputActionButton.BTN_RAW_TRIGGER);
    }

    public override Vector2 DeviceGetAxis()
    {
        var lookAngles = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controllerId);

        return lookAngles;
    }

    public override bool DeviceGetTouch(InputActionButton actionBtn)
    {
        return OVRInput.Get(FromActionBtnToTouch(actionBtn), controllerId);
    }

    public override bool DeviceGetTouchUp(InputActionButton actionBtn)
    {
        return OVRInput.GetUp(FromActionBtnToTouch(actionBtn), controllerId);
    }

    public override bool DeviceGetTouchDown(InputActionButton actionBtn)
    {
        return OVRInput.GetDown(FromActionBtnToTouch(actionBtn), controllerId);
    }

    public override void Update()
    {
        base.Update();

        // The pose is written in local coordinates, so the parent object defines the tracking
        // space.
        Quaternion updatedRotation = OVRInput.GetLocalControllerRotation(controllerId);
        updatedRotation *= Quaternion.Euler(controllerRotLocalOffset);

        Vector3 updatedPosition = OVRInput.GetLocalControllerPosition(controllerId);

        transform.localRotation = updatedRotation;
        // The offset turns with the final rotation, so it stays fixed relative to the controller
        // body.
        transform.localPosition = updatedPosition + (updatedRotation * controllerPosLocalOffset);
    }

	public override bool DeviceIsConnected()
	{
		OVRInput.Controller connected = OVRInput.GetConnectedControllers ();

        // A nonzero bitwise overlap means controllerId is among the connected controllers.
        return ((connected & controllerId) != 0);
	}

    public void OnConnected(OVRInput.Controller id)
    {
        // The id is stored before validation, so an unsupported type stays assigned after the
        // error is logged.
        controllerId = id;

        if (controllerId != OVRInput.Controller.LTouch && controllerId != OVRInput.Controller.RTouch)
        {
            Debug.LogErrorFormat("Invalid OVR Input Controller type: '{0}'", id);
            return;
        }
    }

    private float prevHapticVal = -1f;
    protected override void UpdateHapticFrame(float hapticVal)
    {
        // Repeated values are skipped, so OVRInput is called only on change; the -1 start lets the
        // first non-negative value through.
        if (hapticVal == prevHapticVal)
        {
            return;
        }
        prevHapticVal = hapticVal;

        float hapticIntensity = 0.1f;

        // Amplitude is the value × 0.1, clamped to 0..1: 5 gives 0.5, and 10 or more gives full
        // strength.
        OVRInput.SetControllerVibration(0.5f, Mathf.Clamp01(hapticVal * hapticIntensity), controllerId);
    }

}
