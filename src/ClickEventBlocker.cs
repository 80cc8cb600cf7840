/*
 * Consumes pointer down, up and click events with empty handlers, so Unity's event system stops at
 * this object instead of reaching parent handlers.
 */
using UnityEngine.EventSystems;

public class ClickEventBlocker : UnityEngine.MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public void OnPointerDown(PointerEventData eventData) { }
    public void OnPointerUp(PointerEventData eventData) { }
    public void OnPointerClick(PointerEventData eventData) { }
}
