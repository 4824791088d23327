/*
 * Caches the camera transform found among this object's children at startup, then spawns a single
 * gamepad lander controller from a Resources prefab.
 */
using UnityEngine;

public class PlayerInputManagerGamepad : MonoBehaviour {

    private Transform _cameraTransform;

    private void Start() {
        // Needs a Camera on this object or a child; otherwise .transform throws before the
        // controller is created.
        _cameraTransform = GetComponentInChildren<Camera>().transform;

        PlayerControllerInputGamepad controllerInput = CreateInput(0);
    }

    private PlayerControllerInputGamepad CreateInput(int deviceIndex) {
        Debug.LogFormat("Creating Gamepad input - device index '{0}'", deviceIndex);

        string str = "Prefabs/Player/PfbPlayerControllerLanderGamepad";
        GameObject loadedResource = Resources.Load<GameObject>(str);
        GameObject inputHandle = Instantiate(loadedResource, Vector3.zero, Quaternion.identity);
        PlayerControllerInputGamepad controllerInput = inputHandle.GetComponent<PlayerControllerInputGamepad>();

        return controllerInput;
    }


}
