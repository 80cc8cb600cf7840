/*
 * Extension helpers for Unity UI: single-component setters for RectTransform anchors, size delta,
 * anchored position and pivot, conversions between rect, world and screen coordinates, a
 * CanvasGroup alpha fade, and two ScrollRect routines that bring a child into view. The setters
 * rebuild a Vector2 from the current value with one component replaced, because these
 * RectTransform properties return struct copies. CrossFadeAlpha runs on the shared
 * AnywhereCoroutine instance, SnapScrollToElement runs on a MonoBehaviour the caller passes, and
 * SmoothSnapToTarget must be started by the caller.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class RectTransformExtensions
{
    public static void SetAnchorMinX(this RectTransform rt, float anchorMinX)
        => rt.anchorMin = new Vector2(anchorMinX, rt.anchorMin.y);

    public static void SetAnchorMinY(this RectTransform rt, float anchorMinY)
        => rt.anchorMin = new Vector2(rt.anchorMin.x, anchorMinY);

    public static void SetAnchorMaxX(this RectTransform rt, float anchorMaxX)
        => rt.anchorMax = new Vector2(anchorMaxX, rt.anchorMax.y);

    public static void SetAnchorMaxY(this RectTransform rt, float anchorMaxY)
        => rt.anchorMax = new Vector2(rt.anchorMax.x, anchorMaxY);

    /// <summary>
    /// Both X anchors end up equal, so the rect's width then comes only from sizeDelta.x.
    /// </summary>
    public static void SetBothXAnchors(this RectTransform rt, float anchorX)
    {
        rt.SetAnchorMaxX(anchorX);
        rt.SetAnchorMinX(anchorX);
    }

    public static void SetBothYAnchors(this RectTransform rt, float anchorY)
    {
        rt.SetAnchorMaxY(anchorY);
        rt.SetAnchorMinY(anchorY);
    }

    public static void SetSizeDeltaX(this RectTransform rt, float sizeDeltaX)
        => rt.sizeDelta = new Vector2(sizeDeltaX, rt.sizeDelta.y);

    public static void SetSizeDeltaY(this RectTransform rt, float sizeDeltaY)
        => rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizeDeltaY);

    public static void SetAnchoredPosX(this RectTransform rt, float anchoredPosX)
        => rt.anchoredPosition = new Vector2(anchoredPosX, rt.anchoredPosition.y);

    public static void SetAnchoredPosY(this RectTransform rt, float anchoredPosY)
        => rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, anchoredPosY);

    public static void SetPivotX(this RectTransform rt, float pivotX)
        => rt.pivot = new Vector2(pivotX, rt.pivot.y);

    public static void SetPivotY(this RectTransform rt, float pivotY)
        => rt.pivot = new Vector2(rt.pivot.x, pivotY);

    /// <summary>
    /// Maps a point into the rect's 0-1 space without clamping: in a rect spanning x 100 to 300, x
    /// 400 gives 1.5 and x 50 gives -0.25.
    /// </summary>
    public static Vector2 PointToNormalizedUnclamped(this Rect rectangle, Vector2 point)
    {
        return new Vector2(
            InverseLerpUnclamped(rectangle.x, rectangle.xMax, point.x),
            InverseLerpUnclamped(rectangle.y, rectangle.yMax, point.y));
    }

    /// <summary>
    /// Works in double precision and returns 0 instead of dividing by zero when a equals b.
    /// </summary>
    public static float InverseLerpUnclamped(float a, float b, float value)
    {
        return a != (double) b ? (float) (((double) value - (double) a) / ((double) b - (double) a)) : 0.0f;
    }

    private static readonly Vector3[] worldCorners = new Vector3[4];
    
    public static Vector2 GetPivotInScreenSpace(this RectTransform rt, Canvas parentCanvas)
    {
        // With no canvas given, the nearest Canvas up the hierarchy is used.
        if (parentCanvas == null)
            parentCanvas = rt.GetComponentInParent<Canvas>();

        // A Screen Space Overlay canvas needs a null camera for WorldToScreenPoint; other render
        // modes use the canvas's world camera.
        var cam = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;
        
        rt.GetWorldCorners(worldCorners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order, so
        // these two vectors are the rect's world-space width and height edges.
        var ptWidthVec = worldCorners[3] - worldCorners[0];
        var ptHeightVec = worldCorners[1] - worldCorners[0];

        // gets point projected "InverseLerp" style onto balance heights.
        var ptWorldPos = worldCorners[0] + ptWidthVec * rt.pivot.x + ptHeightVec * rt.pivot.y;

        return RectTransformUtility.WorldToScreenPoint(cam, ptWorldPos);
    }

    public static void SetAnchoredPositionInScreenSpaceCoordinates(this RectTransform rt, Vector2 screenSpacePos)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt.parent as RectTransform, screenSpacePos, null, out Vector2 anchPos);
        rt.anchoredPosition = anchPos;
    }

    public static Coroutine CrossFadeAlpha(this CanvasGroup cg, float alpha, float duration, UnityAction onComplete = null)
    {
        // Runs on the shared AnywhereCoroutine instance, so the returned Coroutine can only be
        // stopped through that instance.
        return AnywhereCoroutine.Instance.StartCoroutine(CanvasGroupCrossFadeAlphaCoroutine(cg, alpha, duration, onComplete));
    }

    public static IEnumerator CanvasGroupCrossFadeAlphaCoroutine(CanvasGroup cg, float alpha, float duration, UnityAction onComplete)
    {
        var startalpha = cg.alpha;
        // With a duration of 0 or less, the loop is skipped and the alpha jumps straight to the
        // target.
        for (float t = 0; t < duration; t += Time.smoothDeltaTime)
        {
            cg.alpha = Mathf.Lerp(startalpha, alpha, t / duration);
            yield return null;
        }

        // The loop stops at the first t that reaches duration, so this line sets the exact target
        // before onComplete runs.
        cg.alpha = alpha;
        onComplete?.Invoke();
    }

    public static float GetCardFitScale(this RectTransform rectTfm)
    {
        // Ratio of this rect's width to Card3D.cardWidth; a rect twice that width gives 2.
        return rectTfm.rect.width / Card3D.cardWidth;
    }

    public static IEnumerator SmoothSnapToTarget(this ScrollRect scrollRect, RectTransform target,
        AnimationCurve scrollCurve, float scrollDuration = 0.25f)
    {
        if (target == null)
        {
            yield break;
        }

        yield return null;

        scrollRect.StopMovement();
        var content = scrollRect.content;
        // This is the offset from the target to the content in the scroll rect's local space.
        // Subtracting the target's height and keeping the start x makes the move purely vertical.
        var targetPos =
            (Vector2) scrollRect.transform.InverseTransformPoint(content.position) -
            (Vector2) scrollRect.transform.InverseTransformPoint(target.position);
        var startPos = content.anchoredPosition;
        targetPos.y -= target.rect.height;
        targetPos.x = startPos.x;

        for (float t = 0; t < scrollDuration; t += Time.smoothDeltaTime)
        {
            content.anchoredPosition = Vector2.Lerp(startPos, targetPos, scrollCurve.Evaluate(t / scrollDuration));
            // Setting verticalNormalizedPosition from its clamped value pulls the content back
            // inside its scroll range whenever the lerp overshoots it.
            scrollRect.verticalNormalizedPosition =
                Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0, 1);
            yield return null;
        }

        content.anchoredPosition = targetPos;
        scrollRect.verticalNormalizedPosition =
            Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0, 1);
    }

    public static Coroutine SnapScrollToElement(this ScrollRect scrollRect, Transform element, float edgeOffset,
        MonoBehaviour coroutineRunner)
    {
        // Runs on coroutineRunner, so deactivating or destroying that runner's GameObject ends the
        // snap.
        return coroutineRunner.StartCoroutine(SnapScrollToElementCoroutine(scrollRect, element, edgeOffset));
    }

    private static IEnumerator SnapScrollToElementCoroutine(ScrollRect scrollRect, Transform element, float edgeOffset)
    {
        // Waits one frame so the layout has placed the element before its position is read.
        yield return null;
        if (element == null)
            yield break;

        scrollRect.StopMovement();
        var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform) scrollRect.transform;
        var view = viewport.rect;
        // An element that is not a RectTransform counts as a single point at its own origin.
        var elementRect = element is RectTransform rt ? rt.rect : new Rect(0, 0, 0, 0);
        var min = (Vector2) viewport.InverseTransformPoint(element.TransformPoint(elementRect.min));
        var max = (Vector2) viewport.InverseTransformPoint(element.TransformPoint(elementRect.max));
        // Moves the content just enough that the element sits inside the view, edgeOffset from its edges.
        var shift = Vector2.zero;
        if (scrollRect.vertical)
            shift.y = EdgeShift(min.y, max.y, view.yMin + edgeOffset, view.yMax - edgeOffset);
        if (scrollRect.horizontal)
            shift.x = EdgeShift(min.x, max.x, view.xMin + edgeOffset, view.xMax - edgeOffset);
        scrollRect.content.anchoredPosition += shift;
    }

    /// <summary>
    /// Returns the signed move that brings the element between viewMin and viewMax. With the view
    /// at 0 to 100, an element at 90 to 120 gives -20 and one at -10 to 20 gives 10. An element
    /// larger than the view is aligned by its max edge.
    /// </summary>
    private static float EdgeShift(float elementMin, float elementMax, float viewMin, float viewMax)
    {
        if (elementMax > viewMax)
            return viewMax - elementMax;
        return elementMin < viewMin ? viewMin - elementMin : 0f;
    }
}
