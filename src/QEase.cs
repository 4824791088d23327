/*
 * Evaluates DOTween's Ease curves at a given time, returning progress normalized over duration, 0
 * at the start and 1 at the end for most curves. Each case divides time by duration. InOut cases
 * divide by half the duration and split at the midpoint. Any Ease value without a case falls back
 * to OutQuad. Back and elastic curves use a fixed overshoot of 0.5 and a period of 1. Bounce
 * curves use helpers called with start 0 and change 1.
 */
using System;
using DG.Tweening;

//
// This class was created to help control various easing methods.
//
// Requirements:
// DOTween - File: Ease.cs
//

public static class QEase
{
    /// <summary>
    /// Single-precision π/2 and 2π.
    /// </summary>
    private const float _PiOver2 = 1.57079637f;
    private const float _TwoPi = 6.28318548f;

    /// <summary>
    /// Time is expected in [0, duration]. A duration of 0 makes every division yield infinity or
    /// NaN.
    /// </summary>
    public static float Eval(float time, Ease easeType = Ease.OutBack, float duration = 1)
    {
        // These are locals, so the in-place changes made by the elastic and InOutBack cases never
        // carry over to the next call.
        float overshoot = 0.5f; //The amount to overshoot or anticipate the value. (Back)
        float period = 1.0f;    //The period of the elastic and bouncy (Elastic and Bounce).
        switch (easeType)
        {
            case Ease.Linear:
                return time / duration;
            case Ease.InSine:
                // For example, time 0.5 of 1 gives 1 - cos(π/4) ≈ 0.293.
                return -(float)Math.Cos(time / duration * _PiOver2) + 1;

            case Ease.OutSine:
                return (float)Math.Sin(time / duration * _PiOver2);

            case Ease.InOutSine:
                return -0.5f * ((float)Math.Cos((float)Math.PI * time / duration) - 1);

            case Ease.InQuad:
                // The assignment normalizes time before squaring, so 0.5 gives 0.25.
                return (time /= duration) * time;

            case Ease.OutQuad:
                // Time 0.5 gives -(0.5)(0.5 - 2) = 0.75.
                return -(time /= duration) * (time - 2);

            case Ease.InOutQuad:
                // With duration 1, time 0.25 becomes 0.5 and yields 0.125. Time 0.75 becomes 1.5,
                // is decremented to 0.5 and yields 0.875.
                if ((time /= duration / 2) < 1)
                    return 0.5f * time * time;
                return -0.5f * ((--time) * (time - 2) - 1);

            case Ease.InCubic:
                return (time /= duration) * time * time;

            case Ease.OutCubic:
                // Shifts the normalized time to [-1, 0]: 0.5 becomes -0.5, and -0.125 + 1 gives
                // 0.875.
                return (time = time / duration - 1) * time * time + 1;

            case Ease.InOutCubic:
                if ((time /= duration / 2) < 1)
                    return 0.5f * time * time * time;
                return 0.5f * ((time -= 2) * time * time + 2);

            case Ease.InQuart:
                return (time /= duration) * time * time * time;

            case Ease.OutQuart:
                return -((time = time / duration - 1) * time * time * time - 1);

            case Ease.InOutQuart:
                if ((time /= duration / 2) < 1)
                    return 0.5f * time * time * time * time;
                return -0.5f * ((time -= 2) * time * time * time - 2);

            case Ease.InQuint:
                return (time /= duration) * time * time * time * time;

            case Ease.OutQuint:
                return (time = time / duration - 1) * time * time * time * time + 1;

            case Ease.InOutQuint:
                if ((time /= duration / 2) < 1)
                    return 0.5f * time * time * time * time * time;
                return 0.5f * ((time -= 2) * time * time * time * time + 2);

            case Ease.InExpo:
                // Exact zero is special-cased because 2^(-10) ≈ 0.001 is not 0.
                return time == 0 ? 0 : (float)Math.Pow(2, 10 * (time / duration - 1));

            case Ease.OutExpo:
                // Likewise forced to exactly 1 at the end, where the formula gives about 0.999.
                return time == duration ? 1 : (-(float)Math.Pow(2, -10 * time / duration) + 1);

            case Ease.InOutExpo:
                if (time == 0)
                    return 0;
                if (time == duration)
                    return 1;
                if ((time /= duration / 2) < 1)
                    return 0.5f * (float)Math.Pow(2, 10 * (time - 1));
                return 0.5f * (-(float)Math.Pow(2, -10 * --time) + 2);

            case Ease.InCirc:
                return -((float)Math.Sqrt(1 - (time /= duration) * time) - 1);

            case Ease.OutCirc:
                return (float)Math.Sqrt(1 - (time = time / duration - 1) * time);

            case Ease.InOutCirc:
                if ((time /= duration / 2) < 1)
                    return -0.5f * ((float)Math.Sqrt(1 - time * time) - 1);
                return 0.5f * ((float)Math.Sqrt(1 - (time -= 2) * time) + 1);

            case Ease.InElastic:
                if (time == 0)
                    return 0;
                // Normalizes time and returns 1 exactly at the end.
                if ((time /= duration) == 1)
                    return 1;
                if (period == 0)
                    period = duration * 0.3f;
                float s;
                // With overshoot fixed at 0.5, this branch is taken, so the amplitude becomes 1
                // and s = 0.25.
                if (overshoot < 1)
                {
                    overshoot = 1;
                    s = period / 4;
                }
                else
                {
                    s = period / _TwoPi * (float)Math.Asin(1 / overshoot);
                }

                // The decrement maps the normalized time to [-1, 0], so the envelope grows from
                // 2^(-10) to 1.
                return -(overshoot * (float)Math.Pow(2, 10 * --time) *
                        (float)Math.Sin((time * duration - s) * _TwoPi / period));

            case Ease.OutElastic:
                if (time == 0)
                    return 0;
                if ((time /= duration) == 1)
                    return 1;
                if (period == 0)
                    period = duration * 0.3f;
                float s2;
                if (overshoot < 1)
                {
                    overshoot = 1;
                    s2 = period / 4;
                }
                else
                {
                    s2 = period / _TwoPi * (float)Math.Asin(1 / overshoot);
                }

                return overshoot * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s2) * _TwoPi / period) + 1;

