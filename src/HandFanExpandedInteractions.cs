/*
 * Handles touch input for the expanded hand fan. A press starts a tracked drag in
 * CardPickupHandler, which uses CanDragCard to decide whether an upward drag past 50 units picks
 * the card up; drags that do not pick a card up instead scroll the layout through DragVelocity. A
 * release either drops the card or just clears it, and then raises the hand again. A tap either
 * sends the card to the selection destination in landscape matches or opens and closes the big
 * card view, with a slot animation when the card sits in a hand slot.
 */
using LANNOLIX.Coroutines;
using UnityEngine;

public class HandFanExpandedInteractions : IHandFanInteraction, ICardInteraction, IDragStatusProvider
{
	private ICardInspectionOverlay bigCardMenu;

	private CardDrag dragMover;

	/// <summary>
	/// The constructor and OnNonPickupDrag use the literal 50f, which has the same value.
	/// </summary>
	private const float dragThreshold = 50f;

	private HandController handController;

	private HandLayoutAsset layout;

	private CardPickupHandler pickupHandler;

	private Coroutine slotAnim;

	/// <summary>
	/// Set by RecallDraggedCards after it runs the release logic itself, so that the real touch
	/// release that follows is swallowed instead of handled twice.
	/// </summary>
	private bool ignoreNextRelease;

	private bool enforceHorizontalDragThreshold;

	private bool allowTapInMotion = true;

	private float dragSensitivity = 1f;

	protected bool areCardsDraggable = true;

	public HandFanExpandedInteractions(HandController handController, HandLayoutAsset layout, CardDrag dragMover, ICardInspectionOverlay bigCardMenu, bool allowTapInMotion, float dragSpeedMultiplier, bool enforceHorizontalDragThreshold)
	{
		dragSensitivity = dragSpeedMultiplier;
		this.layout = layout;
		this.dragMover = dragMover;
		this.bigCardMenu = bigCardMenu;
		this.allowTapInMotion = allowTapInMotion;
		this.handController = handController;
		this.enforceHorizontalDragThreshold = enforceHorizontalDragThreshold;
		// Pickup only happens for an upward drag past 50 units that CanDragCard allows; a failed
		// pickup shakes the card. The two callbacks handle a successful pickup and a drag that is
		// not a pickup.
		pickupHandler = new CardPickupHandler(dragMover, BaseCardDrag.AllowedDragDirection.UP, 50f, CanDragCard, shakeCardOnPickupFailure: true, OnCardPickedUp, OnNonPickupDrag);
	}

	public bool CanInteract(TouchInfo info)
	{
		return true;
	}

	public bool CanDrag(Card3D card)
	{
		return pickupHandler.CanDrag(card);
	}

	public BaseCardDrag.AllowedDragDirection DragDirection => pickupHandler.DragDirection;

