/*
 * Feeds a single tracked controller into the PlayerControllerInput interface through OVRInput,
 * keeping the pose, throw and haptic flow of PlayerControllerInputOculus but remapping inputs. The
 * touchpad press joins the index trigger for the raw trigger, and trackpad and grip map to None.
 * The analog trigger value and the hair trigger read as fully pressed while the touchpad is held.
 * The beam tip is a child found once in Start.
 */
using UnityEngine;

public class PlayerControllerInputOculusGo : PlayerControllerInput
{
    [ReadOnlyAttribute]
    public OVRInput.Controller controllerId;

    /// <summary>
    /// GetBeamTip returns this as is, so it is null when the child path is absent.
    /// </summary>
    private Transform tipTransform;

    private static Vector3 controllerRotLocalOffset = Vector3.right * -15f;
    private static Vector3 controllerPosLocalOffset = (Vector3.forward * 0.04f) + (Vector3.down * 0.03f);

    private const float throwVelocityBoost = 1f;

    private OVRInput.Button FromInputActionButtonToButton(InputActionButton InputActionButton)
    {

        // Unlisted values fall back to Button.One; a None mask matches no button, so trackpad and
        // grip queries report false.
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
				button = OVRInput.Button.None; //Use Touchpad instead of thumbstick
                break;
            case InputActionButton.BTN_RAW_TRIGGER:
				button = OVRInput.Button.PrimaryIndexTrigger | OVRInput.Button.PrimaryTouchpad; //Use any trigger
                break;
            case InputActionButton.BTN_RAW_GRIP:
				button = OVRInput.Button.None; //Unavailable on Go controller
                break;
        }

        return button;
    }


    private OVRInput.Touch FromActionBtnToTouch(InputActionButton actionBtn)
    {
        // Unlisted values fall back to Touch.One.
        OVRInput.Touch touch = OVRInput.Touch.One;
        switch (actionBtn)
        {
            case InputActionButton.BTN_RAW_TRACKPAD:
				touch = OVRInput.Touch.None; //Use Touchpad instead of thumbstick
                break;
            case InputActionButton.BTN_RAW_TRIGGER:
				touch = OVRInput.Touch.PrimaryIndexTrigger | OVRInput.Touch.PrimaryTouchpad; //Use any trigger
                break;
            case InputActionButton.BTN_RAW_GRIP:
				touch = OVRInput.Touch.None; //Unavailable on the Go controller
                break;
        }
        return touch;
    }
	
    public override void Start()
    {
        tipTransform = transform.Find("Visual/ControllerMobile/Tip");

		base.Start();
    }
	
    protected override Transform GetBeamTip()
    {
        return tipTransform;
    }

    public override Vector3 GetThrowVelocity()
    {
        return GetThrowVelocity(transform.position);
    }

    public override Vector3 GetThrowVelocity(Vector3 pos)
    {
        // Rotated from tracking space into world space by the rig, then converted by the helper
        // body into the velocity at pos; the body's linear velocity is zeroed afterwards.
        Vector3 velocity = OVRInput.GetLocalControllerVelocity(controllerId);
        if (movableRig)
        {
            velocity = movableRig.transform.rotation * velocity;
        }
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

        // The angular velocity is split into angle (degrees) and axis, then back to
        // radians on a world axis.
        angle = rot.magnitude * Mathf.Rad2Deg;
        axis = rot.normalized;

        if (movableRig)
        {
            axis = movableRig.transform.rotation * axis;
        }

        // 3 rad/s becomes about 171.9 degrees and converts back to 3 rad/s; only the axis changes
        // when a rig rotates it.
        Vector3 angularVelocity = axis * angle * Mathf.Deg2Rad;

        return angularVelocity;
    }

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
        // Reads the analog trigger of controllerId; the touchpad check below reads whichever
        // controller OVRInput reports as Active.
        float axis = OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, controllerId);

		//If touchpad is pressed sets returned value to 1
		if(OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active)) {
			axis = 1f;
		}

        return axis;
    }

    /// <summary>
    /// Any travel above zero counts, so 0.02 reports true, and a pressed touchpad forces it on.
    /// </summary>
    public override bool DeviceGetHairTrigger()
    {
        float axis = OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, controllerId);
	    if (OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active))
	    {
		    axis = 1f;
	    }
        return (axis > 0f);
    }

    /// <summary>
    /// Edges use the combined trigger-or-touchpad mask on controllerId.
    /// </summary>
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
        // Reads the thumbstick axis of controllerId, as PlayerControllerInputOculus does.
        var lookAngles = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controllerId);

        return lookAngles;
    }

    /// <summary>
    /// Touch queries go through FromActionBtnToTouch, where trackpad and grip map to Touch.None.
    /// </summary>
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

        // The tracked local rotation is tilted -15 degrees about X, and the position is shifted 4
        // cm forward and 3 cm down in that rotated frame.
        Quaternion updatedRotation = OVRInput.GetLocalControllerRotation(controllerId);
        updatedRotation *= Quaternion.Euler(controllerRotLocalOffset);

        Vector3 updatedPosition = OVRInput.GetLocalControllerPosition(controllerId);

        transform.localRotation = updatedRotation;
        transform.localPosition = updatedPosition + (updatedRotation * controllerPosLocalOffset);
    }

	public override bool DeviceIsConnected()
	{
		OVRInput.Controller connected = OVRInput.GetConnectedControllers ();

        // A nonzero bitwise overlap means controllerId is connected.
        return ((connected & controllerId) != 0);
	}

    public void OnConnected(OVRInput.Controller id)
    {
        // The id is stored without checking the controller type.
        controllerId = id;
    }

	private float prevHapticVal = -1f;
	
    protected override void UpdateHapticFrame(float hapticVal)
	{
        // Only changed values reach OVRInput; the -1 start lets the first non-negative value
        // through.
        if(hapticVal == prevHapticVal)
		{
            return;
		}

		prevHapticVal = hapticVal;

        // An intensity of 0.4 gives amplitude 0.5 at a value of 1.25 and full strength from 2.5
        // up; frequency stays at 0.5.
        float hapticIntensity = 0.4f;

        OVRInput.SetControllerVibration(0.5f, Mathf.Clamp01(hapticVal * hapticIntensity), controllerId);
	}
}