            case Ease.InOutElastic:
                if (time == 0)
                    return 0;
                // Time is normalized against half the duration, so the end is 2, not 1.
                if ((time /= duration / 2) == 2)
                    return 1;
                if (period == 0)
                    period = duration * (0.3f * 1.5f);
                float s3;
                if (overshoot < 1)
                {
                    overshoot = 1;
                    s3 = period / 4;
                }
                else
                {
                    s3 = period / _TwoPi * (float)Math.Asin(1 / overshoot);
                }

                if (time < 1)
                    return -0.5f * (overshoot * (float)Math.Pow(2, 10 * --time) *
                                   (float)Math.Sin((time * duration - s3) * _TwoPi / period));
                return overshoot * (float)Math.Pow(2, -10 * --time) * (float)Math.Sin((time * duration - s3) * _TwoPi / period) *
                       0.5f + 1;

            case Ease.InBack:
                // With overshoot 0.5 this is t²(1.5t - 0.5), which dips below zero before t = 1/3.
                // For example, t = 0.2 gives -0.008.
                return (time /= duration) * time * ((overshoot + 1) * time - overshoot);

            case Ease.OutBack:
                // This is the default curve. Time 0.5 shifts to -0.5 and gives 0.25 × (-0.25) + 1
                // = 0.9375. It rises above 1 before settling.
                return ((time = time / duration - 1) * time * ((overshoot + 1) * time + overshoot) + 1);

            case Ease.InOutBack:
                if ((time /= duration / 2) < 1)
                    return 0.5f * (time * time * (((overshoot *= 1.525f) + 1) * time - overshoot));
                return 0.5f * ((time -= 2) * time * (((overshoot *= 1.525f) + 1) * time + overshoot) + 2);
            case Ease.InBounce:
                // The helpers take start, change and duration, so 0 and 1 keep the result
                // normalized.
                return BounceEaseIn(time, 0, 1, duration);
            case Ease.OutBounce:
                return BounceEaseOut(time, 0, 1, duration);
            case Ease.InOutBounce:
                return BounceEaseInOut(time, 0, 1, duration);
        }

        //Default tweening is Ease.OutQuad
        return -(time /= duration) * (time - 2);
    }


    private static float BounceEaseOut(float t, float b, float c, float d)
    {
        // Four parabolic arcs split at 1/2.75, 2/2.75 and 2.5/2.75. For example, t = 0.5 falls in
        // the second arc: (0.5 - 0.545)² × 7.5625 + 0.75 = 0.765625.
        if ((t /= d) < (1 / 2.75))
        {
            return c * (7.5625f * t * t) + b;
        }

        if (t < (2 / 2.75))
        {
            return c * (7.5625f * (t -= (1.5f) / 2.75f) * t + .75f) + b;
        }

        if (t < (2.5 / 2.75))
        {
            return c * (7.5625f * (t -= (2.25f) / 2.75f) * t + .9375f) + b;
        }

        return c * (7.5625f * (t -= (2.625f) / 2.75f) * t + .984375f) + b;
    }

    private static float BounceEaseIn(float t, float b, float c, float d)
    {
        // Mirrors the out curve in time and value.
        return c - BounceEaseOut(d - t, 0, c, d) + b;
    }

    private static float BounceEaseInOut(float t, float b, float c, float d)
    {
        // The first half plays the in curve at double speed, scaled to [0, 0.5]. The second half
        // plays the out curve, scaled and shifted to [0.5, 1].
        if (t < d / 2)
        {
            return BounceEaseIn(t * 2, 0, c, d) * 0.5f + b;
        }

        return BounceEaseOut(t * 2 - d, 0, c, d) * 0.5f + c * .5f + b;
    }
}
