/*
 * Spins an object about its local y axis: each frame it eases toward a target RotationSpeed
 * degrees ahead, covering Time.deltaTime × LerpSpeed of the gap.
 */
using UnityEngine;

public class AutoMoverRotateY : MonoBehaviour
{
  public float RotationSpeed = 10.0f;
  public float LerpSpeed = 10.0f;

  void Update()
  {
    Vector3 currentRotation = transform.localRotation.eulerAngles;
    currentRotation.y += RotationSpeed;

    Quaternion targetRotation = Quaternion.Euler(currentRotation);
    transform.localRotation = Quaternion.Lerp(
      transform.localRotation,
      targetRotation,
      Time.deltaTime * LerpSpeed);
  }
}
