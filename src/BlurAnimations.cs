/*
 * Drives an overlay layer: it blends a blur effect's pass count and tint in or out, moves overlay
 * content between this object and a previous canvas, and switches the overlay camera on or off.
 * Each animation runs as a coroutine on AnywhereCoroutine's unmanaged runner. Its handle is kept
 * in a field, so a later call can stop it before starting the opposite animation, and each
 * coroutine clears its own handle when it finishes. Blur and tint always start together as a pair,
 * and only the first overlay item gets an animated scale change.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using UnityEngine;
using LANNOLIX.CoroutineHelper;
using LANNOLIX.Collections;

public class BlurAnimations : MonoBehaviour
{
    [SerializeField]
    private RectTransform previousCanvas;

    [SerializeField]
    private float blurDuration = 0.5f;

    [SerializeField]
    private RectTransform[] overlayContent;

    [SerializeField]
    private Camera overlayCamera;

    [SerializeField]
    private SCG_Blur scgBlur;

    [SerializeField]
    private Color targetTint;

    [SerializeField]
    private AnimationCurve toPreviousCurve;

    [SerializeField]
    private AnimationCurve toThisCurve;

    /// <summary>
    /// Handles for running coroutines. Each is non-null while its coroutine runs, and is reset to
    /// null either by that coroutine when it ends or by the method that stops it.
    /// </summary>
    private Coroutine isBlurring;

    private Coroutine isColorAnimating;

    private Coroutine isTransitioningToPrev = null;

    private Coroutine isTransitioningToThis = null;

    #region blur preview layer

    /// <summary>
    /// Zero turns the blur off and any other value turns it on. When a blur animation is still
    /// running, both it and the tint animation are stopped first, so the new pair starts from the
    /// current pass count and tint.
    /// </summary>
    public void SetActiveBlur(int activeInt)
    {
        // set active
        bool active = activeInt == 0 ? false : true;
        if(isBlurring != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(isBlurring);
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(isColorAnimating);
            isBlurring = null;
            isColorAnimating = null;
        }

        isBlurring = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(BlurAnim(active));
        isColorAnimating = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ColorAnim(active));
    }

    public void SendToPreviousLayer(int i)
    {
        // Moves item i under previousCanvas and zeroes its position and size delta so it sits at
        // the new parent's anchors. Only item 0 animates down to 0.9 scale; any other item is set
        // back to full scale at once.
        overlayContent[i].SetParent(previousCanvas);
        overlayContent[i].anchoredPosition = Vector2.zero;
        overlayContent[i].transform.localPosition = Vector3.zero;
        overlayContent[i].SetSizeDeltaX(0);
        overlayContent[i].SetSizeDeltaY(0);

        if (i == 0)
        {
            // Stop a running scale-up first so that two coroutines do not write localScale on
            // alternate frames.
            if (isTransitioningToThis != null)
            {
                AnywhereCoroutine.Instance.unmanaged.StopCoroutine(isTransitioningToThis);
                isTransitioningToThis = null;
            }
            isTransitioningToPrev = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SendToPreviousAnim(overlayContent[i]));
        }
        else
        {
            overlayContent[i].localScale = Vector3.one;
        }
    }

    public void RetrieveFromPreviousLayer(int i)
    {
        // The item is already a child of this object, so there is nothing to move or animate.
        if (overlayContent[i].parent == transform)
        {
            return;
        }

        overlayContent[i].SetParent(transform);
        overlayContent[i].anchoredPosition = Vector2.zero;
        overlayContent[i].transform.localPosition = Vector3.zero;
        overlayContent[i].SetSizeDeltaX(0);
        overlayContent[i].SetSizeDeltaY(0);

        if (i == 0)
        {
            if (isTransitioningToPrev != null)
            {
                AnywhereCoroutine.Instance.unmanaged.StopCoroutine(isTransitioningToPrev);
                isTransitioningToPrev = null;
            }
            isTransitioningToThis = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SendToThisAnim(overlayContent[i]));
        }
        else
        {
            overlayContent[i].localScale = Vector3.one;
        }
    }

    public void ActivateCamera()
    {
        overlayCamera.enabled = true;
    }

    public void DeactivateCamera()
    {
        overlayCamera.enabled = false;
    }
    #endregion

    #region coroutines
    /// <summary>
    /// Steps BlurPasses one whole number at a time toward 6 when activating or 0 when deactivating,
    /// spreading the steps over blurDuration. Example: going from 2 to 6 gives a delay of 0.5 / 4 =
    /// 0.125 s, and the loop sets 2, 3, 4, 5 and 6 with a wait after each one.
    /// </summary>
    private IEnumerator BlurAnim(bool toActive)
    {
        int blurAmount = scgBlur.BlurPasses;
        int endVal = toActive ? 6 : 0;
        // The value is already at the target. Returning here also keeps the delay below from
        // dividing by zero.
        if(blurAmount == endVal)
        {
            isBlurring = null;
            yield break;
        }

        float blurIncrementDelay = blurDuration / Mathf.Abs(blurAmount - endVal);

        if(blurAmount < endVal)
        {
            for(int i = blurAmount; i <= endVal; i++)
            {
                scgBlur.BlurPasses = i;
                yield return new WaitForSeconds(blurIncrementDelay);
            }
        }
        else
        {
            for (int i = blurAmount; i >= endVal; i--)
            {
                scgBlur.BlurPasses = i;
                yield return new WaitForSeconds(blurIncrementDelay);
            }
        }
        scgBlur.BlurPasses = endVal;
        isBlurring = null;
    }

    /// <summary>
    /// Lerps the tint from its current value toward targetTint when activating or white when
    /// deactivating, advancing by smoothed frame time. The assignment after the loop snaps to the
    /// exact end colour, because the loop stops before f reaches blurDuration; with a duration of
    /// zero the loop is skipped entirely.
    /// </summary>
    private IEnumerator ColorAnim(bool isActive)
    {
        Color startColor = scgBlur.Tint;
        Color endColor = isActive ? targetTint : Color.white;
        for (float f = 0; f < blurDuration; f += Time.smoothDeltaTime)
        {
            scgBlur.Tint = Color.Lerp(startColor, endColor, f / blurDuration);
            yield return null;
        }
        scgBlur.Tint = endColor;
        isColorAnimating = null;
    }

    /// <summary>
    /// Scales the item from whatever scale it has now to 0.9 on x and y over a fixed 0.5 s, shaped
    /// by toPreviousCurve. Starting from the current scale lets an interrupted scale-up reverse
    /// without a jump.
    /// </summary>
    private IEnumerator SendToPreviousAnim(RectTransform animRect)
    {
        Vector3 startVal = animRect.localScale;
        Vector3 endVal = new Vector3(.9f, .9f, 1);

        float duration = 0.5f;
        for(float f = 0; f < duration; f += Time.smoothDeltaTime)
        {
            animRect.localScale = Vector3.Lerp(startVal, endVal, toPreviousCurve.Evaluate(f / duration));
            yield return null;
        }
        animRect.localScale = endVal;
        isTransitioningToPrev = null;
    }

    /// <summary>
    /// Same steps as SendToPreviousAnim, but heading back to scale 1 along toThisCurve.
    /// </summary>
    private IEnumerator SendToThisAnim(RectTransform animRect)
    {
        Vector3 startVal = animRect.localScale;
        Vector3 endVal = new Vector3(1f, 1, 1);

        float duration = 0.5f;
        for (float f = 0; f < duration; f += Time.smoothDeltaTime)
        {
            animRect.localScale = Vector3.Lerp(startVal, endVal, toThisCurve.Evaluate(f / duration));
            yield return null;
        }
        animRect.localScale = endVal;
        isTransitioningToThis = null;
    }
    #endregion
}
