// Replacement for the DOTween plug-in: tweens that advance with the frame loop and set their values.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// A tween first waits out its delay and takes its start value on its first tick. It then moves
    /// its position by the scaled delta, capped at duration, and applies the eased fraction through
    /// its getter and setter. On reaching the end, or on CompleteNow, it fires onComplete and, with
    /// autoKill, kills itself.
    /// </summary>
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onStart, onUpdate, onComplete, onKill;

        internal float duration, delay, elapsedDelay, position;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true, isPlaying = true, started, isComplete;

        public bool active { get; internal set; } = true;

        internal void Tick(float dt)
        {
            if (!active || !isPlaying) return;
            dt *= timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            EnsureStarted();
            position = Math.Min(position + dt, duration);
            Apply(duration > 0f ? EaseCurve.Evaluate(easeType, position / duration) : 1f);
            onUpdate?.Invoke();
            if (position >= duration) Finish();
        }

        internal void EnsureStarted()
        {
            if (started) return;
            started = true;
            CaptureStart();
            onStart?.Invoke();
        }

        internal void CompleteNow()
        {
            if (!active || isComplete) return;
            EnsureStarted();
            position = duration;
            Apply(1f);
            Finish();
        }

        internal void KillNow(bool complete)
        {
            if (!active) return;
            if (complete) CompleteNow();
            if (!active) return;
            active = false;
            isPlaying = false;
            onKill?.Invoke();
        }

        void Finish()
        {
            isComplete = true;
            isPlaying = false;
            onComplete?.Invoke();
            if (autoKill) KillNow(false);
        }

        protected abstract void CaptureStart();
        protected abstract void Apply(float easedTime);
    }

    public abstract class Tweener : Tween
    {
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal Func<T1, T2> toStart;
        internal Func<T2, T2, float, T1> lerp;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> toStart, Func<T2, T2, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.toStart = toStart;
            this.lerp = lerp;
            DOTween.Add(this);
        }

        protected override void CaptureStart()
        {
            if (getter != null) startValue = toStart(getter());
        }

        protected override void Apply(float easedTime) => setter(lerp(startValue, endValue, easedTime));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    public struct FloatOptions { public bool snapping; }
    public struct VectorOptions { public bool snapping; }
    public struct ColorOptions { public bool alphaOnly; }
}
