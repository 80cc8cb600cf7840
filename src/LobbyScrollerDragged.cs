/*
 * Clears the lobby button selection by passing null to FrontEndMenuManager whenever a drag on this
 * object ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class LobbyScrollerDragged : MonoBehaviour, IEndDragHandler
{
    public void OnEndDrag(PointerEventData eventData)
    {
        FrontEndMenuManager.instance.UpdateLobbyButtonSelection(null);
    }
}
