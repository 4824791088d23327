using UnityEngine;

public class MathExtension {

    public static Vector3 CalcTorqueTorwards(Transform transform, Rigidbody body, Quaternion target)
    {
        Vector3 currentVec = Vector3.Cross(transform.forward, target * Vector3.forward);
        Vector3 currentVecUp = Vector3.Cross(transform.up, target * Vector3.up);

        // Cross-product magnitudes are already non-negative, so clamping keeps Asin's input within
        // [0,1].
        float clampedX = Mathf.Clamp(currentVec.magnitude, -1f, 1f);
        float clampedY = Mathf.Clamp(currentVecUp.magnitude, -1f, 1f);

        var currentAngle = Mathf.Asin(clampedX); // 0.5 is ~30deg, 1.0 is ~90deg;
        var currentAngleUp = Mathf.Asin(clampedY); // 0.5 is ~30deg, 1.0 is ~90deg;

        float fixedDeltaTime = Time.fixedDeltaTime;

        // Desired angular velocity
        Vector3 desiredAngVel = currentVec.normalized * currentAngle / fixedDeltaTime;
        Vector3 desiredAngVelUp = currentVecUp.normalized * currentAngleUp / fixedDeltaTime;

        // Transform into local space
        Quaternion inertiaToWorldSpace = transform.rotation * body.inertiaTensorRotation;
        // The angular velocity is scaled by the inertia tensor in its principal frame, giving a
        // torque that respects the body's mass distribution.
        Vector3 finalVec = inertiaToWorldSpace * Vector3.Scale(body.inertiaTensor, Quaternion.Inverse(inertiaToWorldSpace) * (desiredAngVel + desiredAngVelUp));
        return finalVec;
    }

    // Standard Hermite curve - more optimal assuming you already have end and start tangents to be used
    public static Vector3 Hermite(Vector3 ptStart, Vector3 ptEnd, Vector3 tanStart, Vector3 tanEnd, float t)
    {
        // Cubic Hermite basis: at t=0 the result is ptStart and at t=1 it is ptEnd. The tangents
        // are taken as given, without scaling.
        float ts = (t * t);
        float tc = ts * t;

        var h0 = (2.0f * tc - 3.0f * ts + 1.0f);
        var h1 = (tc - 2.0f * ts + t);
        var h2 = (-2.0f * tc + 3.0f * ts);
        var h3 = (tc - ts);

        return ((ptStart * h0) + (tanStart * h1) + (ptEnd * h2) + (tanEnd * h3));
    }

    public static float CubicPulse(float center, float width, float val)
    {
        // Returns 1 at center and falls smoothly to 0 at center plus or minus width; halfway out
        // (0.5 of width) gives 0.5.
        val = Mathf.Abs(val - center);
        if (val > width)
        {
            return 0;
        }

        val /= width;
        return 1.0f - val * val * (3.0f - 2.0f * val);
    }

    // Smooth step function used for blending value from a to b
    // Similar to a lerp but with easeInEaseOut
    public static float SmoothStep(float a, float b, float val)
    {
        // a equal to b divides by zero.
        var x = Mathf.Clamp01((val - a) / (b - a));
        return x * x * (3.0f - 2.0f * x);
    }

    // Impulse: exponential falloff scaled by pow
    // pow - controls sharpness of the curve (higher means sharper)
    public static float Impulse(float pow, float val)
    {
        var cur = pow * val;
        // At val equal to 1/pow the result equals pow; larger val decays exponentially.
        return pow * Mathf.Exp(1.0f - cur);
    }
    
    public static bool IsSecondTick() {
        // True on the frame where the current whole second is about to roll over, for example from
        // time 1.98 with a step of 0.03.
        return (int)Time.time != (int)(Time.time + Time.deltaTime);    
    }
}
