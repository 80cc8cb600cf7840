/*
 * Keeps the player's 3D card hand, its count label and the hand's current mode, and routes touch
 * handling to one interaction object per mode. SetHandState is the one place that changes the
 * mode, and it updates the camera, the layout controller, the UI and any registered callbacks in
 * that order. Cards come in through AddCard and RemoveCard, and the gain and remove hooks change
 * movers and colliders for opponent cards. Selection requests switch to the SELECTION mode and
 * FinishSelection returns to EXPANDED. Shuffles run on the owned cards that are not excluded,
 * either as a coroutine that waits on ShuffleOperation or at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.FTUE;
using TMPro;
using UnityEngine;

public class HandFanController : HandController, IShuffleable
{
	/// <summary>
	/// INHERIT and NUM_HANDSTATES are not real modes: SetHandState ignores INHERIT, and
	/// NUM_HANDSTATES only sizes the interaction array, so any new state must be added before it.
	/// </summary>
	public enum HandState
	{
		INHERIT = -1,
		[Obsolete]
		COLLAPSED = 0,
		EXPANDED = 1,
		HIDDEN = 2,
		SELECTION = 3,
		INSPECTION = 4,
		NUM_HANDSTATES = 5
	}

	public enum FilterType
	{
		DALDEDOR = 0,
		TRAINER = 1,
		ENERGY = 2,
		ALL = 3,
		NONE = 4
	}

	public enum HandLockModifier
	{
		LOCK = 0,
		UNLOCK = 1,
		INHERIT = 2
	}

	public delegate void HandStateChanged(HandState oldState, HandState newState);

	[Header("External References")]
	public HandUIController ui;

	[SerializeField]
	private CardDrag dragMover;

	[SerializeField]
	[RequiredDecorator("Required to show cards in big card menu")]
	private BigCardMenu bigCardMenu;

	[SerializeField]
	[RequiredDecorator("Required to show hand count")]
	private TextMeshProUGUI handCountTxt;

	[SerializeField]
	[RequiredDecorator("Required for queueing animations with delay")]
	private CardDelayAdapterMover delayAdapter;

	[SerializeField]
	[RequiredDecorator("Required for doing shuffle animations")]
	private ShuffleMover shuffler;

	/// <summary>
	/// While false, SetHandState drops requests entirely; they are not queued and replayed once
	/// changes are allowed again.
	/// </summary>
	private bool allowHandStateChanges = true;

	/// <summary>
	/// The hand starts HIDDEN and Start moves it to EXPANDED, which fires the state-changed
	/// callbacks once.
	/// </summary>
	private HandState _currHandState = HandState.HIDDEN;

	/// <summary>
	/// Indexed by the numeric value of HandState and filled in Awake; the interactable property and
	/// the casts in RequestSelection and RecallDraggedCards rely on those slots being filled.
	/// </summary>
	private IHandFanInteraction[] handInteractions = new IHandFanInteraction[(int)HandState.NUM_HANDSTATES];

	protected HandCameraController cam;

	private List<Card3D> cards = new List<Card3D>();

	private HandStateChanged onHandStateChanged;

	/// <summary>
	/// Written by LockHand and read only by SetHandToLastUnlockedState.
	/// </summary>
	private HandState lastUnlockedState;

	private bool awaitingShuffle;

	public HandState currHandState => _currHandState;

	public override IHandFanInteraction interactable => handInteractions[(int)currHandState];

	public override bool IsPersistentOwner => true;

	protected override void Awake()
	{
		base.Awake();
		// The cast throws if LayoutController is not a PlayerHandLayoutController, so this
		// component needs that layout type.
		PlayerHandLayoutController playerHandLayoutController = (PlayerHandLayoutController)LayoutController;
		base.Awake();
		handInteractions[(int)HandState.EXPANDED] = new HandFanExpandedInteractions(this, playerHandLayoutController.GetLayoutForState(HandState.EXPANDED), dragMover, bigCardMenu, allowTapInMotion: true, dragSensitivity, enforceHorizontalDragThreshold);
		handInteractions[(int)HandState.HIDDEN] = new HandFanNoInteractions();
		// Slot 0 is the COLLAPSED value, which gets no interactions.
		handInteractions[0] = new HandFanNoInteractions();
		handInteractions[(int)HandState.SELECTION] = new HandFanSelectionInteractions(this, playerHandLayoutController.GetLayoutForState(HandState.SELECTION), bigCardMenu, dragMover, enforceHorizontalDragThreshold);
		// Inspection reuses the EXPANDED layout asset rather than asking for one of its own.
		handInteractions[(int)HandState.INSPECTION] = new HandFanInspectionInteractions(this, playerHandLayoutController.GetLayoutForState(HandState.EXPANDED), bigCardMenu);
		AddHandStateChangedCallback(OnHandStateChange);
	}

	protected override void Start()
	{
		SetHandState(HandState.EXPANDED);
	}

	public void AddHandStateChangedCallback(HandStateChanged newCallback)
	{
		// Delegate.Combine keeps earlier callbacks; they are invoked in the order they were added.
		onHandStateChanged = (HandStateChanged)((onHandStateChanged != null) ? Delegate.Combine(onHandStateChanged, newCallback) : ((Delegate)newCallback));
	}

	public void RemoveHandStateChangedCallback(HandStateChanged removeCallback)
	{
		if (onHandStateChanged != null)
		{
			onHandStateChanged -= removeCallback;
		}
	}

	public virtual void LockHand()
	{
		// The state is recorded only when the lock is first taken, so a second LockHand call keeps
		// the first recorded state. The hand's mode itself is not changed.
		if (!preventDragPickup)
		{
			preventDragPickup = true;
			if (currHandState == HandState.INHERIT)
			{
				lastUnlockedState = HandState.EXPANDED;
			}
			else
			{
				lastUnlockedState = currHandState;
			}
		}
	}

	public virtual void UnlockHand()
	{
		// This only clears the drag flag; it does not return the hand to lastUnlockedState.
		if (preventDragPickup)
		{
			preventDragPickup = false;
		}
	}

	public void PreventHandStateChanges()
	{
		allowHandStateChanges = false;
	}

	public void AllowHandStateChanges()
	{
		allowHandStateChanges = true;
	}

	private void OnHandStateChange(HandState oldstate, HandState newstate)
	{
		((PlayerHandLayoutController)LayoutController).ExpandSlots();
	}

	public override void AddCard(Card3D card)
	{
		// A hidden hand is expanded first so that the new card lands in a visible fan; after that
		// the card goes into the local list, then the layout, then the count label.
		if (currHandState == HandState.HIDDEN)
		{
			SetHandState(HandState.EXPANDED);
		}
		cards.Add(card);
		LayoutController.AddCard(card);
		UpdateCount();
	}

	public override void RemoveCard(Card3D card)
	{
		LayoutController.RemoveCard(card);
		cards.Remove(card);
		UpdateCount();
	}

	public void UpdateCount()
	{
		if (handCountTxt != null)
		{
			// The label shows the local list's size, so it only stays correct while cards enter
			// and leave through AddCard and RemoveCard.
			handCountTxt.text = cards.Count.ToString();
		}
	}

	protected override void ModifyGainedCard3D(Card3D card)
	{
		base.ModifyGainedCard3D(card);
		if (delayAdapter != null)
		{
			card.positioner.SetMover(delayAdapter);
		}
		// Opponent cards lose their collider while in this hand so they cannot be touched;
		// ModifyRemovedCard3D turns the collider and renderer back on when they leave.
		if (playerID == PlayerID.OPPONENT)
		{
			card.view.ToggleCollider(state: false);
		}
	}

	protected override void ModifyRemovedCard3D(OwnerData data)
	{
		base.ModifyRemovedCard3D(data);
		if (playerID == PlayerID.OPPONENT)
		{
			data.card.view.ToggleCollider(state: true);
			data.card.view.ToggleRenderer(state: true);
		}
	}

	protected override bool ShouldForceEnableReveal(Card3D card, bool droppingCard)
	{
		// Opponent cards being dropped are always revealed, except during the match Setup state.
		if (playerID == PlayerID.OPPONENT && droppingCard)
		{
			return MonoSingleton<MatchManager>.instance.currentState != MatchManager.MatchState.Setup;
		}
		return false;
	}

	public override bool IsPickupAllowed()
	{
		// Pickup needs the component to be active and enabled and the hand to be in EXPANDED; the
		// other modes block it.
		if (isActiveAndEnabled)
		{
			return currHandState == HandState.EXPANDED;
		}
		return false;
	}

	public void RequestSelection(IEnumerable<string> validOptions)
	{
		((HandFanSelectionInteractions)handInteractions[(int)HandState.SELECTION]).SetupForSelectionRequest(validOptions);
		SetHandState(HandState.SELECTION);
	}

	public void FinishSelection()
	{
		foreach (Card3D item in GetOwnedCards())
		{
			item.view.SetForcedDraggableHighlight(forceHighlight: false);
		}
		SetHandState(HandState.EXPANDED);
	}

	public virtual void SetFilter(FilterType filterType)
	{
		((PlayerHandLayoutController)LayoutController).SetFilter(filterType);
	}

	public void SetHandState(HandState newState, bool delayTransition = false)
	{
		if (allowHandStateChanges)
		{
			if (newState == HandState.INHERIT)
			{
				return;
			}
			// The old state is captured before it is overwritten so the callbacks receive both
			// values; setting the same state again does nothing.
			HandState handState = currHandState;
			if (currHandState != newState)
			{
				// The field is written before the camera, layout and UI are told, so each of them
				// already sees the new state through currHandState.
				_currHandState = newState;
				cam?.UpdateState(newState);
				((PlayerHandLayoutController)LayoutController).UpdateHandState();
				ui?.UpdateState(newState);
				onHandStateChanged?.Invoke(handState, newState);
			}
		}
	}

	public void SetHandToLastUnlockedState()
	{
		// Only a hidden hand is restored.
		if (currHandState == HandState.HIDDEN)
		{
			SetHandState(lastUnlockedState);
		}
	}

	public virtual void OnCardPickedUp(Card3D card)
	{
		cam?.PickupCard(card);
	}

	public virtual void OnCardDropped(ICardDropTarget dropTarget, Card3D card, bool dropSuccess)
	{
		cam?.ResetCamera();
	}

	public void RecallDraggedCards(bool isInstant = false)
	{
		((HandFanExpandedInteractions)handInteractions[(int)HandState.EXPANDED]).RecallDraggedCards(isInstant);
		((HandFanSelectionInteractions)handInteractions[(int)HandState.SELECTION]).RecallDraggedCards(isInstant);
	}

	public IEnumerator Shuffle(List<int> excludedIndices, bool shuffleBeforeMovement, Action onShuffleComplete)
	{
		// If every owned card is excluded there is nothing to move, so the flag is cleared and the
		// coroutine ends without calling the server wait.
		awaitingShuffle = true;
		List<Card3D> ownedCards = GetOwnedCards().ToList();
		if (ownedCards.Count == excludedIndices.Count)
		{
			awaitingShuffle = false;
			yield break;
		}
		List<Card3D> nonExcludedCards = GetNonExcludedCards(ownedCards, excludedIndices);
		yield return ShuffleOperation.ShuffleAndWaitForServer(shuffler, shuffleBeforeMovement, nonExcludedCards, PrivatizeCard, onShuffleComplete);
	}

	/// <summary>
	/// Keeps the cards whose position is not listed, in their original order; for example, 4 cards
	/// with excluded {1, 3} gives cards 0 and 2.
	/// </summary>
	private List<Card3D> GetNonExcludedCards(List<Card3D> allCards, List<int> excludedIndices)
	{
		List<Card3D> kept = new List<Card3D>();
		int index = 0;
		foreach (Card3D card in allCards)
		{
			if (!excludedIndices.Contains(index))
			{
				kept.Add(card);
			}
			index++;
		}
		return kept;
	}

	public void ShuffleImmediate(List<int> excludedIndices, bool shuffleBeforeMovement)
	{
		// Unlike Shuffle, this runs without yielding, and it skips the move when every card is
		// excluded.
		awaitingShuffle = false;
		List<Card3D> ownedCards = GetOwnedCards().ToList();
		if (ownedCards.Count != excludedIndices.Count)
		{
			List<Card3D> nonExcludedCards = GetNonExcludedCards(ownedCards, excludedIndices);
			ShuffleOperation.ShuffleAndWaitForServer_Immediate(shuffler, shuffleBeforeMovement, nonExcludedCards);
		}
	}

	private void PrivatizeCard(CardPositioner pos)
	{
		// Passed to the shuffle as the per-card step, hiding each card with this hand's boardPos.
		pos.card.Privatize(boardPos);
	}
}
