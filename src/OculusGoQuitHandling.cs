using UnityEngine;

/// <summary>
/// Replaces the default back-to-exit behaviour with the platform's confirm-quit dialog.
/// </summary>
public class OculusGoQuitHandling : MonoBehaviour
{
    void Awake()
    {
        Input.backButtonLeavesApp = false;   // disable the standard behaviour of back -> exit
    }

    void Update()
    {
        bool leftController = OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
        bool rightController = OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote);

        // The dialog opens on Escape only while neither tracked remote is connected.
        if (!leftController && !rightController)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OVRManager.PlatformUIConfirmQuit();
                return;
            }
        }
    }
}