	public void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		// Without a drag mover no drag can start, so the press just plays the mover's
		// invalid-selection feedback if the mover supports it.
		if (dragMover == null)
		{
			if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger cardInteractionAnimationTrigger)
			{
				cardInteractionAnimationTrigger.InvalidSelection(card);
			}
			return;
		}
		pickupHandler.StartNewDrag(card, touchPosScreen);
		layout.OnDragStart(handController);
	}

	protected virtual bool CanDragCard(Card3D card)
	{
		// A card can be dragged only if dragging is enabled, it has actions, the hand isn't locked,
		// and tutorial input blocking allows it (a focused card without blockDrag is still allowed).
		// On the local turn, dragging also stops once end turn has been pressed.
		if (areCardsDraggable && card.hasPossibleActions && (!FTUEMatchManager.Instance.blockInputs || (card.cardFocused && !card.blockDrag)) && !handController.preventDragPickup)
		{
			if (MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.LocalTurn)
			{
				return !MonoSingleton<MatchManager>.instance.endTurnPressed;
			}
			return true;
		}
		return false;
	}

	public void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		// Drag input is ignored while the card is still animating, and only the card the pickup
		// handler is tracking is forwarded.
		if (card.positioner.isAnimating)
		{
			return;
		}
		if (dragMover == null)
		{
			return;
		}
		if (card == pickupHandler.TrackedCard)
		{
			pickupHandler.HandleDrag(card, touchPosScreen);
		}
	}

	private void OnCardPickedUp(Card3D card)
	{
		// On a successful pickup the fan is lowered out of the way and any open big card view is
		// closed.
		layout.LowerHand();
		if (bigCardMenu != null && bigCardMenu.IsOpen())
		{
			bigCardMenu.Close();
		}
	}

	private void OnNonPickupDrag(Vector2 frameDragVector, Vector2 totalDragVector)
	{
		// A mostly horizontal drag past 50 units is taken as a scroll, so pickup stays blocked
		// until the finger lifts when this option is on.
		if (enforceHorizontalDragThreshold && Mathf.Abs(totalDragVector.x) > Mathf.Abs(totalDragVector.y) && Mathf.Abs(totalDragVector.x) > 50f)
		{
			pickupHandler.BlockPickupUntilNextRelease();
		}
		// Any horizontal travel past 50 units in either direction also un-presses the tracked card
		// visually.
		if (totalDragVector.x < -50f || totalDragVector.x > 50f)
		{
			if (pickupHandler.TrackedCard != null && pickupHandler.TrackedCard.positioner.CurrentMover is ICardInteractionAnimationTrigger cardInteractionAnimationTrigger)
			{
				cardInteractionAnimationTrigger.CardUnPressed(pickupHandler.TrackedCard);
			}
		}
		// Scroll speed is the frame's horizontal movement as a fraction of screen width, with the
		// sign flipped: with sensitivity 1, a 20 px move right on a 1000 px screen gives -0.02.
		layout.DragVelocity = (0f - dragSensitivity * frameDragVector.x) / Screen.width;
	}

	public void RecallDraggedCards(bool isInstant = false)
	{
		Card3D trackedCard = pickupHandler.TrackedCard;
		pickupHandler.RecallDrag(isInstant);
		// The recalled card is released here with drop handling turned off, and the flag set next
		// makes the release from the touch itself be ignored.
		OnCardRelease(trackedCard, Vector2.zero, isAltPress: false, prohibitDropHandling: true);
		ignoreNextRelease = true;
	}

	public void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
	}

	public void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
	{
		if (ignoreNextRelease)
		{
			ignoreNextRelease = false;
			return;
		}
		// A normal release lets the handler resolve the drop; a prohibited one only forgets the
		// touched card. In both cases the layout leaves drag mode and the hand is raised.
		if (!prohibitDropHandling)
		{
			pickupHandler.HandleDrop(card);
		}
		else
		{
			pickupHandler.ClearTouchedCard();
		}
		layout.OnDragStop();
		layout.RaiseHand();
	}

	public void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		if (!allowTapInMotion && card.positioner.isAnimating)
		{
			return;
		}
		if (card.IsDamage || card.playerID != PlayerID.LOCAL)
		{
			return;
		}
		MatchManager instance = MonoSingleton<MatchManager>.instance;
		// While a menu that does not allow inspection is open, taps are ignored, unless the big
		// card view itself is already open.
		if (instance.MenuNavigation.IsAnyMenuOpen() && !instance.MenuNavigation.CurrentMenu.AllowBigCardInspection && (bigCardMenu == null || !bigCardMenu.IsOpen()))
		{
			return;
		}
		// In landscape, a plain tap sends the card to the selection destination when the bridge
		// accepts it; an alt press goes to inspection instead.
		if (!isAltPress && MonoSingleton<MatchManager>.instance.IsLandscapeMatch && handController.SelectionBridge != null)
		{
			if (handController.SelectionBridge.CanCardBeSentToDestination(card))
			{
				handController.SelectionBridge.SendCardToSelectionDestination(card);
			}
		}
		else
		{
			if (bigCardMenu == null)
			{
				return;
			}
			// Tapping the card already shown closes the view, so a tap toggles inspection.
			if (bigCardMenu.IsShowingCard(card))
			{
				bigCardMenu.Close();
				return;
			}
			if (FTUEMatchManager.Instance.blockInspection)
			{
				return;
			}
			// Any earlier slot animation is stopped so that only one selection animation runs at a
			// time.
			if (slotAnim != null)
			{
				AnywhereCoroutine.Instance.unmanaged.StopCoroutine(slotAnim);
			}
			// The slot animation and anchoring to the slot's parent happen only for a resting card
			// in a hand slot; other cards get the plain view.
			if (card.positioner.CurrentMover is HandCardSlot && !card.positioner.isAnimating)
			{
				Transform parent = card.positioner.transform.parent;
				slotAnim = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardPresetAnimations.SelectHandSlot(parent, card));
				bigCardMenu.Show(card, parent);
			}
			else
			{
				bigCardMenu.Show(card);
			}
		}
	}

	public void OnEnter(Card3D card, Vector2 touchPosScreen)
	{
		layout.StartCardHoverFeedback(card);
	}

	public void OnExit(Card3D card, Vector2 touchPosScreen)
	{
		layout.EndCardHoverFeedback(card);
	}

	public void OnCardAdded(Card3D card)
	{
	}

	public void OnCardAddedPostMoverAssignment(Card3D card)
	{
	}

	public void OnCardRemoved(Card3D card)
	{
	}

	public void SetCardDraggability(bool areCardsDraggable)
	{
		this.areCardsDraggable = areCardsDraggable;
	}
}
