// Stand-in for the SteamVR plugin (SteamVR, SteamVR_Controller, SteamVR_Events, SteamVR_TrackedObject) and OpenVR (OpenVR.System, EVRButtonId, ETrackedDeviceClass): devices held as plain state; no headset by default (SteamVR.active false, OpenVR.System null).
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Valve.VR
{
    public enum EVRButtonId { k_EButton_System = 0, k_EButton_ApplicationMenu = 1, k_EButton_Grip = 2, k_EButton_A = 7, k_EButton_Axis0 = 32, k_EButton_Axis1 = 33, k_EButton_SteamVR_Touchpad = 32, k_EButton_SteamVR_Trigger = 33 }
    public enum ETrackedDeviceClass { Invalid = 0, HMD = 1, Controller = 2, GenericTracker = 3, TrackingReference = 4 }

    public struct VRControllerAxis_t { public float x, y; }
    public struct VRControllerState_t
    {
        public uint unPacketNum;
        public ulong ulButtonPressed, ulButtonTouched;
        public VRControllerAxis_t rAxis0, rAxis1, rAxis2, rAxis3, rAxis4;
    }

    public class CVRSystem
    {
        readonly ETrackedDeviceClass[] classes = new ETrackedDeviceClass[OpenVR.k_unMaxTrackedDeviceCount];
        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex) => unDeviceIndex < classes.Length ? classes[unDeviceIndex] : ETrackedDeviceClass.Invalid;

        // Host side: a device of this class appears at index (or leaves), and SteamVR_Events.DeviceConnected tells the game.
        public void StandInConnect(int index, ETrackedDeviceClass cls, bool connected = true)
        {
            classes[index] = connected ? cls : ETrackedDeviceClass.Invalid;
            SteamVR_Controller.Input(index).connected = connected;
            SteamVR_Events.DeviceConnected.Send(index, connected);
        }
    }

    public static class OpenVR
    {
        public const uint k_unMaxTrackedDeviceCount = 64;
        static CVRSystem system;
        static OpenVR() => EngineHost.Resetting += () => system = null;
        public static CVRSystem System => SteamVR.active ? (system ??= new CVRSystem()) : null;
    }
}

public class SteamVR
{
    public static bool active;   // set by the host part or a test when a headset runs
    static SteamVR() => EngineHost.Resetting += () => active = false;
}

public static class SteamVR_Events
{
    public class Event<T0, T1>
    {
        readonly List<Action<T0, T1>> listeners = new List<Action<T0, T1>>();
        public void AddListener(Action<T0, T1> a) => listeners.Add(a);
        public void RemoveListener(Action<T0, T1> a) => listeners.Remove(a);
        public void Send(T0 a, T1 b) { foreach (var l in listeners.ToArray()) l(a, b); }
        internal void Clear() => listeners.Clear();
    }
    public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>();
    static SteamVR_Events() => EngineHost.Resetting += DeviceConnected.Clear;
}

public static class SteamVR_Controller
{
    public class Device
    {
        public uint index { get; }
        public bool connected;                    // host-set
        /// <summary>
        /// valid simply mirrors connected here; in the plugin it is the result of the controller
        /// state query made on each Update.
        /// </summary>
        public bool valid => connected;
        public VRControllerState_t rawState;      // host-set; the game sees it from the next frame it reads
        public Vector3 position, velocity, angularVelocity;
        public Quaternion rotation = Quaternion.identity;
        public ushort lastHapticPulse;
        VRControllerState_t state, prevState;
        int frame = -1;
        float hairTriggerLimit; bool hairTriggerState, hairTriggerPrevState;
        const float hairTriggerDelta = 0.1f;

        public Device(uint i) => index = i;

        public void SetPress(EVRButtonId b, bool down) { if (down) rawState.ulButtonPressed |= 1UL << (int)b; else rawState.ulButtonPressed &= ~(1UL << (int)b); }
        public void SetTouch(EVRButtonId b, bool on) { if (on) rawState.ulButtonTouched |= 1UL << (int)b; else rawState.ulButtonTouched &= ~(1UL << (int)b); }
        public void SetAxis(EVRButtonId b, Vector2 v)
        {
            var a = new VRControllerAxis_t { x = v.x, y = v.y };
            switch (b - EVRButtonId.k_EButton_Axis0) { case 0: rawState.rAxis0 = a; break; case 1: rawState.rAxis1 = a; break; case 2: rawState.rAxis2 = a; break; case 3: rawState.rAxis3 = a; break; case 4: rawState.rAxis4 = a; break; }
        }

