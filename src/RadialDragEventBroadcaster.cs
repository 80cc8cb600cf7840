/*
 * Turns pointer drags into signed rotation angles around a pivot RectTransform. Each pointer
 * position is converted into the pivot's local space and normalized to a direction. The rotation
 * between consecutive directions is reported on every drag step, and the final step's angle is
 * reported again when the drag ends.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A utility component to convert mouse drag events into float change events
/// centered on a chosen rect
/// </summary>
public class RadialDragEventBroadcaster : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

    [System.Serializable]
    public class RadialDragEvent : UnityEvent<float> { }

    [System.Serializable]
    public class DragStartEvent : UnityEvent { }

    [SerializeField]
    private RectTransform       pivot;

    [SerializeField]
    private DragStartEvent      OnDragStart;
    [SerializeField]
    private RadialDragEvent     OnDragActive;
    [SerializeField]
    private RadialDragEvent     OnDragEnd;

    private Vector2             prevVector;
    private Vector2             currVector;
    private float               lastAngleChange;

    public void OnBeginDrag( PointerEventData eventData )
    {
        if(OnDragStart != null)
            OnDragStart.Invoke();
        // Seeds the previous direction so the first OnDrag measures from where the press began.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pivot, eventData.position, eventData.pressEventCamera, out prevVector);
        prevVector.Normalize();
    }

    public void OnDrag( PointerEventData eventData )
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pivot, eventData.position, eventData.pressEventCamera, out currVector);
        currVector.Normalize();
        Quaternion rot = Quaternion.FromToRotation(prevVector, currVector);
        Vector3 angles = rot.eulerAngles;
        // eulerAngles.z lies in 0–360, so values above 180 are mapped to negatives; a 350 degree
        // result becomes -10, giving a signed change in either direction.
        if (angles.z > 180.0f) angles.z -= 360.0f;
        float angleChange = angles.z;
        lastAngleChange = angleChange;
        // Advancing the reference each step makes every reported angle incremental rather than
        // cumulative since drag start.
        prevVector = currVector;
        if(OnDragActive != null)
            OnDragActive.Invoke(angleChange);
    }

    /// <summary>
    /// Reports only the last single-step change, not the total rotation over the whole drag.
    /// </summary>
    public void OnEndDrag( PointerEventData eventData )
    {
        if(OnDragEnd != null)
            OnDragEnd.Invoke(lastAngleChange);
    }
}
