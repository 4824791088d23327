/*
 * Adapts a SteamVR controller to the PlayerControllerInput interface by reading button, trigger,
 * axis and pose data from the SteamVR device at a stored index. That index stays at -1 until
 * OnConnected assigns it. Button queries go through FromInputActionButton to pick a SteamVR button
 * id. Update samples the trackpad axis each frame and keeps current and previous touch flags, and
 * the axis touch, touch-down and touch-up queries are built from those flags. Throw velocity feeds
 * the device velocity, turned into the rig's space, into a helper rigidbody and reads back the
 * velocity at a chosen point.
 */
using UnityEngine;
using Valve.VR;

public class PlayerControllerInputVive : PlayerControllerInput
{
  /// <summary>
  /// A value of -1 means no device is bound, and GetHeadDevice returns null until OnConnected
  /// stores a non-negative index, so the device-reading methods expect OnConnected to have run.
  /// </summary>
  private int deviceIndex = -1;

  private bool prevAxisTouch;

  private bool currAxisTouch;

  private Transform beamTip;

  private const float throwVelocityBoost = 1f;

  public override void Start()
  {
    base.Start();
  }

  public override void Update()
  {
    base.Update();
    // Skipped while no index is set, so an unbound controller reports no touch instead of reading
    // from a null device.
    Vector2 axis = this.deviceIndex < 0 ? Vector2.zero : this.DeviceGetAxis();
    // Touch is inferred from the stick or pad being off center: (0.02, 0.02) has a squared length
    // of 0.0008 and counts as untouched, while (0.04, 0) gives 0.0016 and counts as touched.
    bool axisTouched = axis.sqrMagnitude > 0.001f;
    // Moving the current flag into the previous one before storing the new sample gives one-frame
    // edge detection, so Update must run once per frame for the touch-down and touch-up queries to
    // be correct.
    this.prevAxisTouch = this.currAxisTouch;
    this.currAxisTouch = axisTouched;
  }

  protected override Transform GetBeamTip()
  {
    // The lookup result is cached, and if the child path is missing the controller's own transform
    // is cached instead, so Find runs at most once in either case.
    if (this.beamTip == null)
      this.beamTip = this.transform.Find("Visual/ControllerFBX/RootJoint/AntennaAnchorJoint");
    if (this.beamTip == null)
      this.beamTip = this.transform;
    return this.beamTip;
  }

  private EVRButtonId FromInputActionButton(InputActionButton actionBtn)
  {
    // Any action not listed below, such as BTN_SYSTEM, falls back to the application menu button.
    // The four numbered buttons, the winch and the raw trackpad all map to the touchpad, so this
    // device cannot tell them apart.
    EVRButtonId evrButtonId = EVRButtonId.k_EButton_ApplicationMenu;
    switch (actionBtn)
    {
      case InputActionButton.BTN_MENU:
        evrButtonId = EVRButtonId.k_EButton_ApplicationMenu;
        break;
      case InputActionButton.BTN_ONE:
      case InputActionButton.BTN_TWO:
      case InputActionButton.BTN_THREE:
      case InputActionButton.BTN_FOUR:
      case InputActionButton.BTN_WINCH:
      case InputActionButton.BTN_RAW_TRACKPAD:
        evrButtonId = EVRButtonId.k_EButton_SteamVR_Touchpad;
        break;
      case InputActionButton.BTN_RAW_TRIGGER:
        evrButtonId = EVRButtonId.k_EButton_SteamVR_Trigger;
        break;
      case InputActionButton.BTN_RAW_GRIP:
        evrButtonId = EVRButtonId.k_EButton_Grip;
        break;
    }
    return evrButtonId;
  }

  public override Vector3 GetThrowVelocity()
  {
    return this.GetThrowVelocity(this.transform.position);
  }

