// Stand-in for DOTween's ease functions (Penner's equations on normalized time) and its value plug-ins.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, float t, float overshootOrAmplitude = 1.70158f, float period = 0f)
        {
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t))) / 2f
                                    : ((float)Math.Sqrt(Math.Max(0f, 1f - (2f - 2f * t) * (2f - 2f * t))) + 1f) / 2f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                {
                    float s2 = s * 1.525f, u = 2f * t;
                    if (u < 1f) return 0.5f * (u * u * ((s2 + 1f) * u - s2));
                    u -= 2f; return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
                }
                case Ease.InElastic: return InElastic(t, s, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return OutElastic(t, s, period == 0f ? 0.3f : period);
                case Ease.InOutElastic:
                {
                    float p = period == 0f ? 0.45f : period;
                    return t < 0.5f ? 0.5f * InElastic(2f * t, s, p) : 0.5f * OutElastic(2f * t - 1f, s, p) + 0.5f;
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return 1f - (1f - t) * (1f - t); // Unset: DOTween's default OutQuad
            }
        }

        static float Pow(float v, int n) { float r = 1f; for (int i = 0; i < n; i++) r *= v; return r; }
        static float InOut(float t, int n) => t < 0.5f ? Pow(2f, n - 1) * Pow(t, n) : 1f - Pow(2f - 2f * t, n) / 2f;

        static float ElasticShift(ref float a, float p) { if (a < 1f) { a = 1f; return p / 4f; } return p / TwoPi * (float)Math.Asin(1f / a); }

        static float InElastic(float t, float a, float p)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            float s = ElasticShift(ref a, p);
            return -(a * (float)Math.Pow(2, 10 * (t - 1f)) * (float)Math.Sin((t - 1f - s) * TwoPi / p));
        }

        static float OutElastic(float t, float a, float p)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            float s = ElasticShift(ref a, p);
            return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / p) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        }
    }
}

namespace DG.Tweening.Plugins
{
    public sealed class ValuePlugin<T>
    {
        public readonly Func<T, T, float, T> Lerp;
        public readonly Func<T, T, T> Add, Sub;
        public ValuePlugin(Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> sub) { Lerp = lerp; Add = add; Sub = sub; }
    }

    public static class ValuePlugins
    {
        public static readonly ValuePlugin<float> Float = new ValuePlugin<float>((a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
        public static readonly ValuePlugin<Vector3> Vector3 = new ValuePlugin<UnityEngine.Vector3>((a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
        public static readonly ValuePlugin<Vector4> Vector4 = new ValuePlugin<UnityEngine.Vector4>((a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
        public static readonly ValuePlugin<Color> Color = new ValuePlugin<UnityEngine.Color>(
            (a, b, t) => new UnityEngine.Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            (a, b) => new UnityEngine.Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            (a, b) => new UnityEngine.Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a));
        public static readonly ValuePlugin<Quaternion> Quaternion = new ValuePlugin<UnityEngine.Quaternion>(Slerp, (a, b) => a * b, (a, b) => UnityEngine.Quaternion.Inverse(b) * a);

        // Spherical interpolation that keeps going past 0..1, for overshooting eases.
        static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f) { b = new UnityEngine.Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa = 1f - t, wb = t;
            if (dot < 0.9995f)
            {
                double th = Math.Acos(dot), sin = Math.Sin(th);
                wa = (float)(Math.Sin((1 - t) * th) / sin); wb = (float)(Math.Sin(t * th) / sin);
            }
            var q = new UnityEngine.Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 0f ? new UnityEngine.Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : b;
        }
    }
}
