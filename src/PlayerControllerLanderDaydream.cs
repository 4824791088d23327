/*
 * Daydream variant of the lander controller. It takes the lander's pitch from the Gvr controller
 * orientation instead of this transform, and it empties Update so the base joint shifting and
 * trigger bone posing do not run.
 */
using UnityEngine;

public class PlayerControllerLanderDaydream : PlayerControllerLander
{
  public override void CalculateTargetRotationFromController(ref Quaternion rotationTarget)
  {
    // Applies the same wrap, split scale, ±90 clamp and slerp as the base method. Only the source
    // orientation differs.
    Quaternion orientation = GvrControllerInput.Orientation;
    Vector3 eulerAngles = orientation.eulerAngles;
    float angle = eulerAngles.x + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisOffset;
    if (angle > 360f)
      angle -= 360f;
    if (angle > 180f)
      angle -= 360f;
    float scaledAngle = angle * (angle < 0f ? SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleBackward : SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleForward);
    float maxLanderRotationAngle = 90f;
    eulerAngles.x = Mathf.Clamp(scaledAngle, -maxLanderRotationAngle, maxLanderRotationAngle);
    rotationTarget = Quaternion.Slerp(rotationTarget, Quaternion.Euler(eulerAngles), SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationLerp);
  }

  /// <summary>
  /// Empty on purpose, so base.Update and its per-frame work do not run for this controller.
  /// </summary>
  public override void Update()
  {
  }
}