        public void Update()
        {
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            prevState = state;
            state = connected ? rawState : default;
            // Hysteresis: the hair trigger flips once the trigger moves hairTriggerDelta past its last turning point.
            hairTriggerPrevState = hairTriggerState;
            float v = state.rAxis1.x;
            if (hairTriggerState) { if (v < hairTriggerLimit - hairTriggerDelta || v <= 0f) hairTriggerState = false; }
            else if (v > hairTriggerLimit + hairTriggerDelta || v >= 1f) hairTriggerState = true;
            hairTriggerLimit = hairTriggerState ? Mathf.Max(hairTriggerLimit, v) : Mathf.Min(hairTriggerLimit, v);
        }

        public VRControllerState_t GetState() { Update(); return state; }
        public VRControllerState_t GetPrevState() { Update(); return prevState; }

        static ulong Mask(EVRButtonId b) => 1UL << (int)b;
        public bool GetPress(EVRButtonId b) { Update(); return (state.ulButtonPressed & Mask(b)) != 0; }
        public bool GetPressDown(EVRButtonId b) { Update(); return (state.ulButtonPressed & Mask(b)) != 0 && (prevState.ulButtonPressed & Mask(b)) == 0; }
        public bool GetPressUp(EVRButtonId b) { Update(); return (state.ulButtonPressed & Mask(b)) == 0 && (prevState.ulButtonPressed & Mask(b)) != 0; }
        public bool GetTouch(EVRButtonId b) { Update(); return (state.ulButtonTouched & Mask(b)) != 0; }
        public bool GetTouchDown(EVRButtonId b) { Update(); return (state.ulButtonTouched & Mask(b)) != 0 && (prevState.ulButtonTouched & Mask(b)) == 0; }
        public bool GetTouchUp(EVRButtonId b) { Update(); return (state.ulButtonTouched & Mask(b)) == 0 && (prevState.ulButtonTouched & Mask(b)) != 0; }

        public Vector2 GetAxis(EVRButtonId b = EVRButtonId.k_EButton_SteamVR_Touchpad)
        {
            Update();
            VRControllerAxis_t a;
            switch (b - EVRButtonId.k_EButton_Axis0) { case 0: a = state.rAxis0; break; case 1: a = state.rAxis1; break; case 2: a = state.rAxis2; break; case 3: a = state.rAxis3; break; case 4: a = state.rAxis4; break; default: return Vector2.zero; }
            return new Vector2(a.x, a.y);
        }

        public bool GetHairTrigger() { Update(); return hairTriggerState; }
        public bool GetHairTriggerDown() { Update(); return hairTriggerState && !hairTriggerPrevState; }
        public bool GetHairTriggerUp() { Update(); return !hairTriggerState && hairTriggerPrevState; }

        /// <summary>
        /// Nothing reaches a device here: only the duration is kept in lastHapticPulse and buttonId
        /// is ignored, whereas the plugin passes both to OpenVR.System.TriggerHapticPulse.
        /// </summary>
        public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_SteamVR_Touchpad) => lastHapticPulse = durationMicroSec;
    }

    static Device[] devices;
    static SteamVR_Controller() { Reset(); EngineHost.Resetting += Reset; }
    static void Reset() => devices = new Device[OpenVR.k_unMaxTrackedDeviceCount];

    public static Device Input(int deviceIndex)
    {
        // An index outside 0..63 gives null here; the plugin indexes its array directly, so such
        // an index throws.
        if (deviceIndex < 0 || deviceIndex >= devices.Length) return null;
        return devices[deviceIndex] ??= new Device((uint)deviceIndex);
    }
}

// Follows the pose of its tracked device, relative to origin (or its parent when origin is null).
public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex { None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8, Device9, Device10, Device11, Device12, Device13, Device14, Device15 }
    public EIndex index = EIndex.None;
    public Transform origin;
    public bool isValid { get; private set; }

    public void SetDeviceIndex(int index) { if (Enum.IsDefined(typeof(EIndex), index)) this.index = (EIndex)index; }

    /// <summary>
    /// The pose comes here from the position and rotation fields a host sets on the
    /// SteamVR_Controller device, read on each Update; the plugin's component takes it from the
    /// new-poses event instead.
    /// </summary>
    void Update()
    {
        var d = index == EIndex.None ? null : SteamVR_Controller.Input((int)index);
        isValid = d != null && d.connected;
        if (!isValid) return;
        if (origin != null) { transform.position = origin.TransformPoint(d.position); transform.rotation = origin.rotation * d.rotation; }
        else { transform.localPosition = d.position; transform.localRotation = d.rotation; }
    }
}
