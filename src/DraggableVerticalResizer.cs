// The game's own UI: a drag handle that resizes a panel vertically by moving its top anchor within a boundary.
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableVerticalResizer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] protected RectTransform resizedRect;
    [SerializeField] protected RectTransform boundaryRect;
    [SerializeField, Range(0f, 1f)] private float minHeight = 0f;
    [SerializeField, Range(0f, 1f)] private float maxHeight = 1f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragStart(eventData);
    }

    /// <summary>
    /// Moves the top anchor by the drag distance as a fraction of the boundary's height.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        float height = boundaryRect.rect.height;
        if (height > 0f)
        {
            UpdateSize(resizedRect.anchorMax.y + eventData.delta.y / height);
        }
        OnDragging(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDragEnd(eventData);
    }

    /// <summary>
    /// Sets the top anchor, a fraction of the boundary's height, kept within the allowed range.
    /// </summary>
    protected void UpdateSize(float normalizedTop)
    {
        Vector2 anchorMax = resizedRect.anchorMax;
        anchorMax.y = Mathf.Clamp(normalizedTop, minHeight, maxHeight);
        resizedRect.anchorMax = anchorMax;
    }

    protected virtual void OnDragStart(PointerEventData eventData)
    {
    }

    protected virtual void OnDragging(PointerEventData eventData)
    {
    }

    protected virtual void OnDragEnd(PointerEventData eventData)
    {
    }
}
