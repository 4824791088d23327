/*
 * Each physics step pushes the attached Rigidbody with two accelerations. One acts along the
 * body's up axis and the other acts opposite its velocity. Both are scaled by the speed raised to
 * velocitySquareFactor. The body is fetched in OnEnable, so FixedUpdate needs a Rigidbody on this
 * object.
 */
using UnityEngine;

public class Airfoil : MonoBehaviour
{
    [Range(0f, 5f)]
    public float liftCoefficient = 1f;

    [Range(0f, 5f)]
    public float dragCoefficient = 0.25f;

    [Range(.5f, 4f)]
    public float velocitySquareFactor = 2f;

    public float aerodynamicRatio = 0.3f;

    [ReadOnly] public float thrustOffset = 0f;

    private Rigidbody targetBody;

    public void OnEnable()
    {
        targetBody = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        Vector3 wind = Vector3.zero;

        Vector3 relativeWind = wind - targetBody.velocity;
        Vector3 rigidVelocity = targetBody.velocity;

        Vector3 rigidVelocityDir = targetBody.velocity.SafeNormalize();
        float rigidVelocityMagnitude = targetBody.velocity.SafeMagnitude();

        // With the default exponent of 2 and a speed of 4, this is 16.
        float rigidVelocityMagnitude2 = Mathf.Pow(rigidVelocityMagnitude, velocitySquareFactor);

        Vector3 relativeWindDir = relativeWind.SafeNormalize();
        float relativeWindMagnitude = relativeWind.SafeMagnitude();

        float relativeWindMagnitude2 = relativeWindMagnitude * relativeWindMagnitude;

        float liftDot = Mathf.Abs(Vector3.Dot(targetBody.transform.up, rigidVelocityDir));
        float dragDot = -Vector3.Dot(targetBody.transform.up, rigidVelocityDir);

        Vector3 dragDir = -rigidVelocityDir;

        // Sideways motion gives a dot near zero. This floor keeps the velocity-opposed term at no
        // less than aerodynamicRatio of full strength.
        liftDot = Mathf.Max(liftDot, aerodynamicRatio);

        // A thrustOffset of 0 leaves both factors unchanged, and a thrustOffset of 1 scales them
        // to 0.6.
        dragDot *= Mathf.Lerp(1.0f, 0.6f, thrustOffset);
        liftDot *= Mathf.Lerp(1.0f, 0.6f, thrustOffset);

        Vector3 liftUpDir = targetBody.transform.up;

        // Example with the defaults: falling straight down at speed 4 with world up. The up-axis
        // dot is 1, so this is 16 upward, and the velocity-opposed term is 1 * 16 * 0.25 = 4, also
        // upward.
        Vector3 lift = dragDot * liftUpDir * rigidVelocityMagnitude2 * liftCoefficient;
        Vector3 drag = liftDot * dragDir * rigidVelocityMagnitude2 * dragCoefficient;

        // ForceMode.Acceleration ignores mass, so these values act directly as accelerations.
        targetBody.AddForce(lift, ForceMode.Acceleration);
        targetBody.AddForce(drag, ForceMode.Acceleration);
    }
}
