/*
 * Random helpers built on UnityEngine.Random, plus NextFloat for System.Random.
 */
using System;

public static class RandomExtension 
{
    public static float RangeVariance( float value, float variance)
    {
        // For example, value 10 with variance 0.2 picks from 8 to 12.
        float l = value * (1f - variance);
        float m = value * (1f + variance);
        return UnityEngine.Random.Range(l, m);
    }

	public static float NextFloat( this Random self)
    {
        return (float)self.NextDouble();
    }

    public static bool Boolean()
    {
        return UnityEngine.Random.Range(0f, 1f) < 0.5f;
    }

    /// <summary>
    /// A chance of 0.25 is true about a quarter of the time. A chance of 0 or less is never true,
    /// and one above 1 is always true.
    /// </summary>
    public static bool Roll( this float chance)
    {
        return UnityEngine.Random.Range(0f, 1f) < chance;
    }

    public static float CircleRadians()
    {
        return UnityEngine.Random.Range(0f, UnityEngine.Mathf.PI * 2f);
    }

    public static float Sign()
    {
        // Mathf.Sign returns 1 for zero, so the result is always +1 or -1.
        return UnityEngine.Mathf.Sign(  UnityEngine.Random.Range(0f, 2f) - 1);
    }
}
