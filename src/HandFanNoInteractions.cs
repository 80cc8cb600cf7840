/*
 * Every handler is empty and CanDrag always returns false, so the DragDirection value of UP never
 * takes effect. The layout receives no drag start or stop, and the big card menu is never opened.
 */
using UnityEngine;

/// <summary>
/// Hand fan interactions that ignore all card input
/// </summary>
public class HandFanNoInteractions : IHandFanInteraction {

    public void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress) { }

    public void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress) { }

    public void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress) { }

    public void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling) { }

    public void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress) { }
    
	public void OnEnter(Card3D card, Vector2 touchPosScreen) { }
    
    public void OnExit(Card3D card, Vector2 touchPosScreen) { }

    public void OnCardAdded(Card3D card) { }
    public void OnCardAddedPostMoverAssignment(Card3D card) { }
    public void OnCardRemoved(Card3D card) { }
    public void SetCardDraggability(bool areCardsDraggable) { }
    public bool CanDrag(Card3D card) => false;
    public BaseCardDrag.AllowedDragDirection DragDirection => BaseCardDrag.AllowedDragDirection.UP;
}
