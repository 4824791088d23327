// Stand-in for DOTween's tween classes (Tween, Tweener, TweenerCore): timing, delay, eases, loops and callbacks.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id, target;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;

        internal float duration, delay, elapsedDelay, position, overshoot = 1.70158f, period;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal AnimationCurve curve;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool independent, autoKill = DOTween.defaultAutoKill, isRelative;
        internal bool active = true, playing = true, startedUp, playedOnce, delayDone, complete;

        internal virtual void Startup() { }
        internal virtual void Apply(float eased) { }
        internal virtual void NextLoop() { }
        internal virtual void ResetLoops() { }
        internal virtual void Finished() { }

        // DOTween's safe mode: a destroyed target or a failing getter/setter kills the tween instead of throwing.
        bool TargetGone => target is UnityEngine.Object o && o == null;

        bool SafeStartup()
        {
            if (startedUp) return true;
            try { Startup(); startedUp = true; return true; }
            catch (Exception e) { SafeKill(e); return false; }
        }

        bool Render()
        {
            float t = duration > 0f ? position / duration : 1f;
            int loop = complete ? loops - 1 : completedLoops;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            // A custom curve is evaluated at the plain 0..1 progress here, whatever time its last
            // key has. DOTween instead stretches the progress over the curve's full length, up to
            // its last key's time.
            try { Apply(curve != null ? curve.Evaluate(t) : EaseManager.Evaluate(ease, t, overshoot, period)); return true; }
            catch (Exception e) { SafeKill(e); return false; }
        }

        void SafeKill(Exception e)
        {
            Debug.LogWarning("DOTween safe mode: a tween's target or field is missing, the tween was killed (" + e.Message + ")");
            DoKill(false);
        }

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogWarning("DOTween safe mode: an error inside a tween callback was taken care of: " + e); }
        }

        internal void Advance(float dt)
        {
            if (!active || !playing || complete) return;
            if (TargetGone) { DoKill(false); return; }
            dt *= timeScale;
            if (!delayDone)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay; elapsedDelay = delay; delayDone = true;
            }
            if (!SafeStartup()) return;
            if (!playedOnce) { playedOnce = true; Fire(onStart); Fire(onPlay); if (!active) return; }
            int steps = 0; bool done = false;
            position += dt;
            if (duration <= 0f) { if (loops >= 0) done = true; else position = 0f; }
            else while (position >= duration)
            {
                if (loops >= 0 && completedLoops + 1 >= loops) { done = true; break; }
                completedLoops++; position -= duration; steps++; NextLoop();
            }
            if (done) { completedLoops = loops; position = duration; complete = true; }
            if (!Render()) return;
            Fire(onUpdate);
            for (int i = 0; i < steps; i++) Fire(onStepComplete);
            if (done) { Fire(onStepComplete); Finished(); Fire(onComplete); if (autoKill) DoKill(false); }
        }

        internal void DoComplete()
        {
            if (!active || complete || loops < 0 || !SafeStartup()) return;
            while (completedLoops < loops - 1) { completedLoops++; NextLoop(); }
            completedLoops = loops; position = duration; complete = delayDone = true;
            if (!Render()) return;
            Fire(onUpdate); Finished(); Fire(onComplete);
            if (autoKill) DoKill(false);
        }

        internal void DoKill(bool andComplete)
        {
            if (!active) return;
            if (andComplete) DoComplete();
            if (!active) return;
            active = false;
            Fire(onKill);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            bool moved = position > 0f || completedLoops > 0;
            position = 0f; completedLoops = 0; complete = playing = false;
            if (includeDelay) { elapsedDelay = 0f; delayDone = delay <= 0f; }
            if (startedUp) { ResetLoops(); Render(); }
            if (moved) Fire(onRewind);
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!active || !SafeStartup()) return;
            DoRewind(false);
            delayDone = true;
            if (loops >= 0 && to >= duration * loops) { DoComplete(); return; }
            while (duration > 0f && to >= duration) { to -= duration; completedLoops++; NextLoop(); }
            position = Math.Max(0f, to);
            playing = andPlay;
            if (Render()) Fire(onUpdate);
        }
    }

    public abstract class Tweener : Tween { }

    // Interval tween behind DOVirtual.DelayedCall: no value, its callback runs when it ends (Complete() too).
    internal sealed class CallbackTween : Tween
    {
        internal TweenCallback callback;
        internal override void Finished() => Fire(callback);
    }
}

namespace DG.Tweening.Core
{
    // T1 is the type the target holds, T2 the type that is interpolated (they differ for euler rotations).
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        internal DOGetter<T2> getter;
        internal DOSetter<T2> setter;
        internal ValuePlugin<T2> plugin;
        internal Func<T2, T2, float, T2> evaluate;
        internal Action onSetup;
        internal bool isFrom;
        T2 firstStart, firstEnd;

        internal override void Startup()
        {
            if (!isFrom)
            {
                startValue = getter();
                if (isRelative) endValue = plugin.Add(startValue, endValue);
            }
            onSetup?.Invoke();
            changeValue = plugin.Sub(endValue, startValue);
            firstStart = startValue; firstEnd = endValue;
        }

        internal override void Apply(float eased) => setter(evaluate != null ? evaluate(startValue, endValue, eased) : plugin.Lerp(startValue, endValue, eased));

        internal override void NextLoop()
        {
            if (loopType != LoopType.Incremental) return;
            startValue = plugin.Add(startValue, changeValue); endValue = plugin.Add(endValue, changeValue);
        }

        internal override void ResetLoops() { startValue = firstStart; endValue = firstEnd; }

        internal void MakeFrom(bool relative)
        {
            if (startedUp || !active) return;
            T2 current = getter();
            startValue = relative ? plugin.Add(current, endValue) : endValue;
            endValue = current;
            isFrom = true; isRelative = false;
            setter(startValue);
        }
    }
}
