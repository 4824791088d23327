/*
 * MonoBehaviour whose Start and Update hooks are both empty.
 */
using UnityEngine;

public class PlayerMoveableRig : MonoBehaviour {

    private void Start() {
    }

    private void Update() {
    }
}
