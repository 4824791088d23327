// Stand-in for UnityEngine.Random: Unity's static random API over a seedable System.Random.
using System;

namespace UnityEngine;

public static class Random
{
    static System.Random rng = new System.Random();

    /// <summary>
    /// Reseeding makes a new System.Random. A given seed therefore yields a different sequence here
    /// than Unity's own generator gives for the same seed.
    /// </summary>
    public static void InitState(int seed) => rng = new System.Random(seed);

    // [0, 1] inclusive at both ends, as Unity's value.
    public static float value => rng.Next(0x1000001) / (float)0x1000000;

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    public static int Range(int minInclusive, int maxExclusive) =>
        maxExclusive > minInclusive ? minInclusive + (int)(rng.NextDouble() * ((long)maxExclusive - minInclusive))
        : maxExclusive < minInclusive ? minInclusive - (int)(rng.NextDouble() * ((long)minInclusive - maxExclusive)) : minInclusive;

    public static Vector3 onUnitSphere
    {
        get
        {
            double z = rng.NextDouble() * 2 - 1, phi = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(1 - z * z);
            return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
        }
    }
    public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    public static Vector2 insideUnitCircle
    {
        get
        {
            double a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(value);
            return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
        }
    }
    public static Quaternion rotation
    {
        get
        {
            double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
            double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
            return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
        }
    }
    public static Quaternion rotationUniform => rotation;
}
