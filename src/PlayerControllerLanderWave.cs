/*
 * Lander controller that tilts its target rotation from the device's own pitch and keeps itself
 * floating at an offset from the player's head.
 */
using UnityEngine;

public class PlayerControllerLanderWave : PlayerControllerLander {

    public Transform PlayerHead;
    public Vector3 LocalOffset;

    public override void CalculateTargetRotationFromController(ref Quaternion rotationTarget) {
        Quaternion inputRotation = this.transform.rotation;

        Vector3 euler = inputRotation.eulerAngles;
        // eulerAngles.x is 0–360, so the offset is added and the result folded to a signed angle:
        // 350 plus an offset of 20 gives 370, which becomes 10; 300 with no offset becomes -60.
        float euler_x = euler.x + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisOffset;

        if(euler_x > 360f) {
            euler_x -= 360f;
        }
        if(euler_x > 180f) {
            euler_x -= 360f;
        }
        // Negative and positive pitch get separate scales before the clamp to ±90.
        euler_x *= (euler_x < 0f) 
                    ? SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleBackward 
                    : SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleForward;
        float clamp = 90f;
        euler.x = Mathf.Clamp(euler_x, -clamp, clamp);

        // Slerps from the incoming target rather than replacing it, so LanderDeviceRotationLerp
        // sets how fast the tilt catches up.
        rotationTarget = Quaternion.Slerp(rotationTarget, Quaternion.Euler(euler), SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationLerp);
    }

    public override void Update() {
        Vector3 forward = this.PlayerHead.forward.FlattenXZ().SafeNormalize();
        // The negated cross product gives the head's horizontal right: a forward of (0,0,1) yields
        // (1,0,0).
        Vector3 right = -Vector3.Cross(forward, Vector3.up);
        Vector3 posOffset = right * LocalOffset.x + Vector3.up * LocalOffset.y + forward * LocalOffset.z;
        Vector3 targetPos = PlayerHead.position + posOffset * this.transform.lossyScale.magnitude;

        // Moves deltaTime*5 of the remaining gap each frame, about 8% at 60 fps, so the controller
        // follows smoothly.
        this.transform.position = Vector3.Lerp(this.transform.position, targetPos, Time.deltaTime * 5f);
    }
}
