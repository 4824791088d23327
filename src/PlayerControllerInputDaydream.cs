/*
 * Daydream controller input built on GvrControllerInput. It maps the app button to the menu action
 * and the click button to the trigger, and treats the touchpad position as the axis. Axis-touch
 * edges come from comparing this frame with the previous one. Throw velocity comes from the
 * controller's acceleration, rotated and scaled into the movable rig's space, then sampled at a
 * point through the helper rigidbody.
 */
using UnityEngine;

public class PlayerControllerInputDaydream : PlayerControllerInput
{
	private int deviceIndex;
	private bool prevAxisTouch;
	private bool currAxisTouch;

	private Transform tipTransform;

	private const float throwVelocityBoost = 1.0f;

	/// <summary>
	/// The base Start is not called, so the hold point is not rotated and no touch coroutine
	/// starts; the beam tip is the controller model's Tip node instead.
	/// </summary>
	public override void Start()
	{
		tipTransform = transform.Find("ArmModel/Visual/ControllerFBX/MeshScale/ControllerMesh/Tip");
	}

	public override void Update()
	{
		base.Update();

		var axis = DeviceGetAxis();

		const float epsilon = 0.001f;
		// A touch counts when the squared touch position is above 0.001, meaning the position is
		// more than about 0.032 from (0,0).
		bool axisTouching = axis.sqrMagnitude > epsilon;

		// Shifting current into previous once per Update produces the one-frame edges that
		// DeviceGetAxisTouchDown and DeviceGetAxisTouchUp report.
		prevAxisTouch = currAxisTouch;
		currAxisTouch = axisTouching;
	}

	public override Vector3 GetThrowVelocity()
	{
		return GetThrowVelocity( transform.position );
	}

	public override Vector3 GetThrowVelocity( Vector3 pos )
	{
		Vector3 releaseVelocity = GvrControllerInput.Accel;

		if (movableRig)
		{
			// The rig's rotation turns the reading into world orientation, and the magnitude of
			// its local scale multiplies it; a scale of (1,1,1) gives a factor of about 1.73.
			releaseVelocity = movableRig.transform.rotation * releaseVelocity * movableRig.transform.localScale.magnitude;
		}

		Rigidbody r = throwVolumeHelper;
		// The helper rigidbody is borrowed: it is moved to the controller and given the velocity
		// so GetPointVelocity can sample at pos, then its velocity is reset to zero.
		r.transform.position = transform.position;
		r.velocity = releaseVelocity;
		// throwVelocityBoost is 1, so the sampled velocity passes through unchanged.
		Vector3 ret = r.GetPointVelocity(pos) * throwVelocityBoost;
		r.velocity = Vector3.zero;

		return ret;
	}

	public override Vector3 GetThrowAngularVelocity()
	{
		Vector3 releaseVelocity = GvrControllerInput.Gyro;

		if (movableRig)
		{
			// Unlike the linear velocity, the gyro reading is rotated into the rig's space but not
			// scaled.
			releaseVelocity = movableRig.transform.rotation * releaseVelocity;
		}

		return releaseVelocity;
	}

	protected override Transform GetBeamTip()
	{
		return tipTransform;
	}

	public override bool DeviceGetPress(InputActionButton actionBtn)
	{
		switch (actionBtn)
		{
			case InputActionButton.BTN_MENU:				return GvrControllerInput.AppButton;

			// Actions this controller has no input for report false, and so does any action not
			// listed.
			case InputActionButton.BTN_ONE:
			case InputActionButton.BTN_TWO:
			case InputActionButton.BTN_THREE:
			case InputActionButton.BTN_FOUR:
			case InputActionButton.BTN_WINCH:
			case InputActionButton.BTN_RAW_TRACKPAD:		return false;

			case InputActionButton.BTN_RAW_TRIGGER:			return GvrControllerInput.ClickButton;
			case InputActionButton.BTN_RAW_GRIP:			return false;
		}

		return false;
	}

	public override bool DeviceGetPressDown(InputActionButton actionBtn)
	{
		switch (actionBtn)
		{
			case InputActionButton.BTN_MENU:				return GvrControllerInput.AppButtonDown;

			case InputActionButton.BTN_ONE:
			case InputActionButton.BTN_TWO:
			case InputActionButton.BTN_THREE:
			case InputActionButton.BTN_FOUR:
			case InputActionButton.BTN_WINCH:
			case InputActionButton.BTN_RAW_TRACKPAD:		return false;

			case InputActionButton.BTN_RAW_TRIGGER:			return GvrControllerInput.ClickButtonDown;
			case InputActionButton.BTN_RAW_GRIP:			return false;
		}

		return false;
	}

	public override bool DeviceGetPressUp(InputActionButton actionBtn)
	{
		switch (actionBtn)
		{
			case InputActionButton.BTN_MENU:				return GvrControllerInput.AppButtonUp;

			case InputActionButton.BTN_ONE:
			case InputActionButton.BTN_TWO:
			case InputActionButton.BTN_THREE:
			case InputActionButton.BTN_FOUR:
			case InputActionButton.BTN_WINCH:
			case InputActionButton.BTN_RAW_TRACKPAD:		return false;

			case InputActionButton.BTN_RAW_TRIGGER:			return GvrControllerInput.ClickButtonUp;
			case InputActionButton.BTN_RAW_GRIP:			return false;
		}

		return false;
	}

	public override float DeviceGetTriggerValue()
	{
		// The click button has no analog travel, so the trigger value is either 0 or 1.
		return GvrControllerInput.ClickButton ? 1.0f : 0.0f;
	}
	
	public override bool DeviceGetHairTrigger()
	{
		return GvrControllerInput.ClickButton;
	}

	public override bool DeviceGetHairTriggerUp()
	{
		return GvrControllerInput.ClickButtonUp;
	}

	public override bool DeviceGetHairTriggerDown()
	{
		return GvrControllerInput.ClickButtonDown;
	}

	public override Vector2 DeviceGetAxis()
	{
		return GvrControllerInput.TouchPos;
	}

	public override bool DeviceGetAxisTouch()
	{
		return currAxisTouch;
	}

	public override bool DeviceGetAxisTouchDown()
	{
		if (currAxisTouch && !prevAxisTouch)
		{
			return true;
		}
		return false;
	}

	public override bool DeviceGetAxisTouchUp()
	{
		if (!currAxisTouch && prevAxisTouch)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The touch queries ignore actionBtn and report the touchpad state for every action.
	/// </summary>
	public override bool DeviceGetTouch(InputActionButton actionBtn)
	{
		return GvrControllerInput.IsTouching;
	}

	public override bool DeviceGetTouchUp(InputActionButton actionBtn)
	{
		return GvrControllerInput.TouchUp;
	}
	public override bool DeviceGetTouchDown(InputActionButton actionBtn)
	{
		return GvrControllerInput.TouchDown;
	}

	public override bool DeviceIsConnected()
	{
		return GvrControllerInput.State == GvrConnectionState.Connected;
	}

	/// <summary>
	/// Left empty, so the haptic total computed each frame has no output on this device.
	/// </summary>
	protected override void UpdateHapticFrame( float hapticVal )
	{
	}
}
