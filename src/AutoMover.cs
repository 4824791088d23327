/*
 * Drifts and spins an object at constant per-second velocities, optionally bobs it on a sine wave,
 * and wraps its z position between ZMin and ZMax.
 */
using UnityEngine;

public class AutoMover : MonoBehaviour
{
  public Vector3 PosVelocity = Vector3.zero;
  public Vector3 RotationVelocity = Vector3.zero;

  public float ZMin = -100.0f;
  public float ZMax = 100.0f;

  public bool SineWave = false;

  public float FloatRange = 0.01f;
  public float FloatSpeed = 1.0f;

  private float StartY = 0.0f;
  private float RandomOffset = 0.0f;

  private void Start()
  {
    StartY = transform.position.y;
    // A random phase keeps bobbing objects out of step.
    RandomOffset = Random.Range(0.0f, 100.0f);
  }

  void Update()
  {
    transform.position += PosVelocity * Time.deltaTime;

    if (SineWave)
    {
      transform.position += Vector3.up * FloatRange * Mathf.Sin(FloatSpeed * Time.time + RandomOffset);
    }

    transform.Rotate(RotationVelocity * Time.deltaTime);
    // Wrapping lets z movement loop; with limits of ±100, an object reaching 100.2 reappears at
    // -100.
    if (transform.position.z > ZMax)
    {
      transform.position = new Vector3(transform.position.x, transform.position.y, ZMin);
    }
    if (transform.position.z < ZMin)
    {
      transform.position = new Vector3(transform.position.x, transform.position.y, ZMax);
    }
  }
}
