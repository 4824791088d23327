/*
 * Creates one lander controller for the right tracked remote at startup and keeps it. Every frame,
 * Update points that single controller at whichever remote is usable.
 */
using UnityEngine;

public class PlayerInputManagerOculusGo : MonoBehaviour {
    private PlayerControllerInputOculusGo controllerInput;

    private void Start() {
        OnDeviceConnected(OVRInput.Controller.RTrackedRemote);
    }

    public void Update() {
        // Null until Start has created the controller.
        if(controllerInput != null) {

            bool lTracked = OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
            bool rTracked = OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote);

            // if one is disconnected, set the active controller to the other
            if(lTracked && !rTracked) {
                this.controllerInput.controllerId = OVRInput.Controller.LTrackedRemote;
            }

            if(!lTracked && rTracked) {
                this.controllerInput.controllerId = OVRInput.Controller.RTrackedRemote;
            }

            // The active-controller checks run after the one-connected checks, so an active,
            // connected remote wins: with both connected and left active, left is selected. With
            // neither connected, controllerId keeps its previous value.
            OVRInput.Controller activeController = OVRInput.GetActiveController();
            if(activeController == OVRInput.Controller.LTrackedRemote && lTracked) {
                this.controllerInput.controllerId = OVRInput.Controller.LTrackedRemote;
            }

            if(activeController == OVRInput.Controller.RTrackedRemote && rTracked) {
                this.controllerInput.controllerId = OVRInput.Controller.RTrackedRemote;
            }
        }
    }

    private void OnDeviceConnected(OVRInput.Controller controller) {
        Debug.LogFormat("Oculus Go controller '{0}' connected", controller.ToString());

        GameObject loadedResource = Resources.Load<GameObject>("Prefabs/Player/PfbPlayerControllerLanderOculusGo");
        GameObject inputHandle = Instantiate(loadedResource, Vector3.zero, Quaternion.identity);
        PlayerControllerInputOculusGo controllerInput = inputHandle.GetComponent<PlayerControllerInputOculusGo>();
        
        controllerInput.enabled = true;
        controllerInput.OnConnected(controller);
        // Stored so Update can switch its remote later.
        this.controllerInput = controllerInput;
    }
    
}
