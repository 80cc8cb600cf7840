/*
 * Passes the EventSystem's begin-drag, drag and end-drag callbacks on to three UnityEvents set in
 * the inspector. Each event gets the pointer's screen position and its movement since the previous
 * event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UiDragEventBroadcaster : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// A concrete non-generic subclass, so the two-argument event can be serialized and wired up in
    /// the inspector.
    /// </summary>
    [System.Serializable]
    public class DragEvent : UnityEvent<Vector2, Vector2> { }

    [SerializeField]
    DragEvent OnDragStart;

    [SerializeField]
    DragEvent OnDragActive;

    [SerializeField]
    DragEvent OnDragEnd;

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragStart?.Invoke(eventData.position, eventData.delta);
    }

    public void OnDrag(PointerEventData eventData)
    {
        OnDragActive?.Invoke(eventData.position, eventData.delta);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDragEnd?.Invoke(eventData.position, eventData.delta);
    }
}
