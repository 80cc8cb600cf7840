/*
 * Tracks which cards sit in a carousel source slot and mirrors that state onto the slot's
 * on-screen object. CarouselSourceSlotInfo holds the addresses registered for a slot, a live list
 * of cards maintained through CardAdded and CardRemoved, and a view assigned later through
 * AssignSlot. Each add or remove pushes the running count into that view's SetCount.
 * CardSelectionCarouselSourceSlot shows the count badge only when more than one card is stacked
 * and the slot's scroll position is away from the carousel edges, and keeps prize cards' depth in
 * step with scrolling.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarouselSourceSlotInfo : ICardSelectionSourceSlot {
	public readonly List<CardAddress> CardAddresses = new List<CardAddress>();
	public readonly List<Card3D> CardsInSlot = new List<Card3D>();
	public CardSelectionCarouselSourceSlot CurrentSlot;
	/// <summary>
	/// In this code it changes only in CardAdded and CardRemoved, and it is the number the view's
	/// badge displays.
	/// </summary>
	public int NumCardsCurrentlyInSlot;
	public Card3D ReferenceCard { get; private set; }
	/// <summary>
	/// This reads the assigned view's own card list, not CardsInSlot. A null or destroyed view
	/// yields an empty sequence, so lookups return false when no view is assigned.
	/// </summary>
	public IEnumerable<Card3D> GetCardsInSlot => CurrentSlot ? CurrentSlot.CardsInSlot : Enumerable.Empty<Card3D>();
	public Card3D TopCardInSlot => CurrentSlot ? CurrentSlot.TopCard : null;

	public CarouselSourceSlotInfo(int slotArchetype, bool isValid) {
		SlotArchetype = slotArchetype;
		IsValid = isValid;
	}

	public bool IsValid { get; }
	public bool IsSelectable { get; private set; }
	public int SlotArchetype { get; }
	/// <summary>
	/// Capacity equals the number of addresses passed to RegisterCard.
	/// </summary>
	public int MaxCardsInSlot => CardAddresses.Count;

	private void AssociateSlotWithCard(Card3D card) {
		ReferenceCard = card;
	}

	private void ClearCardAssociation() {
		ReferenceCard = null;
	}

	public bool DoesSlotContainCardWithEID(string eid) {
		foreach (var c1 in GetCardsInSlot) {
			if (c1.entityID.Equals(eid)) {
				return true;
			}
		}

		return false;
	}

	public void AssignSlot(CardSelectionCarouselSourceSlot slot) {
		CurrentSlot = slot;
	}

	public void ResetSlotToUnusedState() {
		CurrentSlot = null;
		ClearCardAssociation();
	}

	public void RegisterCard(CardAddress slotAddress) {
		CardAddresses.Add(slotAddress);
	}

	//Events for card added/removed from this slot
	public void CardAdded(Card3D addedCard) {
		NumCardsCurrentlyInSlot++;
		CardsInSlot.Add(addedCard);
		UpdateSlotCount();
		// ReferenceCard is the first card added while none is held. It is cleared only when the
		// list empties, so removing that card while others remain leaves it in place.
		if (!ReferenceCard) AssociateSlotWithCard(addedCard);
	}

	public void CardRemoved(Card3D removedCard) {
		NumCardsCurrentlyInSlot--;
		CardsInSlot.Remove(removedCard);
		UpdateSlotCount();
		if (CardsInSlot.Count == 0) ClearCardAssociation();
	}

	//returns all cards in the container back to their source
	public void ReturnCardsToSlot() {
		foreach (var card in CardsInSlot) card.ReturnToOwner();
	}

	public void UpdateSlotCount() {
		// The count reaches the view only when a view is assigned. AssignSlot does not push it, so
		// UpdateSlotCount must be called after assigning to sync the badge.
		if (CurrentSlot) CurrentSlot.SetCount(NumCardsCurrentlyInSlot);
	}

	public bool IsSlotForCardArchetypeString(int archetypeID) {
		return SlotArchetype.Equals(archetypeID);
	}

	/// <summary>
	/// With darkenUnselectable false, card brightness is left untouched but drag arrows are still
	/// toggled.
	/// </summary>
	public void UpdateSelectability(bool isSelectable, bool darkenUnselectable = true) {
		IsSelectable = isSelectable;
		if (darkenUnselectable) {
			foreach (var card in CardsInSlot) {
				if (isSelectable) {
					card.view.ResetCardBrightness();
				} else {
					card.view.DarkenCard(MonoSingleton<MatchManager>.instance.paths.unselectableBrightness);
				}
			}
		}

		if (isSelectable) EnableTopCardDragArrow();
		else DisableSlotDragArrows();
	}

	public void EnableTopCardDragArrow() {
		var count = CardsInSlot.Count;
		if (count == 0) return;
		// The top card is the most recently added. With three cards, index 2 gets the forced
		// draggable highlight and indices 0 and 1 are switched off.
		var topCardIndex = count - 1;
		CardsInSlot[topCardIndex].view.SetForcedDraggableHighlight(true);
		CardsInSlot[topCardIndex].view.ClearHighlights();
		CardsInSlot[topCardIndex].view.AddDraggableHighlight();
		for (var i = 0; i < topCardIndex; i++) {
			CardsInSlot[i].view.SetForcedDraggableHighlight(false);
			CardsInSlot[i].view.SetHighlight(HighlightView.HighlightState.OFF);
		}
	}

	public void DisableSlotDragArrows() {
		for (var i = 0; i < CardsInSlot.Count; i++) {
			CardsInSlot[i].view.SetForcedDraggableHighlight(false);
			CardsInSlot[i].view.SetHighlight(HighlightView.HighlightState.OFF);
		}
	}
}

public class CardSelectionCarouselSourceSlot : CarouselSlotMover {
	[SerializeField] private float distanceOffEdgeToHideCount = 0.15f;
	[SerializeField] private AnimatedSetActive slotCountActiveSetter;
	[SerializeField] private TextMeshProUGUI slotCountText;
	[SerializeField] private Image optionalSlotShadow;
	/// <summary>
	/// These are cached so SetCount and ScrollPositionChanged can each judge badge visibility using
	/// the other's latest value.
	/// </summary>
	private int currCount;
	private float currPos;

	protected override void MoverStart(CardPositioner positioner) {
		base.MoverStart(positioner);
		//If there's a slot index awaiting the prize, 
		//queue up an event to posssibly toggle it here
		if (positioner.card.IsPrize) {
			// The toggle runs when the positioner's animation queue reaches this event, not
			// immediately.
			positioner.QueueAnimation(
				new CardAnimEventTrigger(
					TogglePrizeSlotIndex, true
				), this);
		}
	}

	public void SetCount(int count) {
		currCount = count;
		// A count of 0 or 1 hides the badge and returns before the text is updated.
		if (count <= 1) {
			slotCountActiveSetter.Hide();
			return;
		}

		// This only shows the badge and never hides it; hiding near the edges is left to
		// ScrollPositionChanged. The text is set even while the badge is hidden, so it is correct
		// when it appears.
		if (shouldCountBeVisible(currPos)) slotCountActiveSetter.Show();
		slotCountText.SetText(count.ToString());
	}

	public override void VisibilityChanged(bool isOn) {
		base.VisibilityChanged(isOn);
		if (optionalSlotShadow) optionalSlotShadow.enabled = isOn;
	}

	//Progress is 0-1 representing the slot's "focus state" in the carousel, where 0 is at the bottom of the scroll, and 1 at the top
	public override void ScrollPositionChanged(float newValue) {
		currPos = newValue;
		base.ScrollPositionChanged(newValue);
		if (shouldCountBeVisible(newValue)) {
			// The activeSelf checks keep Show and Hide from being called on every scroll update.
			if (!slotCountActiveSetter.gameObject.activeSelf) slotCountActiveSetter.Show();
		} else {
			if (slotCountActiveSetter.gameObject.activeSelf) slotCountActiveSetter.Hide();
		}

		if (TopCard && TopCard.IsPrize)
			TopCard.view.UpdatePrizeSlotDepthOnScroll(newValue);
	}

	private bool shouldCountBeVisible(float pos) {
		// With the default 0.15, the badge is visible only for a position strictly between 0.15
		// and 0.85 and a count of at least 2. For example, a position of 0.5 with 3 cards is true,
		// and 0.9 is false.
		return currCount > 1 && pos > distanceOffEdgeToHideCount && pos < 1f - distanceOffEdgeToHideCount;
	}

	protected override void TogglePrizeSlotIndex(CardPositioner positioner) {
		base.TogglePrizeSlotIndex(positioner);
		// Applies the cached scroll position at once, so a prize card's depth matches the carousel
		// before the next scroll change.
		positioner.card.view.UpdatePrizeSlotDepthOnScroll(currPos);
	}
}
