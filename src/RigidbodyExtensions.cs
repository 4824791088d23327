/*
 * Applies one torque that tries to turn a Rigidbody to a target orientation within one fixed step.
 * For each of the forward, right and up axes, it crosses the body's axis with the target's. The
 * length of that product is the sine of the angle between them. Asin recovers the angle, which
 * becomes an angular velocity over Time.fixedDeltaTime and is multiplied by the inertia tensor in
 * the target's frame. The three torques are summed, scaled, dropped if NaN, clamped to torqueLimit
 * and applied with AddTorque.
 */
using UnityEngine;

public static class RigidbodyExtensions
{
    //raw torque, attempts to rotate to a specific target orientation
    public static void TorqueTowards(this Rigidbody body, Quaternion targetRot, float torqueMult = 1f, float torqueLimit = 360)
    {
        Vector3 torque = Vector3.zero;

        //normalize target axes, since they can be off due to scaling of the object
        Vector3 tzAxis = targetRot * Vector3.forward;
        Vector3 txAxis = targetRot * Vector3.right;
        Vector3 tyAxis = targetRot * Vector3.up;
         
        tzAxis = tzAxis.SafeNormalizeOr(Vector3.forward);
        txAxis = txAxis.SafeNormalizeOr(Vector3.right);
        tyAxis = tyAxis.SafeNormalizeOr(Vector3.up); 

        //source orientation
        Vector3 zAxis = body.rotation * Vector3.forward;
        zAxis = zAxis.SafeNormalizeOr(Vector3.forward); 

        Vector3 rotAxis = Vector3.Cross(zAxis, tzAxis);    
        // Asin returns at most π/2, so axes 150° apart give sine 0.5 and are treated as 30° apart.
        float rotStrength = Mathf.Asin(rotAxis.SafeMagnitude());
        // For example, 0.1 rad at a fixedDeltaTime of 0.02 gives 5 rad/s.
        Vector3 rotationSpeed = rotAxis.normalized * rotStrength / Time.fixedDeltaTime;
        Quaternion rotToComputeUsed = targetRot * body.inertiaTensorRotation;
        // Rotates the velocity into the inertia's principal frame, scales each component by that
        // axis's inertia, and rotates the result back.
        Vector3 torqueAtThisAxis = rotToComputeUsed * Vector3.Scale(body.inertiaTensor, Quaternion.Inverse(rotToComputeUsed) * rotationSpeed);

        //source orientation
        Vector3 xAxis = body.rotation * Vector3.right;
        xAxis = xAxis.SafeNormalizeOr(Vector3.right); 

        Vector3 rotAxis2 = Vector3.Cross(xAxis, txAxis); 
        float rotStrength2 = Mathf.Asin(rotAxis2.SafeMagnitude());
        Vector3 rotationSpeed2 = rotAxis2.normalized * rotStrength2 / Time.fixedDeltaTime;
        Quaternion rotToComputeUsed2 = targetRot * body.inertiaTensorRotation;
        Vector3 torqueAtThisAxis2 = rotToComputeUsed2 * Vector3.Scale(body.inertiaTensor, Quaternion.Inverse(rotToComputeUsed2) * rotationSpeed2);

        //source orientation
        Vector3 yAxis = body.rotation * Vector3.up;
        yAxis = yAxis.SafeNormalizeOr(Vector3.up); 

        Vector3 rotAxis3 = Vector3.Cross(yAxis, tyAxis);
        float rotStrength3 = Mathf.Asin(rotAxis3.SafeMagnitude());
        Vector3 rotationSpeed3 = rotAxis3.normalized * rotStrength3 / Time.fixedDeltaTime;
        Quaternion rotToComputeUsed3 = targetRot * body.inertiaTensorRotation;
        Vector3 torqueAtThisAxis3 = rotToComputeUsed3 * Vector3.Scale(body.inertiaTensor, Quaternion.Inverse(rotToComputeUsed3) * rotationSpeed3);

        torque = torqueAtThisAxis + torqueAtThisAxis2 + torqueAtThisAxis3;

        torque *= torqueMult;

        // Skipped entirely when any component is NaN, so no torque is added that step.
        if( float.IsNaN(torque.x) ||
            float.IsNaN(torque.y) ||
            float.IsNaN(torque.z) )
        {
            return;
        }

        // The limit defaults to 360 and caps the length of the torque vector.
        torque = Vector3.ClampMagnitude(torque, torqueLimit);

        body.AddTorque( torque );
    }
}
