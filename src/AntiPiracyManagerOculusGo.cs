using UnityEngine;
using System.Collections;
using Oculus.Platform;
using Oculus.Platform.Models;

/// <summary>
/// Checks store ownership at startup and quits the app if the check fails.
/// </summary>
public class AntiPiracyManagerOculusGo : MonoBehaviour {
    public void Awake() {
        try {
            // Replace with your app ID. If you don't know your app ID, you can check in the Oculus Developer Dashboard.
            Core.AsyncInitialize("YOUR_OCULUS_APP_ID");

            Entitlements.IsUserEntitledToApplication().OnComplete(EntitlementCallback);
        } catch (System.Exception e) {
            UnityEngine.Debug.LogError("Oculus platform failed to initialize");
			UnityEngine.Debug.LogException(e);
            ApplicationQuitWrapper.Quit();
        }
    }

    void EntitlementCallback(Message message) {
        // Other message types are ignored.
        if (message.Type == Message.MessageType.Entitlement_GetIsViewerEntitled) {
            if (!message.IsError) {
                // User is entitled, nothing more to do
            } else {
                // The user is not entitled which means they have not purchased the app, block their use of the application.
                UnityEngine.Debug.LogError("Error: User does not own the game. Exiting.");
                Error e = message.GetError();

                if (e != null) {
                    UnityEngine.Debug.LogErrorFormat("> message: {0}", e.Message);
                    UnityEngine.Debug.LogErrorFormat("> code: {0}", e.Code);
                    UnityEngine.Debug.LogErrorFormat("> httpcode: {0}", e.HttpCode);
                }

                StartCoroutine(DoFailSequence());
            }
        }
    }


    IEnumerator DoFailSequence() {
        // Expects a child named "Notify"; without it, the next line throws.
        Transform notify = transform.Find("Notify");
        notify.gameObject.SetActive(true);

        // Give the message some time to be visible, then force the user out
        yield return new WaitForSeconds(5.0f);

        notify.gameObject.SetActive(false);
        ApplicationQuitWrapper.Quit();
    }
}
