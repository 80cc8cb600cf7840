/*
 * Animates overlay transitions. It steps the blur component's pass count and lerps its tint when
 * overlays open or close. It also scales a layer's rect down to 0.9 or back to 1 when the layer is
 * pushed behind or brought forward. Blur and tint coroutines are tracked, so a new request stops
 * the running ones before starting. Scale coroutines are not tracked and start from the rect's
 * current scale. Blur and tint use blurDuration, while scaling uses a fixed 0.5 s shaped by
 * transitionCurve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayAnimations : MonoBehaviour
{
    [SerializeField]
    private SCG_Blur scgBlur = null;
    [SerializeField]
    private float blurDuration = 0.5f;
    [SerializeField]
    private int targetBlur = 6;
    [SerializeField]
    private Color targetTint = Color.white;
    [SerializeField]
    private AnimationCurve transitionCurve;

    private Coroutine isBlurring;
    private Coroutine isColorAnimating;

    /// <summary>
    /// Stopping both first keeps two coroutines from writing BlurPasses and Tint at once when an
    /// overlay is toggled quickly.
    /// </summary>
    public void AnimateOverlayBlur(bool isActive) {
        if(isBlurring != null) {
            StopCoroutine(isBlurring);
            isBlurring = null;
        }
        if(isColorAnimating != null) {
            StopCoroutine(isColorAnimating);
            isColorAnimating = null;
        }
        isBlurring = StartCoroutine(BlurAnim(isActive));
        isColorAnimating = StartCoroutine(ColorAnim(isActive));
    }

    private IEnumerator BlurAnim(bool toActive) {
        if(!scgBlur) {
            yield break;
        }
        // check if blur is already done
        int startVal = scgBlur.BlurPasses;
        int endVal = toActive ? targetBlur : 0;
        // Returning early when nothing changes also avoids dividing by zero in the next step.
        if(startVal == endVal) {
            isBlurring = null;
            yield break;
        }
        // For example, going from 0 to 6 passes over 0.5 s gives about 0.083 s per step. The
        // inclusive loops visit 7 values and wait after each, so the run lasts about 0.58 s.
        float blurIncrementDelay = blurDuration / Mathf.Abs(startVal - endVal);
        // do animation
        if(startVal < endVal) {
            for(int i = startVal; i <= endVal; ++i) {
                scgBlur.BlurPasses = i;
                yield return new WaitForSeconds(blurIncrementDelay);
            }
        } else {
            for(int i = startVal; i >= endVal; --i) {
                scgBlur.BlurPasses = i;
                yield return new WaitForSeconds(blurIncrementDelay);
            }
        }
        // Snaps to the exact target once the loop ends.
        scgBlur.BlurPasses = endVal;
        isBlurring = null;
    }

    private IEnumerator ColorAnim(bool isActive) {
        if(!scgBlur) {
            yield break;
        }
        Color startColor = scgBlur.Tint;
        Color endColor = isActive ? targetTint : Color.white;
        // t advances by smoothed frame time, so the last lerp stays below 1; the assignment after
        // the loop sets the exact end colour.
        for(float t=0.0f; t<blurDuration; t+=Time.smoothDeltaTime) {
            scgBlur.Tint = Color.Lerp(startColor, endColor, t/blurDuration);
            yield return null;
        }
        scgBlur.Tint = endColor;
        isColorAnimating = null;
    }

    public void SendToPrevious(RectTransform overlayRect) {
        StartCoroutine(SendToPreviousAnim(overlayRect));
    }

    public SCG_Blur GetBlurComponent() {
        return scgBlur;
    }

    IEnumerator SendToPreviousAnim(RectTransform animRect) {
        Vector3 startVal = animRect.localScale;
        Vector3 endVal = new Vector3(0.9f, 0.9f, 1f);
        float duration = 0.5f;
        for(float t = 0.0f; t < duration; t += Time.smoothDeltaTime) {
            // The curve is sampled at normalized time 0 to 1. Vector3.Lerp clamps its factor, so
            // curve values outside 0 to 1 do not overshoot.
            animRect.localScale = Vector3.Lerp(startVal, endVal, transitionCurve.Evaluate(t / duration));
            yield return null;
        }
        animRect.localScale = endVal;
    }

    public void ReturnToThis(RectTransform overlayRect) {
        StartCoroutine(ReturnToThisAnim(overlayRect));
    }

    IEnumerator ReturnToThisAnim(RectTransform animRect) {
        Vector3 startVal = animRect.localScale;
        Vector3 endVal = Vector3.one;
        float duration = 0.5f;
        for(float t = 0.0f; t < duration; t += Time.smoothDeltaTime) {
            animRect.localScale = Vector3.Lerp(startVal, endVal, transitionCurve.Evaluate(t / duration));
            yield return null;
        }
        animRect.localScale = endVal;
    }
}
