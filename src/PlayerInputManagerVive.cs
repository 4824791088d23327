/*
 * Creates a lander controller for each SteamVR tracked controller as SteamVR reports it connected.
 * Start checks that SteamVR and the OpenVR system are running, allocates a 16-slot table indexed
 * by OpenVR device index, and subscribes to DeviceConnected. CreateInput reuses a slot's existing
 * controller when the same index connects again.
 */
using Valve.VR;
using UnityEngine;



public class PlayerInputManagerVive : MonoBehaviour {
    private PlayerControllerInputVive[] inputDevices;

    private void Start() {
        if(!SteamVR.active) {
            Debug.LogError("SteamVR Not Active");
            // On an early return the table stays null and no listener is added.
            return;
        }        

        CVRSystem openVR = OpenVR.System;
        if(openVR == null) {
            Debug.LogError("OpenVR system not active");
            return;
        }

        uint maxSupportedDevices = 16u;
        inputDevices = new PlayerControllerInputVive[maxSupportedDevices];
        for(uint i = 0; i < maxSupportedDevices; i++) {
            inputDevices[i] = null;
        }

        // Removing first keeps the handler from being subscribed twice.
        SteamVR_Events.DeviceConnected.RemoveListener(OnDeviceConnected);
        SteamVR_Events.DeviceConnected.AddListener(OnDeviceConnected);
    }

    public void OnDeviceConnected(int deviceIndex, bool connected) {
        // Disconnections are ignored; no controller object is deactivated here.
        if(!connected) {
            return;
        }

        CVRSystem openVR = OpenVR.System;
        if(openVR == null) {
            return;
        }

        ETrackedDeviceClass deviceClass = openVR.GetTrackedDeviceClass((uint) deviceIndex);
        // Only the Controller class gets an input; other tracked device classes are skipped.
        if(deviceClass != ETrackedDeviceClass.Controller) {
            return;
        }

        PlayerControllerInputVive controllerInput = CreateInput(deviceIndex);
        controllerInput.gameObject.SetActive(connected);
    }

    public void OnDisable() {
        SteamVR_Events.DeviceConnected.RemoveListener(OnDeviceConnected);
    }

    public void OnDestroy() {
        SteamVR_Events.DeviceConnected.RemoveListener(OnDeviceConnected);
    }

    private PlayerControllerInputVive CreateInput(int deviceIndex) {
        Debug.LogFormat("Creating SteamVR input - device index '{0}'", deviceIndex);

        // deviceIndex must be below 16, the table size.
        PlayerControllerInputVive controllerInput = inputDevices[deviceIndex];

        if(controllerInput == null) {
            GameObject loadedResource = Resources.Load<GameObject>("Prefabs/Player/PfbPlayerControllerLander");
            GameObject inputHandle = Instantiate(loadedResource, Vector3.zero, Quaternion.identity);
            controllerInput = inputHandle.GetComponent<PlayerControllerInputVive>();

            inputDevices[deviceIndex] = controllerInput;
        }

        
        // Runs for both new and reused instances, so each reconnect re-enables the input and
        // passes its index again.
        controllerInput.enabled = true;
        controllerInput.OnConnected(deviceIndex);

        return controllerInput;
    }
}
