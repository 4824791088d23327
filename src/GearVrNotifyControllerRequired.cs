/*
 * On Awake, unless the device reports itself as an Oculus Go, shows the child "Notify" while no
 * Oculus controller is active and hides it once one becomes active, polling every frame.
 */
using System.Collections;
using UnityEngine;

public class GearVrNotifyControllerRequired : MonoBehaviour
{
    Transform notify;

	public void Awake ()
    {
        // Check if Oculus Go, those have internal controllers
        string deviceName = OVRPlugin.productName;
        bool isOculusGo = deviceName == "Oculus Go";

        if (isOculusGo)
            return;

        // Checked only at Awake, so a controller lost later brings no notice.
        if (OVRInput.GetActiveController() == OVRInput.Controller.None)
        {
            StartCoroutine(DoWaitTillController());
        }
	}

    IEnumerator DoWaitTillController()
    {
        Transform notify = transform.Find("Notify");
        notify.gameObject.SetActive(true);

        while (OVRInput.GetActiveController() == OVRInput.Controller.None)
        {
            yield return null;
        }

        notify.gameObject.SetActive(false);

        yield break;
    }
}
