// Replacement for the DOTween plug-in: tween control, settings and the shortcut DO* extensions.
using System.Collections;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut builds a TweenerCore over getter and setter closures on a Unity object, and
    /// the tween registers with DOTween at once. Every shortcut also makes that object the target,
    /// so DOKill and the destroyed-target check can find the tween. DOLocalMoveZ and DOAnchorPosY
    /// lerp one component from the captured start and read the other components live. The control
    /// methods accept null tweens.
    /// </summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.KillNow(complete);
        public static void Complete(this Tween t) => t?.CompleteNow();
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static IEnumerator WaitForKill(this Tween t)
        {
            while (t != null && t.active) yield return null;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.easeType = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) t.delay = delay;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = Vector(target, () => target.localPosition, v => target.localPosition = v, default, duration, snapping);
            t.lerp = (a, b, p) => { Vector3 v = target.localPosition; v.z = a.z + (endValue - a.z) * p; return snapping ? TweenLerp.Snap(v) : v; };
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new TweenerCore<Quaternion, Quaternion, NoOptions>(() => target.rotation, q => target.rotation = q,
                Quaternion.Euler(endValue), duration, q => q, Quaternion.Slerp);
            t.target = target;
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var t = new TweenerCore<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, v => target.anchoredPosition = v,
                default, duration, v => v, (a, b, p) =>
                {
                    Vector2 v = target.anchoredPosition;
                    v.y = a.y + (endValue - a.y) * p;
                    if (snapping) v.y = Mathf.Round(v.y);
                    return v;
                });
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue, duration).SetTarget(target);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue, duration).SetTarget(target);

        static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 endValue, float duration, bool snapping)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v,
                snapping ? (a, b, p) => TweenLerp.Snap(TweenLerp.V3(a, b, p)) : TweenLerp.V3);
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }
    }
}
