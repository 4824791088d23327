// Stand-in for DOTween's manager (DOTween, DOVirtual) and its tween settings/control extensions; tweens advance on the stand-in engine's frame.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultAutoKill = true;
        public static bool useSafeMode = true;

        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent host;
        static bool hooked;
        /// <summary>
        /// Shake points are drawn from this generator. It is seeded with 1 and reseeded by Clear,
        /// so the same calls give the same shake on every run; DOTween itself draws from Unity's
        /// Random.
        /// </summary>
        internal static System.Random random = new System.Random(1);

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += () => Update(false, 0f);
                EngineHost.PhysicsStep += dt => Update(true, dt);
                EngineHost.Resetting += Clear;
            }
            tweens.Add(t);
            return t;
        }

        internal static TweenerCore<T1, T2, TO> Make<T1, T2, TO>(DOGetter<T2> getter, DOSetter<T2> setter, T2 endValue, float duration, ValuePlugin<T2> plugin, object target = null) where TO : struct
            => Add(new TweenerCore<T1, T2, TO> { getter = getter, setter = setter, endValue = endValue, duration = duration, plugin = plugin, target = target });

        // Normal and Late tweens run each frame after the Update messages; Fixed ones each physics step; Manual ones never by themselves.
        static void Update(bool fixedStep, float fixedDelta)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.updateType == UpdateType.Manual || (t.updateType == UpdateType.Fixed) != fixedStep) continue;
                t.Advance(fixedStep ? fixedDelta : t.independent ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            tweens.RemoveAll(t => !t.active);
        }

        static void Clear()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
            host = null;
            random = new System.Random(1);
        }

        internal static Coroutine StartHostCoroutine(IEnumerator routine)
        {
            if (host == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                host = go.AddComponent<DOTweenComponent>();
            }
            return host.StartCoroutine(routine);
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make<float, float, FloatOptions>(getter, setter, endValue, duration, ValuePlugins.Float);
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Make<Color, Color, ColorOptions>(getter, setter, endValue, duration, ValuePlugins.Color);

        static bool Matches(Tween t, object targetOrId) => t.active && targetOrId != null && (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId));

        static int Each(object targetOrId, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in tweens.ToArray()) if (targetOrId == null ? t.active : Matches(t, targetOrId)) { action(t); n++; }
            tweens.RemoveAll(t => !t.active);
            return n;
        }

        public static int Kill(object targetOrId, bool complete = false) => targetOrId == null ? 0 : Each(targetOrId, t => t.DoKill(complete));
        public static int KillAll(bool complete = false) => Each(null, t => t.DoKill(complete));
        public static int Complete(object targetOrId, bool withCallbacks = false) => targetOrId == null ? 0 : Each(targetOrId, t => t.DoComplete());

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in tweens)
                if (Matches(t, targetOrId) && (!t.complete || !t.autoKill) && (!alsoCheckIfIsPlaying || t.playing)) return true;
            return false;
        }

    }

    public static class DOVirtual
    {
        // As in DOTween, a delayed call ignores Time.timeScale unless told otherwise.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Add(new CallbackTween { duration = delay, callback = callback, independent = ignoreTimeScale, ease = Ease.Linear });

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            var t = DOTween.To(() => value, x => value = x, to, duration);
            t.onUpdate = () => onVirtualUpdate(value);
            return t;
        }
    }

    // Hidden host whose coroutines wait for tweens (WaitForCompletion).
    public sealed class DOTweenComponent : MonoBehaviour { }

    public static class TweenSettingsExtensions
    {
        static bool Live(Tween t) => t != null && t.active;

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (Live(t)) { t.ease = ease; t.curve = null; } return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { if (Live(t)) { t.SetEase(ease); t.overshoot = overshoot; } return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { if (Live(t)) { t.SetEase(ease, amplitude); t.period = period; } return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { if (Live(t)) t.curve = animCurve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (Live(t) && !t.startedUp) { t.delay = delay; t.delayDone = false; } return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (Live(t) && !t.startedUp) t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (Live(t) && !t.startedUp) { t.SetLoops(loops); t.loopType = loopType; } return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { if (Live(t)) { t.updateType = updateType; t.independent = isIndependentUpdate; } return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (Live(t) && !t.startedUp) t.isRelative = isRelative; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (Live(t)) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (Live(t)) t.target = target; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (Live(t)) t.autoKill = autoKillOnCompletion; return t; }
        /// <summary>
        /// Does nothing in this stub. DOTween would pool a recyclable tween for reuse after it is
        /// killed, but here each shortcut or To call builds a new tween.
        /// </summary>
        public static T SetRecyclable<T>(this T t, bool recyclable = true) where T : Tween => t;
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onKill = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (Live(t)) t.onRewind = action; return t; }

        public static TweenerCore<T1, T2, TO> From<T1, T2, TO>(this TweenerCore<T1, T2, TO> t, bool isRelative = false) where TO : struct
        {
            t?.MakeFrom(isRelative);
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static void Complete(this Tween t) => t?.DoComplete();
        public static void Complete(this Tween t, bool withCallbacks) => t?.DoComplete();
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active && !t.playing) { t.playing = true; Tween.Fire(t.onPlay); } return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active && t.playing) { t.playing = false; Tween.Fire(t.onPause); } return t; }
        public static void Restart(this Tween t, bool includeDelay = true) { if (t == null) return; t.DoRewind(includeDelay); if (t.active) t.playing = true; }
        public static void Rewind(this Tween t, bool includeDelay = true) => t?.DoRewind(includeDelay);
        public static void Goto(this Tween t, float to, bool andPlay = false) => t?.DoGoto(to, andPlay);
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.complete;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.complete;
        public static int CompletedLoops(this Tween t) => t != null && t.active ? t.completedLoops : 0;
        public static float Delay(this Tween t) => t != null && t.active ? t.delay : 0f;
        public static float Duration(this Tween t, bool includeLoops = true)
            => t == null || !t.active ? 0f : !includeLoops ? t.duration : t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.position;
            int loopsDone = t.position >= t.duration && t.completedLoops > 0 ? t.completedLoops - 1 : t.completedLoops;
            return loopsDone * t.duration + t.position;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops || t.loops < 0) return t.duration > 0f ? t.position / t.duration : 1f;
            float total = t.Duration(true);
            return total > 0f ? t.Elapsed(true) / total : 1f;
        }

        // Usable in a coroutine: waits until the tween completes or is killed.
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.active) return null;
            return DOTween.StartHostCoroutine(WaitFor(t));
        }

        static IEnumerator WaitFor(Tween t)
        {
            while (t.active && !t.complete) yield return null;
        }
    }
}
