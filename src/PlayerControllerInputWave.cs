/*
 * Adapts a Wave VR controller to the PlayerControllerInput interface by reading from a
 * WaveVR_Controller.Device chosen in Start from the type on the sibling WaveVR_DevicePoseTracker.
 * Press queries map only the menu, touchpad, trigger and system actions to Wave input ids and
 * return false for every other action. The trigger value and the hair-trigger queries treat a
 * trigger press and a touchpad press as one digital button. Update samples the axis each frame to
 * keep current and previous touch flags for edge detection, and throw velocity is read back
 * through the helper rigidbody. Haptic frames produce no output.
 */
using UnityEngine;
using wvr;

public class PlayerControllerInputWave : PlayerControllerInput
{
  private int deviceIndex;

  private bool prevAxisTouch;

  private bool currAxisTouch;

  /// <summary>
  /// Assigned in Start, which needs a WaveVR_DevicePoseTracker on the same GameObject. Every query
  /// reads this device, so none of them should be called before Start.
  /// </summary>
  public WaveVR_Controller.Device input;

  private const float throwVelocityBoost = 1f;

  public override void Start()
  {
    base.Start();
    WaveVR_DevicePoseTracker component = this.GetComponent<WaveVR_DevicePoseTracker>();
    this.input = WaveVR_Controller.Input(component.type);
  }

  public override void Update()
  {
    base.Update();
    // Unlike the SteamVR version, there is no unbound check here, so the device must already exist
    // when Update first runs.
    Vector2 axis = this.DeviceGetAxis();
    // A squared length above 0.001 counts as touched. For example, (0.04, 0) gives 0.0016 and is
    // touched.
    bool axisTouched = axis.sqrMagnitude > 0.001f;
    // Moving the current flag into the previous one before storing the new sample gives the
    // one-frame edges used by DeviceGetAxisTouchDown and DeviceGetAxisTouchUp.
    this.prevAxisTouch = this.currAxisTouch;
    this.currAxisTouch = axisTouched;
  }

  public override Vector3 GetThrowVelocity()
  {
    return this.GetThrowVelocity(this.transform.position);
  }

  public override Vector3 GetThrowVelocity(Vector3 pos)
  {
    // The pose velocity arrives as three separate fields, copied into x, y and z in the order v0,
    // v1, v2.
    Vector3 velocity = new Vector3(this.input.pose.Velocity.v0, this.input.pose.Velocity.v1, this.input.pose.Velocity.v2);
    // With a movable rig, the velocity is rotated by the rig's rotation and multiplied by the
    // length of its scale vector, so a uniform scale of 1 multiplies it by about 1.73.
    if (this.movableRig)
      velocity = this.movableRig.transform.rotation * velocity * this.movableRig.transform.localScale.magnitude;
    // The helper body is placed at the controller and given the velocity so GetPointVelocity can
    // return the velocity at pos. Its velocity is cleared afterwards.
    Rigidbody body = this.throwVolumeHelper;
    body.transform.position = this.transform.position;
    body.velocity = velocity;
    Vector3 pointVelocity = body.GetPointVelocity(pos) * throwVelocityBoost;
    body.velocity = Vector3.zero;
    return pointVelocity;
  }

  public override Vector3 GetThrowAngularVelocity()
  {
    Vector3 angularVelocity = new Vector3(this.input.pose.AngularVelocity.v0, this.input.pose.AngularVelocity.v1, this.input.pose.AngularVelocity.v2);
    // Angular velocity is only rotated into the rig's orientation and is not scaled.
    if (this.movableRig)
      angularVelocity = this.movableRig.transform.rotation * angularVelocity;
    return angularVelocity;
  }

  public override bool DeviceGetPress(InputActionButton actionBtn)
  {
    // Only menu, trackpad, trigger and system reach the device. Grip, the numbered buttons, the
    // winch and anything unknown always read as not pressed.
    switch (actionBtn)
    {
      case InputActionButton.BTN_MENU:
        return this.input.GetPress(WVR_InputId.WVR_InputId_Alias1_Menu);
      case InputActionButton.BTN_RAW_TRACKPAD:
          return this.input.GetPress(WVR_InputId.WVR_InputId_Alias1_Touchpad);
      case InputActionButton.BTN_ONE:
      case InputActionButton.BTN_TWO:
      case InputActionButton.BTN_THREE:
      case InputActionButton.BTN_FOUR:
      case InputActionButton.BTN_WINCH:
        return false;
      case InputActionButton.BTN_RAW_TRIGGER:
        return this.input.GetPress(WVR_InputId.WVR_InputId_Alias1_Trigger);
      case InputActionButton.BTN_RAW_GRIP:
        return false;
      case InputActionButton.BTN_SYSTEM:
        return this.input.GetPress(WVR_InputId.WVR_InputId_Alias1_System);
      default:
        return false;
    }
  }

