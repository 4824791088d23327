/*
 * Maps the XR runtime's reported device model, or a non-empty override string from GameSettings,
 * to a DeviceType by case-insensitive substring matching. GetInputDevice and GetHeadDevice run the
 * same matching chain and differ only in which GameSettings override they read, so input and head
 * device can resolve differently. Both log the detected model and the override before matching.
 */
using System;
using UnityEngine;
using VR = UnityEngine.XR;

public class HardwareSetup {

    #region Types
    [Serializable]
    public enum DeviceType {
        STEAMVR = 0,
        OCULUS = 1,
        GAMEPAD = 2,
        DAYDREAM = 3,
        OCULUSGO = 4,
        WAVE = 5,

        /// <summary>
        /// Neither method in this class returns NULL.
        /// </summary>
        NULL = 6,
    }
    #endregion

    public static DeviceType GetInputDevice() {
        string model = VR.XRDevice.model;
        string overideDeviceString = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputDeviceOverride;
        Debug.LogFormat("HardwareSetup.GetHeadDevice(): detected headset '{0}', override: {1}", model, overideDeviceString);

        // The override replaces the detected model only when it is non-empty; a null or empty
        // override leaves the XR model in place.
        if(!string.IsNullOrEmpty(overideDeviceString)) {
            model = overideDeviceString;
        }

        // The "oculusgo" test must come before the "oculus" test, because any string containing
        // "oculusgo" also contains "oculus"; for example, an override of "OculusGo" lowercases to
        // "oculusgo" and yields OCULUSGO here.
        if(model.ToLower().Contains("oculusgo")) {
            return DeviceType.OCULUSGO;
        } else if(model.ToLower().Contains("oculus")) {
            return DeviceType.OCULUS;
        } else if(model.ToLower().Contains("vive")) {
            return DeviceType.STEAMVR;
        } else if(model.ToLower().Contains("gamepad")) {
            return DeviceType.GAMEPAD;
        } else if(model.ToLower().Contains("daydream")) {
            return DeviceType.DAYDREAM;
        } else if(model.ToLower().Contains("wave")) {
            return DeviceType.WAVE;
        } else if(model == null || model == string.Empty) {
            return DeviceType.GAMEPAD;
        }
        
        // Any other non-empty, unrecognised model string defaults to STEAMVR.
        return DeviceType.STEAMVR;
    }

    public static DeviceType GetHeadDevice() {
        string model = VR.XRDevice.model;
        // Same chain as GetInputDevice, but it reads VRHeadsetOverride instead.
        string overideDeviceString = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.VRHeadsetOverride;
        Debug.LogFormat("HardwareSetup.GetHeadDevice(): detected headset '{0}', override: {1}", model, overideDeviceString);

        if(!string.IsNullOrEmpty(overideDeviceString)) {
            model = overideDeviceString;
        }

        if(model.ToLower().Contains("oculusgo")) {
            return DeviceType.OCULUSGO;
        } else if(model.ToLower().Contains("oculus")) {
            return DeviceType.OCULUS;
        } else if(model.ToLower().Contains("vive")) {
            return DeviceType.STEAMVR;
        } else if(model.ToLower().Contains("gamepad")) {
            return DeviceType.GAMEPAD;
        } else if(model.ToLower().Contains("daydream")) {
            return DeviceType.DAYDREAM;
        } else if(model.ToLower().Contains("wave")) {
            return DeviceType.WAVE;
        } else if(model == null || model == string.Empty) {
            return DeviceType.GAMEPAD;
        }

        return DeviceType.STEAMVR;
    }

}
