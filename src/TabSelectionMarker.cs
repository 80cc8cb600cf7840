/*
 * Moves a selection marker between tabs by reparenting it under a target's RectTransform and then
 * settling it at that parent's origin. SnapMarkerToTarget does this instantly. MoveMarkerToTarget
 * and MoveMarkerToCurrentParent animate it in a coroutine whose handle also serves as the
 * IsMarkerAnimating flag. Starting an animation stops any running one first, so only one runs at a
 * time.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

public class TabSelectionMarker : MonoBehaviour
{
    [SerializeField] private float movementDuration = 0.25f;
    
    [SerializeField] private RectTransform selectionMarker;
    
    [SerializeField] private AnimationCurve markerMovementCurve;

    private Coroutine markerMotionRoutine = null;

    public RectTransform MarkerRect => selectionMarker;

    public bool IsMarkerAnimating => markerMotionRoutine != null;

    public void SetAnchoredPosX(float anchoredPosX)
    {
        selectionMarker.SetAnchoredPosX(anchoredPosX);
    }

    public void SetPivotX(float pivotX)
    {
        selectionMarker.SetPivotX(pivotX);
    }

    // This is a passthrough
    public void SetSizeDeltaX(float sizeDeltaX)
    {
        selectionMarker.SetSizeDeltaX(sizeDeltaX);
    }

    public void StopRunningAnims()
    {
        if (IsMarkerAnimating)
        {
            // StopCoroutine leaves the handle set, so it is cleared below in every case.
            StopCoroutine(markerMotionRoutine);
        }

        markerMotionRoutine = null;
    }

    public void SnapMarkerToTarget(ISelectionMarkerTargetProvider targetProvider)
    {
        if (targetProvider == null)
        {
            return;
        }

        selectionMarker.SetParent(targetProvider.GetTarget());
        selectionMarker.anchoredPosition = Vector2.zero;
        selectionMarker.SetPivotX(0.5f);
        selectionMarker.SetSizeDeltaX(0);
    }

    public void DetachMarker()
    {
        selectionMarker.SetParent(transform);
    }

    public void MoveMarkerToTarget(ISelectionMarkerTargetProvider targetProvider, float durationScalar = 1f, [CanBeNull] Action<float> progressCallback = null)
    {
        if (targetProvider == null)
        {
            Debug.LogError("Null ISelectionMarkerTargetProvider reference was provided to MoveMarkerToTarget, possibly as a result of a bad 'as' cast. Marker movement will be skipped.");
            return;
        }

        StopRunningAnims();
        // SetParent keeps the world position by default, so the marker stays where it is on
        // screen. Its anchoredPosition becomes the offset from the new target, which the animation
        // then eases to zero.
        selectionMarker.SetParent(targetProvider.GetTarget());

        MoveMarkerToCurrentParent(durationScalar, progressCallback);
    }

    public void MoveMarkerToCurrentParent(float durationScalar = 1f, [CanBeNull] Action<float> progressCallback = null)
    {
        StopRunningAnims();
        markerMotionRoutine = StartCoroutine(AnimateMarkerToCurrentParent(durationScalar, progressCallback));
    }

    private IEnumerator AnimateMarkerToCurrentParent(float durationScalar, [CanBeNull] Action<float> progressCallback)
    {
        Vector3 startPos = selectionMarker.anchoredPosition;
        float startSize = selectionMarker.sizeDelta.x;
        float adjustedDuration = movementDuration * durationScalar;
        // Time advances by Time.smoothDeltaTime, so the frame count depends on frame rate. For
        // example, 0.25 × scalar 0.5 gives 0.125 s, about 8 frames at 60 fps. A duration of zero
        // or less skips the loop.
        for (float elapsedTime = 0f; elapsedTime < adjustedDuration; elapsedTime += Time.smoothDeltaTime)
        {
            // Normalized time 0..1 is shaped by the curve, and the same eased value drives
            // position, width and the callback.
            var moveCurveEval = markerMovementCurve.Evaluate(elapsedTime / adjustedDuration);
            selectionMarker.anchoredPosition = Vector3.Lerp(startPos, Vector3.zero, moveCurveEval);
            selectionMarker.SetSizeDeltaX(Mathf.Lerp(startSize, 0, moveCurveEval));
            progressCallback?.Invoke(moveCurveEval);
            yield return null;
        }

        // The loop ends short of t = 1, so the final state is set explicitly. The handle is
        // cleared before the last callback, so IsMarkerAnimating reads false inside it.
        selectionMarker.anchoredPosition = Vector3.zero;
        selectionMarker.SetSizeDeltaX(0);
        selectionMarker.SetPivotX(0.5f);
        markerMotionRoutine = null;
        progressCallback?.Invoke(1);
    }
}
