/*
 * Tween that sets a CanvasGroup's alpha from a curve sampled at the normalized tween time, but
 * only when doAlpha is set.
 */
using _Rainier.Scripts.Decorators;
using UnityEngine;

namespace _Rainier.Scripts.Utils.Tweening
{
    public class TweenCanvasGroup : TweenComponent
    {
        [SerializeField] private bool doAlpha;
        [SerializeField] [RequiredDecorator("the canvas group to animate")] private CanvasGroup canvasGroup;
        /// <summary>
        /// The default curve is 0 everywhere, so alpha goes to 0 until the curve is edited.
        /// </summary>
        [SerializeField] private AnimationCurve alphaCurve = AnimationCurve.Constant(0, 0, 0);

        protected override void UpdateTween(float normalizedTime)
        {
            if (doAlpha) canvasGroup.alpha = alphaCurve.Evaluate(normalizedTime);
        }
    }
}
