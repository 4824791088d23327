/*
 * Holds settings for a sine offset around a base position; Reset, the editor callback, does
 * nothing.
 */
using UnityEngine;

public class AutoMoverSine : MonoBehaviour
{
  public Vector3 PosDelta = Vector3.zero;
  public float FloatSpeed = 1.0f;
  private Vector3 PosBase = Vector3.zero;

  private float RandomOffset = 0.0f;

  public bool WorldSpace = true;

  public void Reset()
  {

  }
}