  public override Vector3 GetThrowVelocity(Vector3 pos)
  {
    SteamVR_Controller.Device headDevice = this.GetHeadDevice();
    Vector3 velocity = headDevice.velocity;
    // With a movable rig, the velocity is rotated by the rig's rotation and multiplied by the
    // length of its scale vector, so a uniform scale of 1 multiplies it by about 1.73.
    if (this.movableRig)
      velocity = this.movableRig.transform.rotation * velocity * this.movableRig.transform.localScale.magnitude;
    // The helper body is placed at the controller and given the linear velocity so that
    // GetPointVelocity can report the velocity at pos.
    Rigidbody body = this.throwVolumeHelper;
    body.transform.position = this.transform.position;
    body.velocity = velocity;
    Vector3 pointVelocity = body.GetPointVelocity(pos) * throwVelocityBoost;
    // The helper's velocity is cleared after the reading so it does not drift between calls.
    body.velocity = Vector3.zero;
    return pointVelocity;
  }

  public override Vector3 GetThrowAngularVelocity()
  {
    Vector3 angularVelocity = this.GetHeadDevice().angularVelocity;
    if (this.movableRig)
      angularVelocity = this.movableRig.transform.rotation * angularVelocity;
    return angularVelocity;
  }

  public override bool DeviceGetPress(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetPress(this.FromInputActionButton(actionBtn));
  }

  public override bool DeviceGetPressDown(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetPressDown(this.FromInputActionButton(actionBtn));
  }

  public override bool DeviceGetPressUp(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetPressUp(this.FromInputActionButton(actionBtn));
  }

  public override float DeviceGetTriggerValue()
  {
    // The analog trigger value is the x component of the first axis in the raw controller state.
    return this.GetHeadDevice().GetState().rAxis1.x;
  }

  public override bool DeviceGetHairTrigger()
  {
    return this.GetHeadDevice().GetHairTrigger();
  }

  public override bool DeviceGetHairTriggerUp()
  {
    return this.GetHeadDevice().GetHairTriggerUp();
  }

  public override bool DeviceGetHairTriggerDown()
  {
    return this.GetHeadDevice().GetHairTriggerDown();
  }

  public override Vector2 DeviceGetAxis()
  {
    Vector2 axis = this.GetHeadDevice().GetAxis();
    return new Vector2(axis.x, axis.y);
  }

  public override bool DeviceGetAxisTouch()
  {
    return this.currAxisTouch;
  }

  public override bool DeviceGetAxisTouchDown()
  {
    return this.currAxisTouch && !this.prevAxisTouch;
  }

  public override bool DeviceGetAxisTouchUp() {
    return !this.currAxisTouch && this.prevAxisTouch;
  }

  public override bool DeviceGetTouch(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetTouch(this.FromInputActionButton(actionBtn));
  }

  public override bool DeviceGetTouchUp(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetTouchUp(this.FromInputActionButton(actionBtn));
  }

  public override bool DeviceGetTouchDown(InputActionButton actionBtn)
  {
    return this.GetHeadDevice().GetTouchDown(this.FromInputActionButton(actionBtn));
  }

  protected SteamVR_Controller.Device GetHeadDevice()
  {
    return this.deviceIndex < 0 ? null : SteamVR_Controller.Input(this.deviceIndex);
  }

  public override bool DeviceIsConnected()
  {
    SteamVR_Controller.Device headDevice = this.GetHeadDevice();
    // An unbound controller reports disconnected instead of dereferencing a null device.
    return headDevice != null && headDevice.connected;
  }

  public void OnConnected(int connectedDeviceIndex)
  {
    this.deviceIndex = connectedDeviceIndex;
    // The tracked-object component follows the same device index, and its origin is the parent
    // transform, so poses are placed relative to the parent. The index is kept even when the
    // OpenVR system is missing and only an error is logged.
    SteamVR_TrackedObject component = this.gameObject.EnsureComponent<SteamVR_TrackedObject>();
    component.SetDeviceIndex(this.deviceIndex);
    component.origin = this.transform.parent;
    if (OpenVR.System != null)
      return;
    Debug.LogError("OpenVR.System: not initialized");
  }

  protected override void UpdateHapticFrame(float hapticVal)
  {
    // The frame value is scaled by 400 and capped at 65534 so it fits a ushort. For example, 0.5
    // becomes 200, and any value from 163.835 up is capped.
    hapticVal *= 400f;
    hapticVal = Mathf.Min(hapticVal, 65534f);
    ushort microSecondsDuration = System.Convert.ToUInt16(hapticVal);
    // A value that converts to 0 sends no pulse.
    if (microSecondsDuration <= 0)
      return;
    this.GetHeadDevice().TriggerHapticPulse(microSecondsDuration);
  }
}
