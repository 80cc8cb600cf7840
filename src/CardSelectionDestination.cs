/*
 * Collects the cards chosen for an entity selection into fixed slots and acts as their owner and
 * drop target. Setup creates one slot per allowed card, summed over all selection groups, and
 * gives each group a contiguous run of them through a SelectionGroupStatus. CanGainCard, GetMover
 * and the gain and loss callbacks then keep a filled count and each group's held cards in step.
 * Subclasses provide the slot layout and scrolling, while input goes to the pickup handler, the
 * overlay and the highlight image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Audio.API;
using UnityEngine;

public abstract class CardSelectionDestination : SelectionCardOwner, ICardDropTarget
{
	[SerializeField] private float dropScaleFactor = .65f;
	[SerializeField] private BaseCardDrag.AllowedDragDirection allowedDragDirection = BaseCardDrag.AllowedDragDirection.UP;
	[SerializeField][Range(0, 1)] private float targetAlpha = .5f;
	[SerializeField] private UnityEngine.UI.Image hoverHighlight;


	private BaseCardDrag dragMover;
	private ICardSelectionBridge selectionUI;
	private EntitySelectionOverlay reportingMenu;

	/// <summary>
	/// Sum of every group's maxAmount. It is also the number of slots Setup asks for and the bound
	/// of the slot index scans.
	/// </summary>
	private int maxNumSlots;
	/// <summary>
	/// Raised on each gained card and lowered on each lost one; once it reaches maxNumSlots,
	/// CanGainCard and CanReceiveDrop refuse further cards.
	/// </summary>
	private int totalNumSlotsFilled = 0;
	private bool exclusiveGroupings;

	private List<MatchLogic.SelectionGroup> selectionGroups;
	protected List<CardSelectionDestinationSlot> createdSlots = new List<CardSelectionDestinationSlot>();
	private List<SelectionGroupStatus> groupStatusList = new List<SelectionGroupStatus>();

	protected abstract List<CardSelectionDestinationSlot> CreateSlots(int numSlots);
	public abstract void StopAllAutoScrolling();
	protected abstract void ForceUpdateLayout();
	protected abstract void AutoScrollToNextEmptySlot();
	protected abstract void SetScrollVelocity(float velocity);
	protected abstract void EnableScrolling();
	protected abstract void DisableScrolling();

	public void Setup(EntitySelectionOverlay menu, BaseCardDrag dragger, ICardSelectionBridge selectionUI, MatchLogic.EntitySelection selection, BaseCardDrag.AllowedDragDirection pickupDirection)
	{
		SetPickupHandler(dragger, pickupDirection);

		selectionGroups = selection.selectionGroups;
		exclusiveGroupings = ((MatchLogic.EntitySelectionSettings)selection.variableSelectionSettings).exclusiveGroupings;
		reportingMenu = menu;
		this.selectionUI = selectionUI;
		dragMover = dragger;

		// For groups with maxAmount 2 and 3 this gives 5 slots.
		maxNumSlots = selectionGroups.Sum(slot => slot.maxAmount);
		totalNumSlotsFilled = 0;
		allowedDragDirection = pickupDirection;

		// CreateSlots must return at least maxNumSlots slots, because DistributeSlotsToGroups
		// takes index ranges from this list and GetRange throws when a range runs past its end.
		createdSlots = CreateSlots(maxNumSlots);
		reportingMenu.RegisterCardStacksWithOverlay(createdSlots.Select(slot => slot.GetMover()).ToList());

		// groupStatusList is only emptied by Cleanup, so Cleanup has to run before another Setup
		// or the old group statuses stay in the list.
		DistributeSlotsToGroups(createdSlots, selectionGroups);

		// Runs after DistributeSlotsToGroups so that the top and bottom labels replace the group
		// labels on the two end slots.
		if (selection.rightToLeftPlacement)
		{
			LabelOrderedSlots(createdSlots);
		}

		ForceUpdateLayout();
		hoverHighlight.SetAlpha(0);
	}

	private void DistributeSlotsToGroups(List<CardSelectionDestinationSlot> allSlots, List<MatchLogic.SelectionGroup> groups)
	{
		// Start index of the next group's range; with maxAmount 2 then 3, the first group gets
		// slots 0-1 and the second gets slots 2-4.
		int queue = 0;
		// With a single group the slots get no category label.
		bool onlyOneGroup = (groups.Count == 1);
		foreach (MatchLogic.SelectionGroup group in groups)
		{
			SelectionGroupStatus status = new SelectionGroupStatus(group);
			groupStatusList.Add(status);
			string groupTypeName = "";

			if (!onlyOneGroup)
			{
				// Both item formats share one label, and any unlisted format gets the generic card
				// label.
				switch(group.groupingFormat)
                {
					case CardFormat.DALDEDOR:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("selected_category_daldedor");
						break;
					case CardFormat.ENERGY_BASIC:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_energy_attribs_basic");
						break;
					case CardFormat.ENERGY_SPECIAL:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_energy_attribs_special");
						break;
					case CardFormat.TRAINER_ITEM:
					case CardFormat.TRAINER_TRAITEMSTADIUM:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_trainer_type_item");
						break;
					case CardFormat.TRAINER_STADIUM:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_trainer_type_stadium");
						break;
					case CardFormat.TRAINER_SUPPORTER:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_trainer_type_supporter");
						break;
					case CardFormat.TRAINER_TOOL:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ui_filters_trainer_type_tool");
						break;
					default:
						groupTypeName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("card_single");
						break;
				}
			}

			status.AllocateSlotsToGroup(allSlots.GetRange(queue, group.maxAmount), groupTypeName);
			queue += group.maxAmount;
		}
	}

	private void LabelOrderedSlots(List<CardSelectionDestinationSlot> allSlots)
	{
		int numSlots = allSlots.Count;
		if (numSlots <= 1)
			return;

		allSlots[0].Setup(LANNOLIX.Localization.LocalizationManager.Instance.GetString("reorder_slot_top"));
		allSlots[numSlots - 1].Setup(LANNOLIX.Localization.LocalizationManager.Instance.GetString("reorder_slot_bottom"));
	}

	public void Cleanup()
	{
		// Each group hands its held cards to the match's waiting owner before the list is emptied.
		foreach (SelectionGroupStatus group in groupStatusList)
		{
			group.Cleanup();
		}
		groupStatusList.Clear();
	}

	public override bool CanGainCard(Card3D card)
	{
		// Prevent going over the total limit
		if (totalNumSlotsFilled >= maxNumSlots)
		{
			return false;
		}

		// Restrict to only one group's worth of cards
		if (exclusiveGroupings)
		{
			// Whichever group holds a card decides alone, even when it comes later in the list; if
			// no group holds one, the card is accepted when any group would take it. With A empty
			// and B holding a card, a card valid only for A is refused.
			bool canAcceptNewGroups = false;
			foreach (SelectionGroupStatus group in groupStatusList)
			{
				if (group.HasAtLeastOneCard()) //Only the current group for the first card
				{
					return group.CanAcceptCard(card);
				}
				else
				{
					if (!canAcceptNewGroups) //Evaluate the card for all the other groups until one works (saves evals)
					{
						canAcceptNewGroups = group.CanAcceptCard(card);
					}
				}
			}
			return canAcceptNewGroups;
		}
		else
		{
			// Without exclusivity the card only needs a group with room whose valid options
			// include its address.
			return groupStatusList.Any(status => status.CanAcceptCard(card));
		}
	}


	protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop = false)
	{
		data.card.view.SetForcedDraggableHighlight(false);
		totalNumSlotsFilled++;
		data.card.SetHighlight(HighlightView.HighlightState.OFF);
		// The card is filed under the first group that still accepts it; when none does, the count
		// is raised anyway and no group records the card.
		SelectionGroupStatus group = groupStatusList.FirstOrDefault(group => group.CanAcceptCard(data.card));
		if (group != null)
		{
			group.AddCard(data.card);
			selectionUI.RefreshSourceValidity();
		}
	}

	protected override void ProcessCardLostResult(OwnerData data, bool droppingCard = false, bool reveal = false)
	{
		totalNumSlotsFilled--;
		// Finds the holding group through HasCard; RemoveCard then packs that group's remaining
		// cards into its first slots.
		SelectionGroupStatus group = groupStatusList.FirstOrDefault(status => status.HasCard(data.card));
		group.RemoveCard(data.card);
		reportingMenu.RemoveSelection(data.card);
	}

	public override void AfterGainOwnershipMoverAssignment(OwnerData data)
	{
		base.AfterGainOwnershipMoverAssignment(data);
		reportingMenu.AddSelection(data.card);
		MatchAudioCollection.instance.Play(MatchAudioCollection.instance.deckSearchHandToSlot);

		//Auto-scroll the card into place
		if (groupStatusList.Count == 1 && !data.fromServerOperation)
		{
			AutoScrollToNextEmptySlot();
		}
	}

	private bool IsNextOpenSlotOffscreen()
	{
		return (GetFirstEmptySlot() is CardRectTransformMover) ? true : false;
	}

	/// <summary>
	/// Scans from cardSearchStartIndex for the first filled slot, clears its positioner history and
	/// points it at the empty slot's mover. Returns that slot's index, or -1 when no slot is
	/// filled.
	/// </summary>
	private int MoveFirstCardPastIndexIntoThisNonemptySlot(int emptySlotIndex, int cardSearchStartIndex)
	{
		for (int i = cardSearchStartIndex; i < maxNumSlots; i++)
		{
			if (createdSlots[i].IsSlotFilled)
			{
				CardPositioner cardPos = createdSlots[i].GetComponentInChildren<CardPositioner>();
				cardPos.ClearHistory();
				cardPos.SetMover(createdSlots[emptySlotIndex].GetMover());

				return i;
			}
		}
		return -1;
	}

	protected int FindFirstEmptySlot(int startIndex = 0)
	{
		// Index of the first slot whose mover holds no card, or -1 when all are filled.
		return createdSlots.FindIndex(slot => slot.IsSlotFilled == false);
	}

	private int FindLastFilledSlot()
	{
		return createdSlots.FindLastIndex(slot => slot.IsSlotFilled == true);
	}

	public override CardMover GetMover(Card3D card3D)
	{
		// A card already sitting in one of the slots keeps that slot's mover.
		int existingIndex = FindMoverForCard(card3D);
		if (existingIndex < 0) // New card coming in, not assigning existing mover again
		{
			// A new card gets the next empty slot of the first group that accepts it; First throws
			// InvalidOperationException when no group accepts.
			CardSelectionDestinationSlot mover = groupStatusList.First(group => group.CanAcceptCard(card3D)).GetNextEmptySlot();
			return mover.GetMover();
		}

		return createdSlots[existingIndex].GetMover();
	}

	private int FindMoverForCard(Card3D card)
	{
		for (int i = 0; i < maxNumSlots; i++)
		{
			if ((UnityEngine.Object)card.positioner.CurrentMover == createdSlots[i])
				return i;
		}

		return -1;
	}

	public CardMover GetFirstEmptySlot()
	{
		int firstEmptyIndex = FindFirstEmptySlot();
		if (firstEmptyIndex >= 0)
		{
			return createdSlots[firstEmptyIndex].GetMover();
		}

		return null;
	}

	public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		if (FTUEMatchManager.Instance.blockInputs || isAltPress)
		{
			return;
		}

		pickupHandler.StartNewDrag(card, touchPosScreen);
	}

	public override void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		if (isAltPress || card.positioner.isAnimating)
		{
			return;
		}

		// A drag cancels any auto-scroll in progress before the pickup handler moves the card.
		StopAllAutoScrolling();

		pickupHandler.HandleDrag(card, touchPosScreen);
	}

	protected override bool IsPickupAllowed(Card3D card)
	{
		return true;
	}

	protected override void OnCardPickup(Card3D card)
	{
		MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
		// Scrolling stays off while a card is held; OnCardRelease turns it back on.
		DisableScrolling();
	}

	protected override void OnNonPickupDrag(Vector2 dragFrameDelta, Vector2 totalDragVector)
	{
		// A mostly horizontal drag of more than 50 along x while pickup is pending counts as a
		// scroll. A total drag of (60, 20) blocks pickup until release; (40, 10) does not.
		if (pickupHandler.CurrentPickupState == CardPickupHandler.CardPickupState.PENDING &&
			Mathf.Abs(totalDragVector.x) > Mathf.Abs(totalDragVector.y) &&
			Mathf.Abs(totalDragVector.x) > 50)
		{
			pickupHandler.BlockPickupUntilNextRelease();
		}

		// The frame's x movement as a fraction of screen width, reversed: 19.2 to the right on a
		// 1920-wide screen gives -0.01.
		SetScrollVelocity(-dragFrameDelta.x / Screen.width);
	}

	public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
	{
		if (isAltPress)
		{
			return;
		}

		// With drop handling prohibited, the touched card is only cleared; scrolling is re-enabled
		// either way.
		if (!prohibitDropHandling)
		{
			pickupHandler.HandleDrop(card);
		}
		else
		{
			pickupHandler.ClearTouchedCard();
		}

		EnableScrolling();
	}


	public override void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		if (card.positioner.isAnimating)
		{
			return;
		}

		var animator = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
		if (animator != null) animator.CardUnPressed(card);

		// In landscape, a normal tap returns the card to the selection source and an alternate tap
		// inspects it; otherwise every tap inspects. Private cards get invalid-selection feedback
		// instead of inspection.
		if (MonoSingleton<MatchManager>.instance.IsLandscapeMatch)
		{
			if (!isAltPress)
			{
				selectionUI.ReturnCardToSelectionSource(card);
			}
			else
			{
				if (card.IsPrivate)
				{
					animator?.InvalidSelection(card);
                }
                else
                {
					reportingMenu.cardInspectionMenu.Show(card);
				}
			}
		}
		else
		{
			if (card.IsPrivate)
			{
				animator?.InvalidSelection(card);
            }
            else
            {
				reportingMenu.cardInspectionMenu.Show(card);
            }
		}
	}

	public void OnHoverEnter(Card3D card)
	{
		// The highlight only appears for cards whose last mover was a pile selection source or a
		// hand slot.
		if (card.positioner.LastMoverType == MoverType.PileSelectionSource || card.positioner.LastMoverType == MoverType.HandSlot || card.positioner.LastMoverType == MoverType.ReparentHandSlot)
		{
			hoverHighlight.SetAlpha(targetAlpha);
			hoverHighlight.CrossFadeAlpha(targetAlpha, .1f, false);
		}
	}

	public void OnHoverExit(Card3D card)
	{
		hoverHighlight.CrossFadeAlpha(0, .1f, false);
	}

	private void OnEnable()
	{
		hoverHighlight.SetAlpha(0);
	}

	public bool CanReceiveDrop(Card3D card)
	{
		if (totalNumSlotsFilled >= maxNumSlots)
		{
			return false;
		}

		// A card held by any selection destination cannot be dropped here again.
		if (card.owner is CardSelectionDestination)
		{
			return false;
		}

		return CanGainCard(card);
	}

	public bool OnReceiveDrop(Card3D card)
	{
		if (!CanReceiveDrop(card))
		{
			return false;
		}

		card.SetOwnership(this);
		return true;
	}

	public float GetDropScaleFactor() { return dropScaleFactor; }

	public override UnityEngine.Vector3 PreferredCardScale(Card3D card)
	{
		// The first slot's mover sets the scale for every card; no slots, or a zero factor, give
		// 1.
		float fitScale = createdSlots.Count > 0 ? ((CardUIMover)createdSlots[0].GetMover()).GetCurrentScaleFactor() : 1f;
		if (fitScale == 0)
		{
			fitScale = 1;
		}

		return new Vector3(fitScale, fitScale, fitScale);
	}

	public void RecallDrag()
	{
		pickupHandler.RecallDrag();
	}
}

/// <summary>
/// Tracks one selection group: the slots allocated to it, the cards it holds, and its min and max
/// limits.
/// </summary>
public class SelectionGroupStatus
{
	public MatchLogic.SelectionGroup Group { get; private set; }
	/// <summary>
	/// Null until AllocateSlotsToGroup runs, so CanAcceptCard and GetNextEmptySlot need that call
	/// first.
	/// </summary>
	public List<CardSelectionDestinationSlot> SpawnedSlots;
	private List<Card3D> heldCards = new List<Card3D>();

	public SelectionGroupStatus(MatchLogic.SelectionGroup group)
	{
		Group = group;
	}

	public void AllocateSlotsToGroup(List<CardSelectionDestinationSlot> slots, string groupName)
	{
		SpawnedSlots = slots;
		foreach (CardSelectionDestinationSlot slot in slots)
		{
			slot.Setup(groupName);
		}
	}

	public bool IsGroupSatisfied()
	{
		// With min 1 and max 3, zero cards is unsatisfied and two cards is satisfied.
		int size = heldCards.Count;
		return (size >= Group.minAmount) && (size <= Group.maxAmount);
	}

	public bool CanAcceptCard(Card3D card)
	{
		if (AreGroupSlotsFull())
		{
			return false;
		}

		return IsCardValidForGroup(card);
	}

	private bool AreGroupSlotsFull()
	{
		// Counts the cards sitting in the group's slot movers, not heldCards, which
		// AreHeldCardsFull uses instead.
		return SpawnedSlots.Sum(slot => slot.GetMover().NumMovedCards) >= Group.maxAmount;
	}

	public bool AreHeldCardsFull()
	{
		return heldCards.Count >= Group.maxAmount;
	}

	public bool IsCardValidForGroup(Card3D card)
	{
		return Group.validOptions.Any(option => option.cardAddress.Equals(card.CardAddress));
	}

	public bool HasAtLeastOneCard()
	{
		return heldCards.Count > 0;
	}

	public void AddCard(Card3D card)
	{
		heldCards.Add(card);
		// Also records the address in the group's selectedOptions, so the selection data follows
		// the held cards.
		Group.selectedOptions.Add(card.CardAddress);
	}

	public void RemoveCard(Card3D card)
	{
		heldCards.Remove(card);
		// List.Remove drops only the first matching address, so duplicate addresses remain once
		// per remaining card.
		Group.selectedOptions.Remove(card.CardAddress);

		//Shift the rest down
		int size = heldCards.Count;
		// Repacks held cards into the first slots in holding order: with cards in slots 0, 1 and
		// 2, removing the second moves the third into slot 1 and leaves slot 2 empty.
		for (int i = 0; i < size; i++)
		{
			heldCards[i].positioner.ClearHistory();
			heldCards[i].positioner.SetMover(SpawnedSlots[i].GetMover());
		}
	}

	public CardSelectionDestinationSlot GetNextEmptySlot()
	{
		return SpawnedSlots.FirstOrDefault(slot => slot.IsSlotFilled == false);
	}

	public bool HasCard(Card3D card)
	{
		return heldCards.Contains(card);
	}

	public void Cleanup()
	{
		// Loops over a copy so that any removal from heldCards during SetOwnership cannot disturb
		// the loop.
		List<Card3D> removalList = new List<Card3D>(heldCards);
		for (int i = 0; i < removalList.Count; i++)
		{
			removalList[i].SetOwnership(MonoSingleton<MatchManager>.instance.WaitingOwner, false);
		}

		heldCards.Clear();
	}
}
