/*
 * Estimates the head's world velocity each frame from its position change divided by deltaTime.
 */
using UnityEngine;

public class PlayerHead : MonoBehaviour {

    private Vector3 posPrev = Vector3.zero;
    private Vector3 posVel = Vector3.zero;

    private void Update() {
        this.posVel = (this.transform.position - this.posPrev) / Time.deltaTime;
        this.posPrev = this.transform.position;
    }
}