  public override bool DeviceGetPressDown(InputActionButton actionBtn)
  {
    // Uses the same mapping as DeviceGetPress but reports only the frame the press starts. The
    // three press switches need to stay in step.
    switch (actionBtn)
    {
      case InputActionButton.BTN_MENU:
        return this.input.GetPressDown(WVR_InputId.WVR_InputId_Alias1_Menu);
      case InputActionButton.BTN_RAW_TRACKPAD:
          return this.input.GetPressDown(WVR_InputId.WVR_InputId_Alias1_Touchpad);
      case InputActionButton.BTN_ONE:
      case InputActionButton.BTN_TWO:
      case InputActionButton.BTN_THREE:
      case InputActionButton.BTN_FOUR:
      case InputActionButton.BTN_WINCH:
        return false;
      case InputActionButton.BTN_RAW_TRIGGER:
        return this.input.GetPressDown(WVR_InputId.WVR_InputId_Alias1_Trigger);
      case InputActionButton.BTN_RAW_GRIP:
        return false;
      case InputActionButton.BTN_SYSTEM:
        return this.input.GetPressDown(WVR_InputId.WVR_InputId_Alias1_System);
      default:
        return false;
    }
  }

  public override bool DeviceGetPressUp(InputActionButton actionBtn)
  {
    // Uses the same mapping again and reports only the frame the press ends.
    switch (actionBtn)
    {
      case InputActionButton.BTN_MENU:
        return this.input.GetPressUp(WVR_InputId.WVR_InputId_Alias1_Menu);
      case InputActionButton.BTN_RAW_TRACKPAD:
          return this.input.GetPressUp(WVR_InputId.WVR_InputId_Alias1_Touchpad);
      case InputActionButton.BTN_ONE:
      case InputActionButton.BTN_TWO:
      case InputActionButton.BTN_THREE:
      case InputActionButton.BTN_FOUR:
      case InputActionButton.BTN_WINCH:
        return false;
      case InputActionButton.BTN_RAW_TRIGGER:
        return this.input.GetPressUp(WVR_InputId.WVR_InputId_Alias1_Trigger);
      case InputActionButton.BTN_RAW_GRIP:
        return false;
      case InputActionButton.BTN_SYSTEM:
        return this.input.GetPressUp(WVR_InputId.WVR_InputId_Alias1_System);
      default:
        return false;
    }
  }

  public override float DeviceGetTriggerValue()
  {
    // Returns only 0 or 1, with no analog range. The value is 1 while either the trigger or the
    // touchpad is held.
    return !this.DeviceGetPress(InputActionButton.BTN_RAW_TRIGGER) && !this.DeviceGetPress(InputActionButton.BTN_RAW_TRACKPAD) ? 0.0f : 1f;
  }

  public override bool DeviceGetHairTrigger()
  {
    // A touchpad press counts as a hair-trigger press on this device.
    return this.DeviceGetPress(InputActionButton.BTN_RAW_TRIGGER) || this.DeviceGetPress(InputActionButton.BTN_RAW_TRACKPAD);
  }

  public override bool DeviceGetHairTriggerUp()
  {
    // True when either input is released this frame, even if the other one is still held.
    return this.DeviceGetPressUp(InputActionButton.BTN_RAW_TRIGGER) || this.DeviceGetPressUp(InputActionButton.BTN_RAW_TRACKPAD);
  }

  public override bool DeviceGetHairTriggerDown()
  {
    // True on the frame either input is pressed, so pressing the second input while the first is
    // held fires again.
    return this.DeviceGetPressDown(InputActionButton.BTN_RAW_TRIGGER) || this.DeviceGetPressDown(InputActionButton.BTN_RAW_TRACKPAD);
  }

  public override Vector2 DeviceGetAxis()
  {
    return new Vector2(this.input.axis.x, this.input.axis.y);
  }

  public override bool DeviceGetAxisTouch()
  {
    return this.currAxisTouch;
  }

  public override bool DeviceGetAxisTouchDown()
  {
    return this.currAxisTouch && !this.prevAxisTouch;
  }

  public override bool DeviceGetAxisTouchUp()
  {
    return !this.currAxisTouch && this.prevAxisTouch;
  }

  public override bool DeviceGetTouch(InputActionButton actionBtn)
  {
    // Each touch query ignores actionBtn and always reads the touchpad.
    return this.input.GetTouch(WVR_InputId.WVR_InputId_Alias1_Touchpad);
  }

  public override bool DeviceGetTouchUp(InputActionButton actionBtn)
  {
    return this.input.GetTouchUp(WVR_InputId.WVR_InputId_Alias1_Touchpad);
  }

  public override bool DeviceGetTouchDown(InputActionButton actionBtn)
  {
    return this.input.GetTouchDown(WVR_InputId.WVR_InputId_Alias1_Touchpad);
  }

  public override bool DeviceIsConnected()
  {
    return this.input.connected;
  }

  protected override void UpdateHapticFrame(float hapticVal)
  {
  }
}
