/*
 * Converts world positions into normalized content and viewport coordinates through the serialized
 * UI camera, and can move the content's pivot without moving the content on screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectNormalizedPositionHelper : MonoBehaviour
{
    [SerializeField] private Camera uiCam;
    private ScrollRect scroller;

    private void Awake()
    {
        scroller = GetComponent<ScrollRect>();
    }

    public void SetContentPivot(Vector2 pivot)
    {
        Vector2 size = scroller.content.rect.size;
        Vector2 deltaPivot = scroller.content.pivot - pivot;
        // Subtracting this offset keeps the content in place: for content 1000 tall, moving pivot
        // y from 1 to 0 lowers localPosition by 1000.
        Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        scroller.content.pivot = pivot;
        scroller.content.localPosition -= deltaPosition;
    }

    public Vector2 NormalizedViewportPos(Vector3 worldPos)
    {
        // Converts world to screen through uiCam, then to viewport local space, then to unclamped
        // 0-1, so points outside the viewport give values below 0 or above 1.
        var screenPos = (Vector2) uiCam.WorldToScreenPoint(worldPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(scroller.viewport, screenPos, uiCam, out var localPos);
        return scroller.viewport.rect.PointToNormalizedUnclamped(localPos);
    }

    public Vector2 NormalizedContentPos(Vector3 worldPos)
    {
        var screenPos = (Vector2) uiCam.WorldToScreenPoint(worldPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(scroller.content, screenPos, uiCam, out var localPos);
        return scroller.content.rect.PointToNormalizedUnclamped(localPos);
    }
}
