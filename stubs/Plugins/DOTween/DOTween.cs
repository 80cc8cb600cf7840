// Replacement for the DOTween plug-in: the tween list and its hidden runner on the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each new tween adds itself to one static list. On the first add, or on the first add after
    /// the runner object is gone, the list is cleared and a persistent runner object is created.
    /// Each frame, the runner ticks every active tween that was in the list when the frame's tick
    /// began. Tweens whose Unity target was destroyed, and tweens that throw, are killed, and
    /// inactive tweens are then dropped.
    /// </summary>
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, v => v, TweenLerp.Float);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, v => v, TweenLerp.Int);

        public static TweenerCore<float, float, FloatOptions> To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var t = new TweenerCore<float, float, FloatOptions>(null, setter, endValue, duration, v => v, TweenLerp.Float);
            t.startValue = startValue;
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Func<Color, Color, float, Color> alpha = (a, b, p) =>
            {
                Color c = getter();
                c.a = a.a + (b.a - a.a) * p;
                return c;
            };
            var t = new TweenerCore<Color, Color, ColorOptions>(getter, setter, default, duration, v => v, alpha);
            t.plugOptions.alphaOnly = true;
            t.endValue.a = endValue;
            return t;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || !(ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId)))) continue;
                t.KillNow(complete);
                killed++;
            }
            return killed;
        }

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                // A new runner means the old one went with its scene objects (an engine reset): its tweens go too.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            tweens.Add(t);
        }

        internal static void Tick(float dt)
        {
            int count = tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween t = tweens[i];
                if (!t.active) continue;
                try
                {
                    if (t.target is UnityEngine.Object o && o == null) t.KillNow(false);
                    else t.Tick(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.KillNow(false);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Tick(Time.deltaTime);
    }
}

namespace DG.Tweening.Plugins
{
    internal static class TweenLerp
    {
        public static float Float(float a, float b, float t) => a + (b - a) * t;
        public static int Int(int a, int b, float t) => (int)Math.Round(a + (b - a) * t);
        public static Vector3 V3(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static Vector3 Snap(Vector3 v) => new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
    }
}
