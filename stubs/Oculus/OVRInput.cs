// Stand-in for Oculus' OVRInput: controller state (connection, buttons, touches, axes, pose, vibration) held per controller and set by the host part or a test through OVRInput.Device(controller); none connected by default.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    [Flags] public enum Controller : uint { None = 0, LTouch = 0x1, RTouch = 0x2, Touch = LTouch | RTouch, Remote = 0x4, Gamepad = 0x10, LTrackedRemote = 0x01000000, RTrackedRemote = 0x02000000, Active = 0x80000000, All = ~None }
    [Flags] public enum Button : uint { None = 0, One = 0x1, Two = 0x2, Three = 0x4, Four = 0x8, Start = 0x100, Back = 0x200, PrimaryIndexTrigger = 0x2000, PrimaryHandTrigger = 0x4000, PrimaryThumbstick = 0x8000, PrimaryTouchpad = 0x04000000, Any = ~None }
    [Flags] public enum Touch : uint { None = 0, One = 0x1, Two = 0x2, Three = 0x4, Four = 0x8, PrimaryIndexTrigger = 0x2000, PrimaryThumbstick = 0x8000, PrimaryTouchpad = 0x04000000, Any = ~None }
    public enum Axis1D { None, PrimaryIndexTrigger, PrimaryHandTrigger }
    public enum Axis2D { None, PrimaryThumbstick, PrimaryTouchpad }

    public sealed class StandInDevice
    {
        public readonly Controller Type;
        public bool connected;
        public Button buttons;                 // raw state the host sets; the game sees it from the next frame it reads
        public Touch touches;
        public float indexTrigger, handTrigger;
        public Vector2 thumbstick, touchpad;
        public Vector3 position, velocity, angularVelocity;
        public Quaternion rotation = Quaternion.identity;
        public float vibrationFrequency, vibrationAmplitude;  // last SetControllerVibration
        internal Button curB, prevB; internal Touch curT, prevT; int frame = -1;
        internal StandInDevice(Controller t) => Type = t;
        /// <summary>
        /// A device is sampled only when a query reaches it, so GetDown and GetUp compare with the
        /// last frame that device was read. OVRInput refreshes every controller once a frame
        /// through OVRManager.
        /// </summary>
        internal void Sample()
        {
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            prevB = curB; prevT = curT; curB = buttons; curT = touches;
        }
    }

    static readonly Controller[] kinds = { Controller.LTouch, Controller.RTouch, Controller.Remote, Controller.Gamepad, Controller.LTrackedRemote, Controller.RTrackedRemote };
    static Dictionary<Controller, StandInDevice> devices;
    public static Controller StandInActiveController;  // the controller last used; ignored while not connected

    static OVRInput() { Reset(); EngineHost.Resetting += Reset; }
    static void Reset()
    {
        devices = new Dictionary<Controller, StandInDevice>();
        foreach (var k in kinds) devices[k] = new StandInDevice(k);
        StandInActiveController = Controller.None;
    }

    public static StandInDevice Device(Controller c) => devices.TryGetValue(c, out var d) ? d : null;

    static IEnumerable<StandInDevice> Matching(Controller mask)
    {
        if ((mask & Controller.Active) != 0) mask = GetActiveController();
        foreach (var k in kinds)
            if ((k & mask) != 0 && devices[k].connected) { devices[k].Sample(); yield return devices[k]; }
    }

    public static Controller GetConnectedControllers()
    {
        Controller c = Controller.None;
        foreach (var k in kinds) if (devices[k].connected) c |= k;
        return c;
    }
    public static bool IsControllerConnected(Controller c) => (GetConnectedControllers() & c) != 0;
    public static Controller GetActiveController()
    {
        var connected = GetConnectedControllers();
        if (StandInActiveController != Controller.None && (StandInActiveController & connected) == StandInActiveController) return StandInActiveController;
        // When the last-used controller is not connected, a full Touch pair wins. Otherwise the
        // first connected controller in kinds order wins, so LTouch plus Gamepad gives LTouch.
        // OVRInput follows whichever controller last had input.
        if ((connected & Controller.Touch) == Controller.Touch) return Controller.Touch;
        foreach (var k in kinds) if ((connected & k) != 0) return k;
        return Controller.None;
    }

    public static bool Get(Button b, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curB & b) != 0) return true; return false; }
    public static bool GetDown(Button b, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curB & b) != 0 && (d.prevB & b) == 0) return true; return false; }
    public static bool GetUp(Button b, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curB & b) == 0 && (d.prevB & b) != 0) return true; return false; }
    public static bool Get(Touch t, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curT & t) != 0) return true; return false; }
    public static bool GetDown(Touch t, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curT & t) != 0 && (d.prevT & t) == 0) return true; return false; }
    public static bool GetUp(Touch t, Controller c = Controller.Active) { foreach (var d in Matching(c)) if ((d.curT & t) == 0 && (d.prevT & t) != 0) return true; return false; }

    public static float Get(Axis1D a, Controller c = Controller.Active)
    {
        float v = 0f;
        foreach (var d in Matching(c))
        {
            float x = a == Axis1D.PrimaryIndexTrigger ? d.indexTrigger : a == Axis1D.PrimaryHandTrigger ? d.handTrigger : 0f;
            if (Mathf.Abs(x) > Mathf.Abs(v)) v = x;
        }
        return v;
    }
    public static Vector2 Get(Axis2D a, Controller c = Controller.Active)
    {
        Vector2 v = Vector2.zero;
        foreach (var d in Matching(c))
        {
            var x = a == Axis2D.PrimaryThumbstick ? d.thumbstick : a == Axis2D.PrimaryTouchpad ? d.touchpad : Vector2.zero;
            // Returns the raw largest vector, unlike OVRInput, which applies a dead zone to
            // thumbstick readings.
            if (x.sqrMagnitude > v.sqrMagnitude) v = x;
        }
        return v;
    }

    static StandInDevice Tracked(Controller c) { var d = Device(c); return d != null && d.connected ? d : null; }
    public static Vector3 GetLocalControllerPosition(Controller c) => Tracked(c)?.position ?? Vector3.zero;
    public static Quaternion GetLocalControllerRotation(Controller c) => Tracked(c)?.rotation ?? Quaternion.identity;
    public static Vector3 GetLocalControllerVelocity(Controller c) => Tracked(c)?.velocity ?? Vector3.zero;
    public static Vector3 GetLocalControllerAngularVelocity(Controller c) => Tracked(c)?.angularVelocity ?? Vector3.zero;

    public static void SetControllerVibration(float frequency, float amplitude, Controller c = Controller.Active)
    {
        // Only stores the values. On Oculus hardware a vibration set this way stops by itself
        // after two seconds.
        foreach (var d in Matching(c)) { d.vibrationFrequency = frequency; d.vibrationAmplitude = amplitude; }
    }
}
