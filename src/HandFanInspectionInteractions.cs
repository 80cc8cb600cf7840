/*
 * Handles a hand that can only be browsed and inspected. Cards are never dragged out. A horizontal
 * drag that starts on a card scrolls the layout through DragVelocity, and a tap on one of the
 * player's own cards toggles the big card menu. Drag start and stop are sent to the layout so that
 * its scroll coroutine runs on dragRoutineRunner.
 */
using LANNOLIX.Coroutines;
using UnityEngine;

public class HandFanInspectionInteractions : IHandFanInteraction {

    private BigCardMenu bigCardMenu;

    private MonoBehaviour dragRoutineRunner;

    private HandLayoutAsset layout;

    private Card3D touchedCard;

    private DraggingDir currentDir;
    
    public bool CanDrag(Card3D card) => false;
    public BaseCardDrag.AllowedDragDirection DragDirection => BaseCardDrag.AllowedDragDirection.UP;

    private Vector2 lastDragPos = Vector3.zero;

    public HandFanInspectionInteractions(MonoBehaviour dragRoutineRunner, HandLayoutAsset layout, BigCardMenu bigCardMenu) {
        this.dragRoutineRunner = dragRoutineRunner;
        this.layout = layout;
        this.bigCardMenu = bigCardMenu;
    }

    public void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        lastDragPos = touchPosScreen;
        touchedCard = card;
        layout.OnDragStart(dragRoutineRunner);
    }

    public void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        if (card == touchedCard) {
            // The velocity is the screen-width fraction moved since the last event, positive when
            // the finger moves left.
            layout.DragVelocity = (lastDragPos.x - touchPosScreen.x) / Screen.width;
            lastDragPos = touchPosScreen;
        }
    }

    public void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
	}
    
    public void OnEnter(Card3D card, Vector2 touchPosScreen) { }
    
    public void OnExit(Card3D card, Vector2 touchPosScreen) { }

    /// <summary>
    /// The layout is told the drag stopped even when the released card is not the tracked one.
    /// </summary>
    public void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false) {
        if (card == touchedCard) {
            touchedCard = null;
        }

        layout.OnDragStop();
    }

    public void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        if (card.cardInfo.isMyCard == false) return;
        
        if (bigCardMenu.IsShowingCard(card)) {
            bigCardMenu.Close();
        } else {
	        
			// Stopping the previous selection animation keeps two of them from driving slot
			// transforms at once.
			if (slotAnim != null) {
		        AnywhereCoroutine.Instance.StopCoroutine(slotAnim);
	        }
			Transform slot = card.positioner.transform.parent;
			slotAnim = AnywhereCoroutine.Instance.StartCoroutine(CardPresetAnimations.SelectHandSlot(slot, card));
	        
            bigCardMenu.Show(card, slot);
        }
    }

	private Coroutine slotAnim;
	public void OnCardAdded(Card3D card) { }
    public void OnCardAddedPostMoverAssignment(Card3D card) { }
    public void OnCardRemoved(Card3D card) { }
    public void SetCardDraggability(bool areCardsDraggable) { }
}
