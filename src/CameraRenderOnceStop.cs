/*
 * Five seconds after Start, renders the camera once, then disables it and deactivates its object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraRenderOnceStop : MonoBehaviour
{
	// Use this for initialization
	IEnumerator Start ()
    {
        yield return new WaitForSeconds(5.0f);

        Camera cam = GetComponent<Camera>();
        cam.Render();
        cam.enabled = false;
        this.gameObject.SetActive(false);
    }
}
