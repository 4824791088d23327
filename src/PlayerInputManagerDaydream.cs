/*
 * Spawns one Daydream lander controller from a Resources prefab at startup; xUpdate logs the
 * controller's connection state and touch position about once per second.
 */
using UnityEngine;

public class PlayerInputManagerDaydream : MonoBehaviour {

    private void Start() {
        PlayerControllerInputDaydream controllerInput = CreateInput(0);
    }

    private PlayerControllerInputDaydream CreateInput(int deviceIndex) {
        Debug.LogFormat("Creating Daydream input - device index '{0}'", deviceIndex);

        GameObject loadedResource = Resources.Load<GameObject>("Prefabs/Player/PfbPlayerControllerLanderDaydream");
        GameObject inputHandle = Instantiate(loadedResource, Vector3.zero, Quaternion.identity);
        PlayerControllerInputDaydream controllerInput = inputHandle.GetComponent<PlayerControllerInputDaydream>();

        return controllerInput;
    }

    public void xUpdate() {
        // The integer parts of now and now-plus-deltaTime differ only when a whole-second boundary
        // falls within the next frame; for example, 2.98 plus 0.03 gives 2 and 3.
        int currTime = (int) Time.time;
        int nextTime = (int) (Time.time + Time.deltaTime);

        if(currTime != nextTime) {
             Debug.LogFormat("gvr: {0}, touch: {1}", GvrControllerInput.State, GvrControllerInput.TouchPos);
            
            // Error details are logged only in the Error connection state.
            if (GvrControllerInput.State == GvrConnectionState.Error) {
                Debug.LogFormat(GvrControllerInput.ErrorDetails);
            }
        }
    }

    
}
