// Stand-in for DOTween's shortcut extensions (Transform, Material, Rigidbody, AudioSource, AudioMixer, TrailRenderer, UI Graphic) that src calls.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- helpers ----
        static Vector3 Round(Vector3 v) => new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));

        static Vector3 WithAxis(Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
            return v;
        }

        static float Wrap180(float a) { a %= 360f; if (a > 180f) a -= 360f; else if (a < -180f) a += 360f; return a; }

        static TweenerCore<Vector3, Vector3, VectorOptions> V3(DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, object target, bool snapping = false)
        {
            var t = DOTween.Make<Vector3, Vector3, VectorOptions>(get, snapping ? v => set(Round(v)) : set, end, duration, ValuePlugins.Vector3, target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        // One axis moves; the others keep whatever the target holds at each step.
        static TweenerCore<Vector3, Vector3, VectorOptions> Axis(DOGetter<Vector3> get, DOSetter<Vector3> set, int axis, float end, float duration, object target, bool snapping = false)
        {
            var t = V3(get, v => set(WithAxis(get(), axis, axis == 0 ? v.x : axis == 1 ? v.y : v.z)), WithAxis(Vector3.zero, axis, end), duration, target, snapping);
            t.plugOptions.axisConstraint = axis == 0 ? AxisConstraint.X : axis == 1 ? AxisConstraint.Y : AxisConstraint.Z;
            return t;
        }

        static TweenerCore<float, float, FloatOptions> F(DOGetter<float> get, DOSetter<float> set, float end, float duration, object target)
            => DOTween.Make<float, float, FloatOptions>(get, set, end, duration, ValuePlugins.Float, target);

        static TweenerCore<Color, Color, ColorOptions> C(DOGetter<Color> get, DOSetter<Color> set, Color end, float duration, object target)
            => DOTween.Make<Color, Color, ColorOptions>(get, set, end, duration, ValuePlugins.Color, target);

        // Alpha only: the colour's other channels stay as the target holds them.
        static TweenerCore<Color, Color, ColorOptions> Fade(DOGetter<Color> get, DOSetter<Color> set, float end, float duration, object target)
        {
            var t = C(get, c => { var cur = get(); cur.a = c.a; set(cur); }, new Color(0f, 0f, 0f, end), duration, target);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        static TweenerCore<Quaternion, Quaternion, NoOptions> Q(DOGetter<Quaternion> get, DOSetter<Quaternion> set, Quaternion end, float duration, object target)
            => DOTween.Make<Quaternion, Quaternion, NoOptions>(get, set, end, duration, ValuePlugins.Quaternion, target);

        // Euler-angle rotation: Fast takes the shortest way, FastBeyond360 turns the full difference, *AxisAdd turns by the value.
        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rot(Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode, object target, Func<Vector3> endAtStart = null)
        {
            Quaternion baseRot = Quaternion.identity;
            bool add = mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd;
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = null;
            t = DOTween.Make<Quaternion, Vector3, QuaternionOptions>(
                () => add ? Vector3.zero : get().eulerAngles,
                v => set(mode == RotateMode.LocalAxisAdd ? baseRot * Quaternion.Euler(v) : mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(v) * baseRot : Quaternion.Euler(v)),
                end, duration, ValuePlugins.Vector3, target);
            t.plugOptions.rotateMode = mode;
            t.onSetup = () =>
            {
                baseRot = get();
                if (endAtStart != null) t.endValue = endAtStart();
                if (mode == RotateMode.Fast)
                {
                    var d = t.endValue - t.startValue;
                    t.endValue = t.startValue + new Vector3(Wrap180(d.x), Wrap180(d.y), Wrap180(d.z));
                }
            };
            return t;
        }

        // Punch: oscillates around the start value, decaying to it; elasticity scales the swings back past it.
        static Tweener Punch(DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity, object target, bool snapping = false)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var t = V3(get, set, Vector3.zero, duration, target, snapping);
            t.evaluate = (start, end, e) =>
            {
                float w = (1f - e) * (float)Math.Sin(Math.PI * n * e);
                return start + punch * (w < 0f ? w * elasticity : w);
            };
            return t;
        }

        // ---- Component / Material control ----
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Material target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);

        // ---- Transform ----
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(() => target.position, v => target.position = v, endValue, duration, target, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(() => target.position, v => target.position = v, 1, endValue, duration, target, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(() => target.localPosition, v => target.localPosition = v, 0, endValue, duration, target, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(() => target.localPosition, v => target.localPosition = v, 1, endValue, duration, target, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(() => target.localScale, v => target.localScale = v, endValue, duration, target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
            => Axis(() => target.localScale, v => target.localScale = v, 1, endValue, duration, target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleZ(this Transform target, float endValue, float duration)
            => Axis(() => target.localScale, v => target.localScale = v, 2, endValue, duration, target);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rot(() => target.rotation, q => target.rotation = q, endValue, duration, mode, target);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rot(() => target.localRotation, q => target.localRotation = q, endValue, duration, mode, target);
        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Q(() => target.rotation, q => target.rotation = q, endValue, duration, target);
        public static TweenerCore<Quaternion, Quaternion, NoOptions> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Q(() => target.localRotation, q => target.localRotation = q, endValue, duration, target);

        // Turns to face the point (as it is when the tween starts); an axis constraint turns about that axis only.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            var t = Rot(() => target.rotation, q => target.rotation = q, Vector3.zero, duration, RotateMode.Fast, target, () =>
            {
                var now = target.rotation.eulerAngles;
                var dir = towards - target.position;
                if (dir.sqrMagnitude < 1e-12f) return now;
                var e = Quaternion.LookRotation(dir, up ?? Vector3.up).eulerAngles;
                switch (axisConstraint)
                {
                    case AxisConstraint.X: return new Vector3(e.x, now.y, now.z);
                    case AxisConstraint.Y: return new Vector3(now.x, e.y, now.z);
                    case AxisConstraint.Z: return new Vector3(now.x, now.y, e.z);
                    default: return e;
                }
            });
            t.plugOptions.axisConstraint = axisConstraint;
            t.plugOptions.up = up ?? Vector3.up;
            return t;
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Punch(() => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity, target, snapping);
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(() => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity, target);
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(() => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration, vibrato, elasticity, target);

        // Shake: random turns around the start rotation, every 1/vibrato seconds, shrinking to nothing when fadeOut.
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            // The randomness argument is ignored: each point is an independent random direction.
            // In DOTween, randomness sets how far each new shake direction may stray from the
            // reverse of the previous one.
            int n = Math.Max(2, (int)(vibrato * duration));
            var pts = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                var r = DOTween.random;
                var dir = new Vector3((float)r.NextDouble() * 2f - 1f, (float)r.NextDouble() * 2f - 1f, (float)r.NextDouble() * 2f - 1f);
                pts[i] = dir * (strength * (fadeOut ? 1f - (float)i / n : 1f));
            }
            var t = V3(() => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), Vector3.zero, duration, target);
            t.evaluate = (start, end, e) =>
            {
                float f = Math.Max(0f, Math.Min(1f, e)) * n;
                int i = Math.Min((int)f, n - 1);
                return start + pts[i] + (pts[i + 1] - pts[i]) * (f - i);
            };
            return t;
        }

        // Jump: moves to endValue in a straight line while hopping numJumps parabolas of height jumpPower (linear by default).
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // DOTween's DOJump returns a Sequence. This stub returns a single tweener whose
            // evaluate adds the hops to the straight move, so code that treats the result as a
            // Sequence will not compile.
            int jumps = Math.Max(1, numJumps);
            var t = V3(() => target.position, v => target.position = v, endValue, duration, target, snapping);
            t.ease = Ease.Linear;
            t.evaluate = (start, end, e) =>
            {
                float f = e * jumps; f -= (float)Math.Floor(f);
                if (e >= 1f || e <= 0f) f = 0f;
                return start + (end - start) * e + Vector3.up * (4f * jumpPower * f * (1f - f));
            };
            return t;
        }

        // ---- Material ----
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
            => C(() => target.color, c => target.color = c, endValue, duration, target);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration)
            => C(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, target);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, string property, float duration)
            => Fade(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, target);
        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
            => F(() => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, target);
        public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, string property, float duration)
            => DOTween.Make<Vector4, Vector4, VectorOptions>(() => target.GetVector(property), v => target.SetVector(property, v), endValue, duration, ValuePlugins.Vector4, target);

        // ---- Rigidbody (moves through MovePosition/MoveRotation, as DOTween does) ----
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false)
            => V3(() => target.position, target.MovePosition, endValue, duration, target, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Rigidbody target, float endValue, float duration, bool snapping = false)
            => Axis(() => target.position, target.MovePosition, 1, endValue, duration, target, snapping);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Rigidbody target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rot(() => target.rotation, target.MoveRotation, endValue, duration, mode, target);

        // ---- Audio ----
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => F(() => target.volume, v => target.volume = v, Math.Max(0f, Math.Min(1f, endValue)), duration, target);
        public static TweenerCore<float, float, FloatOptions> DOPitch(this AudioSource target, float endValue, float duration)
            => F(() => target.pitch, v => target.pitch = v, endValue, duration, target);
        public static TweenerCore<float, float, FloatOptions> DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
            => F(() => target.GetFloat(floatName, out var v) ? v : 0f, v => target.SetFloat(floatName, v), endValue, duration, target);

        // ---- TrailRenderer: start and end widths together ----
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOResize(this TrailRenderer target, float toStartWidth, float toEndWidth, float duration)
            => V3(() => new Vector3(target.startWidth, target.endWidth, 0f), v => { target.startWidth = v.x; target.endWidth = v.y; }, new Vector3(toStartWidth, toEndWidth, 0f), duration, target);

        // ---- UI Graphic (TextMeshPro's texts are Graphics) ----
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => C(() => target.color, c => target.color = c, endValue, duration, target);
    }
}
