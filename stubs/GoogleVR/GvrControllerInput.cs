// Stand-in for Google VR's controller input (GvrControllerInput, Gvr.Internal.ControllerState/HeadsetState, GvrBaseArmModel, GvrDaydreamApi): compiled into the game's assembly; the host part or a test sets GvrControllerInput.StandInState; disconnected by default.
using System;
using UnityEngine;

namespace Gvr.Internal
{
    public class ControllerState
    {
        public GvrConnectionState connectionState = GvrConnectionState.Disconnected;
        public string errorDetails = string.Empty;
        public Quaternion orientation = Quaternion.identity;
        public Vector3 gyro = Vector3.zero;
        public Vector3 accel = Vector3.zero;
        public Vector2 touchPos = Vector2.zero;
        public bool isTouching;
        public bool appButtonState;
        public bool clickButtonState;

        public void CopyFrom(ControllerState o)
        {
            connectionState = o.connectionState; errorDetails = o.errorDetails; orientation = o.orientation; gyro = o.gyro; accel = o.accel;
            touchPos = o.touchPos; isTouching = o.isTouching; appButtonState = o.appButtonState; clickButtonState = o.clickButtonState;
        }
    }

    public struct HeadsetState
    {
        public GvrEventType eventType;
        public GvrRecenterEventType recenterEventType;
        public Vector3 recenteredPosition;
        public Quaternion recenteredRotation;
    }
}

/// <summary>
/// Empty in this stub, unlike Google VR's arm model, which declares abstract pose properties such
/// as ControllerPositionFromHead and ControllerRotationFromHead for subclasses to implement.
/// </summary>
public abstract class GvrBaseArmModel : MonoBehaviour
{
}

public static class GvrControllerInput
{
    // Raw controller state set by the host part or a test; the game sees it from the next frame it reads.
    public static Gvr.Internal.ControllerState StandInState = new Gvr.Internal.ControllerState();
    static Gvr.Internal.ControllerState cur = new Gvr.Internal.ControllerState(), prev = new Gvr.Internal.ControllerState();
    static int frame = -1;

    static Gvr.Internal.ControllerState Cur { get { Sample(); return cur; } }
    static Gvr.Internal.ControllerState Prev { get { Sample(); return prev; } }

    /// <summary>
    /// The state is copied lazily, on the first read in a frame, so Down and Up compare with the
    /// last frame in which any property was read. Google VR's component refreshes every frame from
    /// its Update.
    /// </summary>
    static void Sample()
    {
        if (frame == Time.frameCount) return;
        frame = Time.frameCount;
        var t = prev; prev = cur; cur = t;
        if (StandInState.connectionState == GvrConnectionState.Connected) cur.CopyFrom(StandInState);
        else
        {
            cur.CopyFrom(new Gvr.Internal.ControllerState());
            cur.connectionState = StandInState.connectionState;
            cur.errorDetails = StandInState.errorDetails;
        }
    }

    public static GvrConnectionState State { get { return Cur.connectionState; } }
    public static string ErrorDetails { get { return Cur.errorDetails; } }
    public static Quaternion Orientation { get { return Cur.orientation; } }
    public static Vector3 Gyro { get { return Cur.gyro; } }
    public static Vector3 Accel { get { return Cur.accel; } }
    public static Vector2 TouchPos { get { return Cur.touchPos; } }
    public static bool IsTouching { get { return Cur.isTouching; } }
    public static bool TouchDown { get { return Cur.isTouching && !Prev.isTouching; } }
    public static bool TouchUp { get { return !Cur.isTouching && Prev.isTouching; } }
    public static bool AppButton { get { return Cur.appButtonState; } }
    public static bool AppButtonDown { get { return Cur.appButtonState && !Prev.appButtonState; } }
    public static bool AppButtonUp { get { return !Cur.appButtonState && Prev.appButtonState; } }
    public static bool ClickButton { get { return Cur.clickButtonState; } }
    public static bool ClickButtonDown { get { return Cur.clickButtonState && !Prev.clickButtonState; } }
    public static bool ClickButtonUp { get { return !Cur.clickButtonState && Prev.clickButtonState; } }
}

public static class GvrDaydreamApi
{
    public static bool StandInAvailable;   // whether the Daydream API can be created (no headset by default)

    // Answers on the next frame, as the platform does asynchronously.
    public static void CreateAsync(Action<bool> callback)
    {
        Action once = null;
        once = () => { EngineHost.FrameUpdate -= once; if (callback != null) callback(StandInAvailable); };
        EngineHost.FrameUpdate += once;
    }
}
