// Stand-in for the Wave VR SDK (wvr types, WaveVR_Controller, WaveVR_DevicePoseTracker, ControllerConnectionStateReactor): devices held as plain state the host part or a test sets; none connected by default.
using System.Collections.Generic;
using UnityEngine;
using wvr;

namespace wvr
{
    public enum WVR_DeviceType { WVR_DeviceType_Invalid = 0, WVR_DeviceType_HMD = 1, WVR_DeviceType_Controller_Right = 2, WVR_DeviceType_Controller_Left = 3 }
    public enum WVR_InputId { WVR_InputId_Alias1_System = 0, WVR_InputId_Alias1_Menu = 1, WVR_InputId_Alias1_Grip = 2, WVR_InputId_Alias1_Touchpad = 16, WVR_InputId_Alias1_Trigger = 17 }
    public struct WVR_Vector3f_t { public float v0, v1, v2; }
    public struct WVR_PoseState_t { public bool IsValidPose; public WVR_Vector3f_t Velocity, AngularVelocity; }
}

public static class WaveVR_Controller
{
    public class Device
    {
        public readonly WVR_DeviceType DeviceType;
        public bool connected;                          // host-set
        public Vector2 axis;                            // touchpad position, host-set
        public WVR_PoseState_t pose;                    // host-set velocities
        public Vector3 position;                        // host-set pose, followed by WaveVR_DevicePoseTracker
        public Quaternion rotation = Quaternion.identity;
        uint rawPress, rawTouch, press, prevPress, touch, prevTouch;
        int frame = -1;

        public Device(WVR_DeviceType t) => DeviceType = t;

        public void SetPress(WVR_InputId id, bool down) => rawPress = down ? rawPress | Bit(id) : rawPress & ~Bit(id);
        public void SetTouch(WVR_InputId id, bool on) => rawTouch = on ? rawTouch | Bit(id) : rawTouch & ~Bit(id);
        static uint Bit(WVR_InputId id) => 1u << (int)id;

        void Sample()
        {
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            prevPress = press; prevTouch = touch;
            press = connected ? rawPress : 0; touch = connected ? rawTouch : 0;
        }

        public bool GetPress(WVR_InputId id) { Sample(); return (press & Bit(id)) != 0; }
        public bool GetPressDown(WVR_InputId id) { Sample(); return (press & Bit(id)) != 0 && (prevPress & Bit(id)) == 0; }
        public bool GetPressUp(WVR_InputId id) { Sample(); return (press & Bit(id)) == 0 && (prevPress & Bit(id)) != 0; }
        public bool GetTouch(WVR_InputId id) { Sample(); return (touch & Bit(id)) != 0; }
        public bool GetTouchDown(WVR_InputId id) { Sample(); return (touch & Bit(id)) != 0 && (prevTouch & Bit(id)) == 0; }
        public bool GetTouchUp(WVR_InputId id) { Sample(); return (touch & Bit(id)) == 0 && (prevTouch & Bit(id)) != 0; }
    }

    static Dictionary<WVR_DeviceType, Device> devices = new Dictionary<WVR_DeviceType, Device>();
    static WaveVR_Controller() => EngineHost.Resetting += () => devices = new Dictionary<WVR_DeviceType, Device>();

    public static Device Input(WVR_DeviceType type) => devices.TryGetValue(type, out var d) ? d : devices[type] = new Device(type);
}

// Moves its object to the tracked pose of its device while connected.
public class WaveVR_DevicePoseTracker : MonoBehaviour
{
    public WVR_DeviceType type = WVR_DeviceType.WVR_DeviceType_HMD;
    public bool inversePosition;
    public bool trackPosition = true;
    public bool trackRotation = true;

    void Update()
    {
        var d = WaveVR_Controller.Input(type);
        if (!d.connected) return;
        if (trackPosition) transform.localPosition = inversePosition ? -d.position : d.position;
        if (trackRotation) transform.localRotation = d.rotation;
    }
}

// Shows its target objects while its controller is connected and hides them while it is not.
public class ControllerConnectionStateReactor : MonoBehaviour
{
    public WVR_DeviceType type = WVR_DeviceType.WVR_DeviceType_Controller_Right;
    public List<GameObject> targetGameObjects = new List<GameObject>();
    bool? shown;

    void OnEnable() => shown = null;

    void Update()
    {
        bool c = WaveVR_Controller.Input(type).connected;
        if (shown == c) return;
        shown = c;
        if (targetGameObjects != null) foreach (var g in targetGameObjects) if (g != null) g.SetActive(c);
    }
}
