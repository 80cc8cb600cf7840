/*
 * Adds snapping and momentum to a vertical resizer handle. Drag callbacks record recent vertical
 * pointer deltas in a three-slot ring buffer; on release, where the drag began, the current height
 * and the averaged delta choose a motion coroutine: auto-expand toward ExpandedHeight, coast with
 * damped momentum, or an eased collapse to zero. Only one motion is tracked in residualMotion and
 * a new drag stops it, while newDragStarted also makes running loops exit. A click on a collapsed
 * window expands it without dragging.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Serialization;

/// <summary>
/// Attach to a draggable icon within a vertical resizeable element. Snapping and auto-expand behavior will be enabled.
/// </summary>
public class SnappingDraggableVerticalResizer : DraggableVerticalResizer, IPointerClickHandler
{
    [Header("Snap and Auto Expand Settings")]
    [SerializeField, Range(.05f, .5f)] float slowdownDist = 0.2f;
    [SerializeField, Range(1f, 20f)] float AccelerationToAutoMoveSpeed = 10f;
    /// <summary>
    /// Auto-expand cruise speed in boundary-rect units per frame, normalized by the boundary height
    /// before use.
    /// </summary>
    [SerializeField] float AutoMoveSpeedY = 30f;
    [SerializeField, Range(0f, 1f)] float CollapsedHeightBoundary = 0.2f;
    /// <summary>
    /// When the drag began collapsed, a release above this height coasts instead of auto-expanding.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float MaxHeightForAutoExpand = .4f;
    [SerializeField, Range(0f, 1f)] float ExpandedHeight = .7f;
    /// <summary>
    /// Per-frame multiplier on coasting velocity; e.g. 20 becomes 19, then 18.05.
    /// </summary>
    [SerializeField, Range(.5f, 1f)] float MomentumDamper = 0.95f;
    
    [SerializeField] float collapseDuration = 0.2f;
    [SerializeField] AnimationCurve collapseEaseOut;

    Coroutine residualMotion;
    /// <summary>
    /// Captured at drag start, since the release decision depends on where the drag began, not only
    /// where it ended.
    /// </summary>
    bool windowInitiallyCollapsed = true;
    float[] prevDragSpeeds = new float[3];
    int currSpeedSlot = 0;
    bool speedRegisterWrapped = false;
    /// <summary>
    /// True from drag start to drag end; running coroutines poll it so they stop moving the window
    /// under the pointer.
    /// </summary>
    bool newDragStarted;

    /* ----------------------------------------------------------
        PUBLIC METHODS
    ---------------------------------------------------------- */
    public bool WindowIsCollapsed()
    {
        return resizedRect.anchorMax.y <= CollapsedHeightBoundary;
    }

    /* ----------------------------------------------------------
        INTERFACE IMPLEMENTATIONS/OVERRIDES
    ---------------------------------------------------------- */
    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a non-dragging click on a collapsed window expands it, starting from a delta of 1.
        if (!eventData.dragging && WindowIsCollapsed())
        {
            if (residualMotion != null)
            {
                StopCoroutine(residualMotion);
            }

            SetCurrentMotion(StartCoroutine(ExpandWindow(1)));
        }
    }

    protected override void OnDragStart(PointerEventData eventData)
    {
        if (residualMotion != null)
        {
            StopCoroutine(residualMotion);
        }
        newDragStarted = true;
        ClearAverageSpeed();
        windowInitiallyCollapsed = WindowIsCollapsed();
    }

    protected override void OnDragging(PointerEventData eventData)
    {
        RegisterSpeed(eventData.delta.y);
    }

    protected override void OnDragEnd(PointerEventData eventData)
    {
        newDragStarted = false;
        RegisterSpeed(eventData.delta.y);
        MaintainVelocityWithSnapping(GetAverageSpeed());
    }
    /* ----------------------------------------------------------
        SMOOTH MOTION METHODS
    ---------------------------------------------------------- */
    #region Smooth Motion
    private void RegisterSpeed(float newSpeed)
    {
        prevDragSpeeds[currSpeedSlot] = newSpeed;
        currSpeedSlot++;
        currSpeedSlot %= prevDragSpeeds.Length;
        if(currSpeedSlot == 0)
        {
            speedRegisterWrapped = true;
        }
    }

    private float GetAverageSpeed()
    {
        // E.g. after deltas 6 and 12 only slots 0 and 1 are filled, so the result is 18 / 2 = 9;
        // once wrapped, all three slots are averaged; with nothing registered it returns 0.
        float val;
        if(speedRegisterWrapped)
        {
            val = prevDragSpeeds.Sum() / prevDragSpeeds.Length;
        }
        else if(currSpeedSlot == 0)
        {
            val = 0;
        }
        else
        {
            float sum = 0;
            for(int i = 0; i < currSpeedSlot; i++)
            {
                sum += prevDragSpeeds[i];
            }
            val = sum / currSpeedSlot;
        }
        return val;
    }

    private void ClearAverageSpeed()
    {
        speedRegisterWrapped = false;
        currSpeedSlot = 0;
    }

    private void MaintainVelocityWithSnapping(float lastFrameYDelta)
    {
        if (windowInitiallyCollapsed)
        {
            ///If we slingshot from a collapsed position to a half position, coast from the slingshot.
            if (resizedRect.anchorMax.y > MaxHeightForAutoExpand)
            {
                SetCurrentMotion(StartCoroutine(Coast(lastFrameYDelta, 0, 1)));
            }
            ///If we were collapsing or still collapsed and let go of dragger and no longer moving upwards, fully collapse.
            else if (lastFrameYDelta <= 0 && WindowIsCollapsed())
            {
                SetCurrentMotion(StartCoroutine(CollapseWindow()));
            }
            ///Otherwise keep expanding up to ExpandedHeight.
            else
            {
                SetCurrentMotion(StartCoroutine(ExpandWindow(lastFrameYDelta)));
            }
        }
        else
        {
            ///Initially expanded, let go: collapse if we are below the collapsing threshold.
            if (WindowIsCollapsed())
            {
                SetCurrentMotion(StartCoroutine(CollapseWindow()));
            }
            ///Otherwise keep coasting with the remaining momentum.
            else
            {
                SetCurrentMotion(StartCoroutine(Coast(lastFrameYDelta, 0, 1)));//float yVelocity, float minPct, float maxPct
            }
        }
    }
    private IEnumerator ExpandWindow(float lastFrameYDelta)
    {
        // Speeds become fractions of the boundary height per frame; e.g. with a 1000-unit
        // boundary, AutoMoveSpeedY 30 gives targetSpeed 0.03, and slowdownDist 0.2 gives a
        // decelerationRate of -0.0009 / 0.4 = -0.00225.
        float normalizer = 1.0f / boundaryRect.rect.height;
        float currentSpeed = normalizer * lastFrameYDelta;
        float targetSpeed = normalizer * AutoMoveSpeedY;
        // This comes from v² = 2ad. It is computed from the normalized target speed, matching
        // currentSpeed.
        float decelerationRate = -Mathf.Pow(targetSpeed, 2) / (2 * slowdownDist);
        float accelerationRate = normalizer * AccelerationToAutoMoveSpeed;

        bool reachedTargetSpeed = false;
        // Each frame moves by the speed from before this frame's change. If the release speed
        // already reaches targetSpeed, neither branch changes it and reachedTargetSpeed stays
        // false, so the window keeps that speed until it passes ExpandedHeight.
        while (resizedRect.anchorMax.y < ExpandedHeight && !newDragStarted)
        {
            float newYPos = resizedRect.anchorMax.y + currentSpeed;

            // Check if it's time to decelerate
            if (resizedRect.anchorMax.y > ExpandedHeight - slowdownDist && reachedTargetSpeed)
            {
                // Stops once another deceleration step would reverse the direction, leaving the
                // window where it is; e.g. a speed of 0.03 allows 13 steps of 0.00225.
                if ((currentSpeed + decelerationRate) * currentSpeed < 0)
                {
                    break;
                }

                currentSpeed += decelerationRate;
            }
            else if (currentSpeed < targetSpeed)
            {
                currentSpeed += accelerationRate;


                if(currentSpeed > targetSpeed)
                {
                    currentSpeed = targetSpeed;
                    reachedTargetSpeed = true;
                }
            }
            // Update the position
            UpdateSize(newYPos);
            yield return null;
        }
    }

    private Coroutine SetCurrentMotion(Coroutine motionCo)
    {
        residualMotion = motionCo;
        return motionCo;
    }

    private IEnumerator CollapseWindow()
    {
        float initialPosition = resizedRect.anchorMax.y;
        float endPos = 0;

        // Time.smoothDeltaTime advances t; the curve maps the normalized time to the lerp fraction
        // toward zero.
        for (float t = 0; t < collapseDuration && !newDragStarted; t += Time.smoothDeltaTime)
        {
            float normalizedTime = t / collapseDuration;
            UpdateSize(Mathf.Lerp(initialPosition, endPos, collapseEaseOut.Evaluate(normalizedTime)));
            yield return null;
        }

        // The loop ends before t reaches collapseDuration, so the final size is set explicitly,
        // unless a drag took over.
        if (!newDragStarted)
        {
            UpdateSize(endPos);
        }
    }

    private IEnumerator Coast(float yVelocity, float minPct, float maxPct)
    {
        float normalizer = 1.0f / boundaryRect.rect.height;
        // Runs while the velocity magnitude exceeds 0.01 and the anchor stays strictly inside the
        // bounds; a step clamped onto a bound ends it on the next check.
        while (!newDragStarted && Mathf.Abs(yVelocity) > 0.01f && resizedRect.anchorMax.y > minPct &&
               resizedRect.anchorMax.y < maxPct)
        {
            float newYPos = resizedRect.anchorMax.y + normalizer * yVelocity;

            if (newYPos < minPct)
            {
                newYPos = minPct;
            }
            else if (newYPos > maxPct)
            {
                newYPos = maxPct;
            }

            resizedRect.SetAnchorMaxY(newYPos);
            // Falling below the collapsed boundary hands over to CollapseWindow, which becomes the
            // tracked motion so that a new drag stops it.
            if(newYPos < CollapsedHeightBoundary)
            {
                SetCurrentMotion(StartCoroutine(CollapseWindow()));
                break;
            }

            yVelocity *= MomentumDamper;
            yield return null;
        }
    }
    #endregion
}
