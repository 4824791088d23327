using UnityEngine;

/// <summary>
/// Vector3 helpers, callable as extensions or through the class name. The Safe forms treat any
/// vector shorter than Epsilon as zero instead of dividing by it.
/// </summary>
public static class VectorExtension
{
    public const float Epsilon = 1e-5f;

    /// <summary>
    /// Drops the height: (x, 0, z).
    /// </summary>
    public static Vector3 FlattenXZ(this Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z);
    }

    /// <summary>
    /// Keeps only the height: (0, y, 0); on Euler angles this keeps the yaw.
    /// </summary>
    public static Vector3 FlattenY(this Vector3 v)
    {
        return new Vector3(0f, v.y, 0f);
    }

    public static bool IsZeroEpsilon(this Vector3 v)
    {
        return v.sqrMagnitude < Epsilon * Epsilon;
    }

    public static float SafeMagnitude(this Vector3 v)
    {
        float sqr = v.sqrMagnitude;
        return sqr < Epsilon * Epsilon ? 0f : Mathf.Sqrt(sqr);
    }

    /// <summary>
    /// Zero for a vector too short to have a direction.
    /// </summary>
    public static Vector3 SafeNormalize(this Vector3 v)
    {
        return v.SafeNormalizeOr(Vector3.zero);
    }

    public static Vector3 SafeNormalizeOr(this Vector3 v, Vector3 fallback)
    {
        float magnitude = v.SafeMagnitude();
        return magnitude > 0f ? v / magnitude : fallback;
    }

    /// <summary>
    /// The point of the segment from a to b nearest to point, e.g. a (0,0,0), b (10,0,0) and point
    /// (4,3,0) give (4,0,0); beyond either end the end itself is returned.
    /// </summary>
    public static Vector3 ClosestPointOnLine(this Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float lengthSqr = ab.sqrMagnitude;
        if (lengthSqr < Epsilon * Epsilon)
        {
            return a;
        }
        float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSqr);
        return a + ab * t;
    }

    /// <summary>
    /// Largest absolute component, so a mirrored scale (-2,1,1) gives 2.
    /// </summary>
    public static float LargestDimensionXYZ(this Vector3 v)
    {
        return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
    }

    /// <summary>
    /// Point on the unit circle in the XY plane; 0 degrees is +x, 90 is +y.
    /// </summary>
    public static Vector3 UnitCircleXY(float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0f);
    }

    /// <summary>
    /// Point on the unit circle in the XZ plane; 0 degrees is +x, 90 is +z.
    /// </summary>
    public static Vector3 UnitCircleXZ(float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians));
    }
}
