/*
 * Tween that drives a RectTransform's anchored position, rotation and scale from per-axis curves.
 * Each update reads the current values and overwrites only the axes whose animate flag is set,
 * using their curve sampled at the normalized time. It then writes the result back, so the other
 * axes keep whatever they held.
 */
using _Rainier.Scripts.Decorators;
using UnityEngine;

namespace _Rainier.Scripts.Utils.Tweening
{
    public class TweenRectTransform : TweenComponent
    {
        /// <summary>
        /// Every curve defaults to 0 over the range 0 to 1. Enabling an axis without editing its
        /// curve therefore pins that axis to 0, and for scale this collapses the rect on that axis.
        /// </summary>
        [SerializeField] [HideInInspector] internal AnimationCurve xPositionCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve yPositionCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve xRotationCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve yRotationCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve zRotationCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve xScaleCurve = AnimationCurve.Constant(0, 1, 0);
        [SerializeField] [HideInInspector] internal AnimationCurve yScaleCurve = AnimationCurve.Constant(0, 1, 0);


        [SerializeField] [RequiredDecorator("the Rect Transform to tween")]
        private RectTransform _rectTransform;

        [HideInInspector] [SerializeField] internal bool animateXPosition;
        [HideInInspector] [SerializeField] internal bool animateYPosition;

        [HideInInspector] [SerializeField] internal bool animateXRotation;
        [HideInInspector] [SerializeField] internal bool animateYRotation;
        [HideInInspector] [SerializeField] internal bool animateZRotation;

        [HideInInspector] [SerializeField] internal bool animateXScale;
        [HideInInspector] [SerializeField] internal bool animateYScale;


        protected override void UpdateTween(float normalizedTime)
        {
            // anchoredPosition is relative to the anchors, so the curve values are offsets from
            // them.
            Vector2 position = _rectTransform.anchoredPosition;

            if (animateXPosition) position.x = xPositionCurve.Evaluate(normalizedTime);
            if (animateYPosition) position.y = yPositionCurve.Evaluate(normalizedTime);

            _rectTransform.anchoredPosition = position;

            // Works on world rotation in Euler degrees rather than localRotation, so the curves
            // give absolute angles.
            Vector3 angles = _rectTransform.rotation.eulerAngles;

            if (animateXRotation) angles.x = xRotationCurve.Evaluate(normalizedTime);
            if (animateYRotation) angles.y = yRotationCurve.Evaluate(normalizedTime);
            if (animateZRotation) angles.z = zRotationCurve.Evaluate(normalizedTime);

            _rectTransform.rotation = Quaternion.Euler(angles);

            // Only x and y scale are animated, and z keeps its value.
            Vector3 scale = _rectTransform.localScale;

            if (animateXScale) scale.x = xScaleCurve.Evaluate(normalizedTime);
            if (animateYScale) scale.y = yScaleCurve.Evaluate(normalizedTime);

            _rectTransform.localScale = scale;
        }
    }
}
