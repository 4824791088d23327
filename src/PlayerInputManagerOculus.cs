/*
 * Creates one lander controller per Oculus Touch hand at startup, each from the same prefab.
 */
using UnityEngine;

public class PlayerInputManagerOculus : MonoBehaviour {

    private void Start() {
        OnDeviceConnected(OVRInput.Controller.LTouch);
        OnDeviceConnected(OVRInput.Controller.RTouch);
    }

    private void OnDeviceConnected(OVRInput.Controller controller) {
        Debug.LogFormat("Oculus controller '{0}' connected", controller.ToString());

        GameObject loadedResource = Resources.Load<GameObject>("Prefabs/Player/PfbPlayerControllerLander");
        GameObject inputHandle = Instantiate(loadedResource, Vector3.zero, Quaternion.identity);
        PlayerControllerInputOculus controllerInput = inputHandle.GetComponent<PlayerControllerInputOculus>();
        
        // Enables the input component before OnConnected gives it its controller, left or right.
        controllerInput.enabled = true;
        controllerInput.OnConnected(controller);
    }

}
