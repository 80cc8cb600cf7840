/*
 * Lets the player move damage counters between board cards, or place new counters, to answer one
 * selection request, and records the result in the request's per-entity DamageSelectionFinal
 * objects. OpenWithSelectionRequest builds damageStateQuickAccess and resets the counts. It then
 * either spawns counters into tempHand or highlights cards to take damage from. ReportSelection
 * hands a source card to tempHand, and ReportDrop applies a dropped counter to a receiver,
 * updating both board health and the tracking records before the limit checks decide which cards
 * stay selectable or droppable and whether to submit. CompleteReparentingAction sends the final
 * selection, while MatchInterrupt tears down without sending; OnTimeExpired fills unmet minimums
 * with random moves before submitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RainierClientSDK;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using static MatchNetworkParser;

public class ReparentDamageMenu : BattleMenu, IBoardSelectionListener, ICardDropListener, ISelectionRequestHandler {
	[SerializeField]
	private CentralMessageBar messageBar;

	[SerializeField]
	private float onLeaveHandLowerDistance = 10f;

	[SerializeField]
	private ReparentDamageController tempHand;

	[SerializeField]
	private AnimatedSetActive inspectBoardButton;

	[SerializeField]
	private CardMover originCardMover;

	/// <summary>
	/// Set from onFinished and invoked with playerSelection by both CompleteReparentingAction and
	/// MatchInterrupt, each time before Close.
	/// </summary>
	private Action<MatchLogic.PlayerSelection> selectionCompleteCallback;

	public override bool ShowBackButton => false;

	public override bool AllowDeepInspectionWhileOpen => true;

	public override bool AllowHoverInspectionWhileOpen => true;

	public override Card3D GetMainCard => effectOriginCard;

	/// <summary>
	/// Owners that got a selection registration in SetupSelectableCards;
	/// ClearCardsWaitingForSelection clears the request on each and empties the list.
	/// </summary>
	private List<PlayerCardOwner> owners = new List<PlayerCardOwner>();

	private Card3D effectOriginCard;

	private MatchLogic.PlayerSelection playerSelection;

	/// <summary>
	/// The request's variableSelection cast to DamageSelection; it carries the limits and the
	/// source, receiver and final entity lists. For the max fields compared with -1, -1 means no
	/// limit.
	/// </summary>
	private MatchLogic.DamageSelection moveDamageMessage;

	/// <summary>
	/// Source card whose counters are held in tempHand; null while placing new damage or before a
	/// source is picked.
	/// </summary>
	private Card3D currentSelectedParent;

	/// <summary>
	/// Maps entity IDs to the same DamageSelectionFinal objects listed in
	/// moveDamageMessage.finalDamageSelections, so writing newDamageCounters here changes the
	/// selection that gets sent.
	/// </summary>
	private Dictionary<string, MatchLogic.DamageSelectionFinal> damageStateQuickAccess = new Dictionary<string, MatchLogic.DamageSelectionFinal>();

	/// <summary>
	/// Last message bar content is kept either as a resolved string or as a loc ID with args;
	/// RebuildMessageBarWithLastSettings uses the loc ID whenever it is non-empty.
	/// </summary>
	private string currMessageBarText = "";

	private string currMessageBarTextLocID = "";

	/// <summary>
	/// True when the request lists no sources, so counters come from tempHand's spawned cards
	/// instead of board cards.
	/// </summary>
	private bool isMovingNewDamage;

	/// <summary>
	/// Set after a drop in unlimited or interruptible mode to freeze input until UnlimitedConfirm
	/// runs; OnReturn does nothing while it is set.
	/// </summary>
	private bool isWaitingForUpdate;

	private bool canInterrupt;

	/// <summary>
	/// Sum of counters added to receivers, in counters, not tens; only AccountForAddedDamage raises
	/// it, so healing a source never lowers it.
	/// </summary>
	private int totalMovedDC;

	/// <summary>
	/// Count of entities whose net change is below zero, kept up to date incrementally whenever a
	/// net change crosses zero.
	/// </summary>
	private int numSourcesSentFrom;

	/// <summary>
	/// Count of entities whose net change is above zero, maintained the same way as
	/// numSourcesSentFrom.
	/// </summary>
	private int numSourcesReceivedTo;

	private Button.ButtonClickedEvent submitEvent;

	private object[] currMessageBarTextLocArgs;

	/// <summary>
	/// When true, RebuildMessageBarWithLastSettings sets up the bar without a submit event.
	/// </summary>
	private bool forceDistributeAll;

	private bool awaitingSelection;

	private bool awaitingDrop;

	/// <summary>
	/// Net counters the entity has given away: current minus new, floored at 0. E.g. current 5 and
	/// new 3 give 2 sent and 0 received. Throws for an ID not in finalDamageSelections.
	/// </summary>
	public int GetNumDamageCountersSent(string eid)
	{
		MatchLogic.DamageSelectionFinal damageStateForEntity = damageStateQuickAccess[eid];
		return Mathf.Max(0, damageStateForEntity.currentDamageCounters - damageStateForEntity.newDamageCounters);
	}

	/// <summary>
	/// Mirror of the sent count; for any entity at most one of the two is positive.
	/// </summary>
	public int GetNumDamageCountersReceived(string eid)
	{
		MatchLogic.DamageSelectionFinal damageStateForEntity = damageStateQuickAccess[eid];
		return Mathf.Max(0, damageStateForEntity.newDamageCounters - damageStateForEntity.currentDamageCounters);
	}

	public bool HasEntityReceivedDamage(string eid)
	{
		return GetNumDamageCountersReceived(eid) > 0;
	}

	public bool HasEntitySentDamage(string eid)
	{
		return GetNumDamageCountersSent(eid) > 0;
	}

	private void Finish()
	{
		Close();
	}

	/// <summary>
	/// Must run before any selection or drop, since it builds the tracking dictionary every other
	/// method indexes into. It hooks MatchInterrupt onto matchOperationInterrupt; both completion
	/// paths unhook it.
	/// </summary>
	public void OpenWithSelectionRequest(MatchLogic.PlayerSelection selectionRequest, Action<MatchLogic.PlayerSelection> onFinished, Action<MatchLogic.PlayerSelection> onContinueWithoutClosing)
	{
		// submitEvent is created once and reused on later openings, so CompleteReparentingAction
		// is added as a listener only once.
		if (submitEvent == null)
		{
			submitEvent = new Button.ButtonClickedEvent();
			submitEvent.AddListener(CompleteReparentingAction);
		}
		matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Combine(matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));
		playerSelection = selectionRequest;
		moveDamageMessage = (MatchLogic.DamageSelection)playerSelection.variableSelection;
		if (NetworkMatchController.currentMatchInfo.GetAction(selectionRequest.originActionRefID) is MatchLogic.CardAction cardAction)
		{
			// With this flag or isUnlimited set, each drop is reported as an interim update and
			// input waits for UnlimitedConfirm.
			canInterrupt = cardAction.asOftenAsYouLike;
		}
		isWaitingForUpdate = false;
		if (moveDamageMessage.isUnlimited || canInterrupt)
		{
			unlimitedInputUpdate = (UnityEngine.Events.UnityAction)Delegate.Combine(unlimitedInputUpdate, new UnityEngine.Events.UnityAction(UnlimitedConfirm));
		}
		awaitingSelection = true;
		selectionCompleteCallback = onFinished;
		// Tracking must be built before the limit checks below run, because they all read
		// damageStateQuickAccess and the counters reset here.
		InitializeTrackingVariables();
		// Starts every entity with new equal to current, so every sent and received count begins
		// at 0.
		InitializeFinalDamageToCurrent();
		isMovingNewDamage = moveDamageMessage.fromDamageSelections.Count == 0;
		if (isMovingNewDamage)
		{
			// When the min and max totals are equal, the bar gets no submit event. Submission then
			// comes from ShouldAutoSubmitFromPlacementLimitReached once the max is placed.
			Button.ButtonClickedEvent onInputCompleted = ((moveDamageMessage.minMovableDamageTotal == moveDamageMessage.maxMovableDamageTotal) ? null : submitEvent);
			if (string.IsNullOrEmpty(moveDamageMessage.variableSelectionSettings.plLocID))
			{
				currMessageBarText = "";
				currMessageBarTextLocID = "match_assign_damage_daldedor";
				// The default prompt gets the max total as its only argument.
				currMessageBarTextLocArgs = new object[1] { moveDamageMessage.maxMovableDamageTotal };
				messageBar.Setup(currMessageBarTextLocID, currMessageBarTextLocArgs, onInputCompleted, GetMessageBarYPos());
			}
			else
			{
				currMessageBarText = dynamicStringProvider.UpdateSelectionLocStrings(moveDamageMessage.variableSelectionSettings.plLocID, moveDamageMessage.locParams ?? null);
				currMessageBarTextLocID = "";
				currMessageBarTextLocArgs = null;
				messageBar.Setup(currMessageBarText, onInputCompleted, GetMessageBarYPos());
			}
			// With no source card, every receiver under its per-card cap becomes a drop target.
			SetupTargetsToReceiveDrop(null);
			tempHand.SetCardDraggability(areCardsDraggable: true);
			tempHand.SpawnDamageCounters(moveDamageMessage.maxMovableDamageTotal, moveDamageMessage.minDamageIncrement, moveDamageMessage.maxDamageIncrement);
		}
		if (!string.IsNullOrEmpty(playerSelection.originCardEntityID))
		{
			effectOriginCard = MonoSingleton<MatchManager>.instance.GetCard(playerSelection.originCardEntityID, MatchLogic.BoardPos.GRID);
			if (effectOriginCard != null)
			{
				// The origin card is moved by originCardMover while open; OnClose returns it to
				// its owner.
				effectOriginCard.positioner.SetMover(originCardMover);
			}
		}
		if (!isMovingNewDamage)
		{
			// Source mode highlights cards to take damage from and may pick a lone source at once.
			SetupSelectableCards();
		}
		Open();
		UpdateSubmitButton();
		// With nothing required and the max already met (e.g. max total 0 and totalMovedDC 0, so 0
		// >= 0), the menu submits immediately without input.
		if (moveDamageMessage.minMovableDamageTotal == 0 && IsMaxTotalMovedDamageLimitReached())
		{
			submitEvent.Invoke();
		}
	}

	/// <summary>
	/// Clears earlier highlights, rebuilds the bar and re-registers the currently valid sources; it
	/// runs again after every selection and drop, so the highlighted set follows the limits.
	/// </summary>
	private void SetupSelectableCards()
	{
		ClearCardsWaitingForSelection();
		if (string.IsNullOrEmpty(moveDamageMessage.variableSelectionSettings.plLocID))
		{
			currMessageBarText = "";
			currMessageBarTextLocID = "match_select_card_move_damage_from";
			currMessageBarTextLocArgs = null;
			messageBar.Setup(currMessageBarTextLocID, currMessageBarTextLocArgs, submitEvent, GetMessageBarYPos());
		}
		else
		{
			currMessageBarText = dynamicStringProvider.UpdateSelectionLocStrings(moveDamageMessage.variableSelectionSettings.plLocID, moveDamageMessage.locParams ?? null);
			currMessageBarTextLocID = "";
			currMessageBarTextLocArgs = null;
			messageBar.Setup(currMessageBarText, submitEvent, GetMessageBarYPos());
		}
		UpdateSubmitButton();
		List<string> selectableCards = GetSelectableCards(moveDamageMessage);
		// With no valid source left, the bar stays up and the player can only submit.
		if (selectableCards.Count == 0)
		{
			return;
		}
		// A single valid source with nothing selected is picked automatically. ReportSelection
		// sets currentSelectedParent and re-enters here, where that card is now excluded, so the
		// auto-pick does not repeat.
		if (selectableCards.Count == 1 && currentSelectedParent == null)
		{
			owners.Add((PlayerCardOwner)MonoSingleton<MatchManager>.instance.GetCard(selectableCards[0], MatchLogic.BoardPos.GRID).owner);
			ReportSelection(MonoSingleton<MatchManager>.instance.GetCard(selectableCards[0], MatchLogic.BoardPos.GRID));
			return;
		}
		foreach (string entityID in selectableCards)
		{
			Card3D card = MonoSingleton<MatchManager>.instance.GetCard(entityID, MatchLogic.BoardPos.GRID);
			// Only cards owned by a PlayerCardOwner can be registered; any other card is skipped.
			if (card.owner is PlayerCardOwner playerCardOwner)
			{
				playerCardOwner.RegisterCardForSelection(this, card, showHighlight: true);
				owners.Add(playerCardOwner);
			}
		}
	}

	private void RebuildMessageBarWithLastSettings()
	{
		// Restores the bar after returning from another menu, using whichever form of text was
		// stored last.
		if (!string.IsNullOrEmpty(currMessageBarTextLocID))
		{
			messageBar.Setup(currMessageBarTextLocID, currMessageBarTextLocArgs, (!forceDistributeAll) ? submitEvent : null, GetMessageBarYPos());
		}
		else
		{
			messageBar.Setup(currMessageBarText, forceDistributeAll ? null : submitEvent, GetMessageBarYPos());
		}
		UpdateSubmitButton();
	}

	private float GetMessageBarYPos()
	{
		// Passes all receiver IDs followed by all source IDs, so the bar position is computed from
		// every card involved.
		return MonoSingleton<SelectionOverlayOpener>.instance.GetMessageBarYPos(moveDamageMessage.toDamageSelections.Select((MatchLogic.DamageSelectionTo to) => to.entityID).Concat(moveDamageMessage.fromDamageSelections.Select((MatchLogic.DamageSelectionFrom from) => from.entityID)));
	}

	private List<string> GetSelectableCards(MatchLogic.DamageSelection damageSelect)
	{
		List<string> selectable = new List<string>();
		// Once the total move limit is reached, no source can be picked.
		if (IsMaxTotalMovedDamageLimitReached())
		{
			return selectable;
		}
		// When the source-count limit is reached, only cards already sending may be picked again,
		// and each still has to be under the single-send cap and differ from the current source.
		// E.g. with max 2 sources and two already sending, only those two remain.
		if (IsMaxTotalSourceSelectionsLimitReached())
		{
			foreach (MatchLogic.DamageSelectionFrom fromDamageSelection in damageSelect.fromDamageSelections)
			{
				string entityID = fromDamageSelection.entityID;
				if (HasEntitySentDamage(entityID) && (damageSelect.maxSendDamageSingle == -1 || GetNumDamageCountersSent(entityID) < damageSelect.maxSendDamageSingle) && (currentSelectedParent == null || currentSelectedParent.entityID != entityID))
				{
					selectable.Add(entityID);
				}
			}
			return selectable;
		}
		foreach (MatchLogic.DamageSelectionFrom source in damageSelect.fromDamageSelections)
		{
			// Otherwise a source qualifies when it is under its send cap, is not the current
			// source and still shows damage on the board.
			if (!IsMaxSendLimitReachedForCard(MonoSingleton<MatchManager>.instance.GetCard(source.entityID, MatchLogic.BoardPos.GRID)) && (!(currentSelectedParent != null) || string.Compare(source.entityID, currentSelectedParent.entityID) != 0) && MonoSingleton<MatchManager>.instance.GetCard(source.entityID, MatchLogic.BoardPos.GRID).health.GetCurrentTensDamage() > 0)
			{
				selectable.Add(source.entityID);
			}
		}
		return selectable;
	}

	protected override void OnOpen(BattleMenu PreviousMenu)
	{
		base.OnOpen(PreviousMenu);
		inspectBoardButton.Show();
	}

	public override void OnClose(BattleMenu NextMenu)
	{
		// Both flags are cleared before the base close so that listeners stop treating this menu
		// as waiting.
		awaitingSelection = false;
		awaitingDrop = false;
		inspectBoardButton.Hide();
		if (effectOriginCard)
		{
			effectOriginCard.ReturnToOwner();
		}
		effectOriginCard = null;
		base.OnClose(NextMenu);
	}

	public override void OnLeave(BattleMenu NextMenu)
	{
		inspectBoardButton.Hide();
		// Another menu is taking over, so the held source returns to the board. OnReturn then
		// rebuilds the selectable cards and the player picks a source again.
		if (currentSelectedParent != null)
		{
			tempHand.ReturnParentToBoard();
			currentSelectedParent = null;
		}
		tempHand.LowerHand(onLeaveHandLowerDistance);
		messageBar.Close();
		base.OnLeave(NextMenu);
	}

	public override void OnReturn(BattleMenu PreviousMenu)
	{
		// While an interim update is pending, returning does nothing; UnlimitedConfirm restores
		// input instead.
		if (!isWaitingForUpdate)
		{
			tempHand.RaiseHand();
			inspectBoardButton.Show();
			base.OnReturn(PreviousMenu);
			if (!isMovingNewDamage)
			{
				SetupSelectableCards();
			}
			else
			{
				RebuildMessageBarWithLastSettings();
			}
		}
	}

	public bool IsAwaitingSelection => awaitingSelection;

	/// <summary>
	/// Called when a highlighted card is picked. The previous source goes back first, then tempHand
	/// receives the new one along with the most counters it may release.
	/// </summary>
	public void ReportSelection(Card3D selection)
	{
		if (currentSelectedParent != null)
		{
			tempHand.ReturnParentToBoard();
		}
		currentSelectedParent = selection;
		tempHand.SetParentCard(selection, GetMaxDraggableDamageForCard(selection), moveDamageMessage.minDamageIncrement, moveDamageMessage.maxDamageIncrement);
		// Passing the selection keeps the source itself from becoming a drop target.
		SetupTargetsToReceiveDrop(selection);
		SetupSelectableCards();
	}

	private void SetupTargetsToReceiveDrop(Card3D selection)
	{
		// At the receiver-count limit, only cards already receiving and under their cap stay open.
		// Otherwise any card under its cap is opened, except the selected source. Cards failing
		// these tests are left as they are here.
		bool receiverLimitReached = IsMaxReceiverLimitReached();
		awaitingDrop = true;
		foreach (MatchLogic.DamageSelectionTo toDamageSelection in moveDamageMessage.toDamageSelections)
		{
			Card3D card = MonoSingleton<MatchManager>.instance.GetCard(toDamageSelection.entityID, MatchLogic.BoardPos.GRID);
			if (receiverLimitReached)
			{
				if (HasEntityReceivedDamage(toDamageSelection.entityID) && !IsMaxReceiveLimitReachedForCard(card))
				{
					card.PrepareForDrop(this);
				}
			}
			else if (!IsMaxReceiveLimitReachedForCard(card))
			{
				if (!selection || !toDamageSelection.entityID.Equals(selection.entityID))
				{
					card.PrepareForDrop(this);
				}
				else if (selection)
				{
					// The selected source is explicitly withdrawn as a drop target.
					card.StopWaitingForDrop();
				}
			}
		}
	}

	/// <summary>
	/// Returns the smaller of the remaining total allowance and this card's remaining send
	/// allowance. E.g. max total 4 with 1 moved, and per-card max 2 with 1 already sent, gives
	/// min(3, 1) = 1. A side whose limit is -1 uses the card's current counters.
	/// </summary>
	private int GetMaxDraggableDamageForCard(Card3D card)
	{
		int currentDamageCounters = card.health.GetCurrentDamageCounters();
		if (moveDamageMessage.maxSendDamageSingle == -1 && moveDamageMessage.maxMovableDamageTotal == -1 || moveDamageMessage.isUnlimited)
		{
			return currentDamageCounters;
		}
		int remainingTotal = ((moveDamageMessage.maxMovableDamageTotal == -1) ? currentDamageCounters : (moveDamageMessage.maxMovableDamageTotal - totalMovedDC));
		int remainingForCard = ((moveDamageMessage.maxSendDamageSingle == -1) ? currentDamageCounters : (moveDamageMessage.maxSendDamageSingle - GetNumDamageCountersSent(card.entityID)));
		return Mathf.Min(remainingTotal, remainingForCard);
	}

	public bool IsAwaitingDrop => awaitingDrop;

	public bool IsCardBlocked(Card3D potentialDropCard)
	{
		// This menu never blocks a card from receiving a drop.
		return false;
	}

	/// <summary>
	/// Damage is carried in tens, so a dropped card holding 20 tens moves 2 counters. The source is
	/// healed before the target is credited, so both changes are tracked before the limit checks
	/// below.
	/// </summary>
	public void ReportDrop(PlayerCardOwner newParent, Card3D droppedCard)
	{
		Card3D newParentCard = (Card3D)newParent;
		int tensDamage = droppedCard.health.GetCurrentTensDamage();
		if (currentSelectedParent)
		{
			HealDamageFromEntity(currentSelectedParent, tensDamage);
		}
		AssignDamageToEntity(newParentCard, droppedCard, tensDamage);
		// The dropped counter card is despawned once its value has been applied.
		ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(droppedCard);
		tempHand.UpdateDamageBreakdown();
		if (!isMovingNewDamage)
		{
			SetupSelectableCards();
		}
		UpdateSubmitButton();
		// Auto-submit returns before the interim update is sent, because CompleteReparentingAction
		// sends the final selection.
		if (ShouldAutoSubmitFromPlacementLimitReached() || ShouldAutoSubmitFromExhaustedSource())
		{
			submitEvent.Invoke();
			return;
		}
		int receiverCount = 0;
		foreach (MatchLogic.DamageSelectionTo toDamageSelection in moveDamageMessage.toDamageSelections)
		{
			if (HasEntityReceivedDamage(toDamageSelection.entityID))
			{
				receiverCount++;
			}
		}
		// The receiver count is passed in so that targets breaking a receiver limit stop accepting
		// drops.
		DisableDamageReceivingDueToReachedMaxConstraints(receiverCount);
		// Reports the interim state; in unlimited or interruptible mode all input is then frozen
		// until UnlimitedConfirm.
		MatchUserOperations.SendInputUpdate(playerSelection, "");
		if (moveDamageMessage.isUnlimited || canInterrupt)
		{
			messageBar.SetButtonInteractability(canClick: false);
			tempHand.SetCardDraggability(areCardsDraggable: false);
			inspectBoardButton.Hide();
			ClearCardsWaitingForSelection();
			ClearCardsWaitingForDrop();
			isWaitingForUpdate = true;
		}
	}

	/// <summary>
	/// With exactly one source allowed, emptying that source finishes the selection.
	/// </summary>
	private bool ShouldAutoSubmitFromExhaustedSource()
	{
		// currentSelectedParent is null when placing new damage, so no source can be exhausted then.
		return !moveDamageMessage.isUnlimited && moveDamageMessage.maxSourceSelectionCount == 1 && currentSelectedParent != null && currentSelectedParent.health.GetCurrentDamageCounters() == 0;
	}

	private bool ShouldAutoSubmitFromPlacementLimitReached()
	{
		// At the total max, a fixed total (min equal to max) submits at once, while a range
		// submits only after tempHand holds no more damage cards.
		if (IsMaxTotalMovedDamageLimitReached())
		{
			if (moveDamageMessage.minMovableDamageTotal != moveDamageMessage.maxMovableDamageTotal)
			{
				return tempHand.GetDamageCards().Count == 0;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stops drop targets that break the receiver-count limit or have reached their per-card
	/// receive cap.
	/// </summary>
	private void DisableDamageReceivingDueToReachedMaxConstraints(int numEntitiesThatHaveReceivedAnyDamage)
	{
		int maxMovableDamageTotal = moveDamageMessage.maxTargetSelectionCount;
		int maxAddedDamagePerCard = moveDamageMessage.maxRecvDamageSingle;
		foreach (MatchLogic.DamageSelectionTo toDamageSelection in moveDamageMessage.toDamageSelections)
		{
			string entityID = toDamageSelection.entityID;
			if (ShouldPreventReceivingByMaxReceiverLimit(entityID, maxMovableDamageTotal, numEntitiesThatHaveReceivedAnyDamage) || ShouldPreventReceivingBySingleDamageReceivedLimit(entityID, maxAddedDamagePerCard))
			{
				MonoSingleton<MatchManager>.instance.GetCard(entityID, MatchLogic.BoardPos.GRID).StopWaitingForDrop();
			}
		}
	}

	private bool ShouldPreventReceivingBySingleDamageReceivedLimit(string damageReceiverEID, int maxAddedDamagePerCard)
	{
		if (moveDamageMessage.maxRecvDamageSingle == -1)
		{
			return false;
		}
		return GetNumDamageCountersReceived(damageReceiverEID) >= maxAddedDamagePerCard;
	}

	/// <summary>
	/// The count limit only blocks cards not yet receiving. E.g. with max 2 receivers and A and B
	/// already receiving, C is blocked while A and B stay open.
	/// </summary>
	private bool ShouldPreventReceivingByMaxReceiverLimit(string damageReceiverEID, int maxReceiverCount, int totalEntitiesRecvDamage)
	{
		if (maxReceiverCount > 0 && totalEntitiesRecvDamage >= maxReceiverCount)
		{
			return !HasEntityReceivedDamage(damageReceiverEID);
		}
		return false;
	}

	/// <summary>
	/// tensDamage / 10 converts tens to counters with integer division.
	/// </summary>
	private void HealDamageFromEntity(Card3D entity, int tensDamage)
	{
		entity.health.ModifyDamageTotal(-tensDamage);
		AccountForRemovedDamage(entity.entityID, tensDamage / 10);
	}

	private void AccountForRemovedDamage(string eid, int DC)
	{
		MatchLogic.DamageSelectionFinal damageStateForEntity = GetDamageStateForEntity(eid);
		int netChange = damageStateForEntity.newDamageCounters - damageStateForEntity.currentDamageCounters;
		int netChangeAfter = netChange - DC;
		// Counts change only when the net change crosses zero. E.g. net +2 minus 3 gives -1, so
		// the receiver count drops and the sender count rises; net 0 minus 1 only raises the
		// sender count.
		if (netChange >= 0 && netChangeAfter < 0)
		{
			numSourcesSentFrom++;
		}
		if (netChange > 0 && netChangeAfter <= 0)
		{
			numSourcesReceivedTo--;
		}
		MatchLogic.DamageSelectionFinal stateToUpdate = GetDamageStateForEntity(eid);
		if (stateToUpdate != null)
		{
			stateToUpdate.newDamageCounters -= DC;
		}
	}

	/// <summary>
	/// The dictionary indexer throws for an ID that is not in finalDamageSelections, and the
	/// exception is rethrown.
	/// </summary>
	private MatchLogic.DamageSelectionFinal GetDamageStateForEntity(string eid)
	{
		try
		{
			return damageStateQuickAccess[eid];
		}
		catch (Exception)
		{
			throw;
		}
	}

	private void AssignDamageToEntity(Card3D entity, Card3D droppedDamageCard, int tensDamage)
	{
		AddDroppedDCToCard(entity.health, droppedDamageCard, tensDamage);
		AccountForAddedDamage(entity.entityID, tensDamage / 10);
	}

	private static void AddDroppedDCToCard(Card3DHealth health, Card3D droppedDamageCard, int tensDamage)
	{
		// The dropped card's position and damage badge scale are recorded on the receiver's health
		// before the total changes.
		health.SetNextDamageApplicationStartingPoint(droppedDamageCard.transform.position, droppedDamageCard.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE).transform.lossyScale);
		health.ModifyDamageTotal(tensDamage);
	}

	/// <summary>
	/// Mirror of AccountForRemovedDamage. E.g. net -1 plus 2 gives +1, so the receiver count rises
	/// and the sender count drops.
	/// </summary>
	private void AccountForAddedDamage(string eid, int DC)
	{
		MatchLogic.DamageSelectionFinal damageStateForEntity = GetDamageStateForEntity(eid);
		int netChange = damageStateForEntity.newDamageCounters - damageStateForEntity.currentDamageCounters;
		int netChangeAfter = netChange + DC;
		if (netChange <= 0 && netChangeAfter > 0)
		{
			numSourcesReceivedTo++;
		}
		if (netChange < 0 && netChangeAfter >= 0)
		{
			numSourcesSentFrom--;
		}
		totalMovedDC += DC;
		MatchLogic.DamageSelectionFinal stateToUpdate = GetDamageStateForEntity(eid);
		if (stateToUpdate != null)
		{
			stateToUpdate.newDamageCounters += DC;
		}
	}

	private void InitializeFinalDamageToCurrent()
	{
		foreach (MatchLogic.DamageSelectionFinal finalDamageSelection in moveDamageMessage.finalDamageSelections)
		{
			// Resets net change to zero for every entity before any move.
			finalDamageSelection.newDamageCounters = finalDamageSelection.currentDamageCounters;
		}
	}

	/// <summary>
	/// The dictionary values are the message's own objects, so every update writes through to the
	/// selection submitted later.
	/// </summary>
	private void InitializeTrackingVariables()
	{
		damageStateQuickAccess.Clear();
		foreach (MatchLogic.DamageSelectionFinal finalDamageSelection in moveDamageMessage.finalDamageSelections)
		{
			damageStateQuickAccess[finalDamageSelection.entityID] = finalDamageSelection;
		}
		totalMovedDC = 0;
		numSourcesSentFrom = 0;
		numSourcesReceivedTo = 0;
	}

	public void CompleteReparentingAction()
	{
		// A new delegate for the same method and target compares equal, so Remove takes out the
		// one added on open.
		matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Remove(matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));
		if (currentSelectedParent)
		{
			tempHand.ReturnParentToBoard();
		}
		tempHand.DespawnDamageCounters();
		currentSelectedParent = null;
		awaitingDrop = false;
		awaitingSelection = false;
		ClearCardsWaitingForDrop();
		ClearCardsWaitingForSelection();
		messageBar.Close();
		// The final selection is sent before the callback runs and the menu closes.
		MatchUserOperations.SelectInput(playerSelection, "");
		MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions();
		selectionCompleteCallback(playerSelection);
		Close();
	}

	private void ClearCardsWaitingForDrop()
	{
		foreach (MatchLogic.DamageSelectionTo toDamageSelection in moveDamageMessage.toDamageSelections)
		{
			MonoSingleton<MatchManager>.instance.GetCard(toDamageSelection.entityID, MatchLogic.BoardPos.GRID).StopWaitingForDrop();
		}
	}

	/// <summary>
	/// Leaves only the given card as a drop target, preparing it even if it was not waiting.
	/// </summary>
	public void ClearOtherCardsWaitingForDrop(Card3D card)
	{
		foreach (MatchLogic.DamageSelectionTo toDamageSelection in moveDamageMessage.toDamageSelections)
		{
			Card3D otherCard = MonoSingleton<MatchManager>.instance.GetCard(toDamageSelection.entityID, MatchLogic.BoardPos.GRID);
			if (otherCard != card)
			{
				otherCard.StopWaitingForDrop();
			}
		}
		card.PrepareForDrop(this);
	}

	private void ClearCardsWaitingForSelection()
	{
		foreach (PlayerCardOwner owner in owners)
		{
			owner.ClearSelectionRequest();
		}
		owners.Clear();
	}

	public void UpdateSubmitButton()
	{
		// The button is enabled only when all minimums hold and this menu is the navigator's
		// current menu.
		bool isInteractable = AreMinConditionsSatisfied() && navigator.IsCurrentMenuOfType<ReparentDamageMenu>();
		messageBar.SetButtonInteractability(isInteractable);
	}

	private bool IsMinTotalDamageConditionMet()
	{
		// A minimum of zero or less counts as met.
		if (moveDamageMessage.minMovableDamageTotal <= 0)
		{
			return true;
		}
		return totalMovedDC >= moveDamageMessage.minMovableDamageTotal;
	}

	private bool IsMinSenderConditionMet()
	{
		if (moveDamageMessage.minSourceSelectionCount <= 0)
		{
			return true;
		}
		return numSourcesSentFrom >= moveDamageMessage.minSourceSelectionCount;
	}

	/// <summary>
	/// Counts sources that sent at least the per-card minimum and passes when that count lies
	/// between minSourceSelectionCount and maxSourceSelectionCount, where a max of 0 or less means
	/// no upper bound. E.g. min single 2, sent 3, 1 and 0, min sources 1: one valid source, so it
	/// passes.
	/// </summary>
	private bool IsMinSentDamageConditionMetForAllCards()
	{
		if (moveDamageMessage.minSendDamageSingle <= 0)
		{
			return true;
		}
		int validSourceCount = moveDamageMessage.fromDamageSelections.Count((MatchLogic.DamageSelectionFrom validSource) => GetNumDamageCountersSent(validSource.entityID) >= moveDamageMessage.minSendDamageSingle && GetNumDamageCountersSent(validSource.entityID) > 0);
		if (validSourceCount >= moveDamageMessage.minSourceSelectionCount)
		{
			if (moveDamageMessage.maxSourceSelectionCount > 0)
			{
				return validSourceCount <= moveDamageMessage.maxSourceSelectionCount;
			}
			return true;
		}
		return false;
	}

	private bool IsMinReceivedDamageConditionMetForAllCards()
	{
		// This check runs only when minMovableDamageTotal is positive; receivers are then counted
		// against minRecvDamageSingle and the target selection bounds.
		if (moveDamageMessage.minMovableDamageTotal <= 0)
		{
			return true;
		}
		int validDestCount = moveDamageMessage.toDamageSelections.Count((MatchLogic.DamageSelectionTo validDest) => GetNumDamageCountersReceived(validDest.entityID) >= moveDamageMessage.minRecvDamageSingle && GetNumDamageCountersReceived(validDest.entityID) > 0);
		if (validDestCount >= moveDamageMessage.minTargetSelectionCount)
		{
			if (moveDamageMessage.maxTargetSelectionCount > 0)
			{
				return validDestCount <= moveDamageMessage.maxTargetSelectionCount;
			}
			return true;
		}
		return false;
	}

	private bool IsMaxReceiverLimitReached()
	{
		if (moveDamageMessage.maxTargetSelectionCount <= 0)
		{
			return false;
		}
		// Counts receivers with a positive net gain; a max of 0 or less means no limit.
		return moveDamageMessage.toDamageSelections.Count((MatchLogic.DamageSelectionTo receiver) => HasEntityReceivedDamage(receiver.entityID)) >= moveDamageMessage.maxTargetSelectionCount;
	}

	private bool IsMaxReceiveLimitReachedForCard(Card3D damageReceiver)
	{
		if (moveDamageMessage.maxRecvDamageSingle == -1)
		{
			return false;
		}
		return GetNumDamageCountersReceived(damageReceiver.entityID) >= moveDamageMessage.maxRecvDamageSingle;
	}

	private bool IsMaxSendLimitReachedForCard(Card3D damageSender)
	{
		if (moveDamageMessage.maxSendDamageSingle == -1)
		{
			return false;
		}
		return GetNumDamageCountersSent(damageSender.entityID) >= moveDamageMessage.maxSendDamageSingle;
	}

	private bool IsMaxTotalMovedDamageLimitReached()
	{
		// isUnlimited turns off both the total maximum and the source-count maximum.
		if (moveDamageMessage.maxMovableDamageTotal == -1 || moveDamageMessage.isUnlimited)
		{
			return false;
		}
		return totalMovedDC >= moveDamageMessage.maxMovableDamageTotal;
	}

	private bool IsMaxTotalSourceSelectionsLimitReached()
	{
		if (moveDamageMessage.maxSourceSelectionCount == -1 || moveDamageMessage.isUnlimited)
		{
			return false;
		}
		return numSourcesSentFrom >= moveDamageMessage.maxSourceSelectionCount;
	}

	/// <summary>
	/// Closes the menus above, recalls dragged cards and, if minimums are unmet, completes the
	/// selection with random moves of minDamageIncrement each. It then applies only those random
	/// deltas to board health and submits.
	/// </summary>
	public void OnTimeExpired()
	{
		CloseUntilOnTriggeringMenu();
		tempHand.RecallDraggedCards();
		// Random filling runs only below the min total and when some other minimum is non-zero.
		if (totalMovedDC < moveDamageMessage.minMovableDamageTotal && (moveDamageMessage.minTargetSelectionCount != 0 || moveDamageMessage.minRecvDamageSingle != 0 || moveDamageMessage.minSendDamageSingle != 0))
		{
			// Records new counters before the random moves, because board cards already show the
			// player's manual moves.
			Dictionary<string, int> initialDamageCounters = new Dictionary<string, int>();
			foreach (MatchLogic.DamageSelectionFinal finalDamageSelection in moveDamageMessage.finalDamageSelections)
			{
				initialDamageCounters.Add(finalDamageSelection.entityID, finalDamageSelection.newDamageCounters);
			}
			List<MatchLogic.DamageSelectionFrom> sources = new List<MatchLogic.DamageSelectionFrom>(moveDamageMessage.fromDamageSelections);
			List<MatchLogic.DamageSelectionTo> destinations = new List<MatchLogic.DamageSelectionTo>(moveDamageMessage.toDamageSelections);
			int increment = moveDamageMessage.minDamageIncrement;
			while (!AreMinConditionsSatisfied())
			{
				// Pruned every step: sources that would pass their send cap or hold less than one
				// increment, and destinations that would pass their receive cap.
				RemoveInvalidSources(sources, moveDamageMessage.maxSendDamageSingle, increment);
				RemoveInvalidDestinations(destinations, moveDamageMessage.maxRecvDamageSingle, increment);
				int sourceIndex = -1;
				int count = sources.Count;
				if (count > 0)
				{
					// Random.Range with ints excludes the upper bound, so the index stays inside
					// the list.
					sourceIndex = UnityEngine.Random.Range(0, count);
					string sourceEid = sources[sourceIndex].entityID;
					AccountForRemovedDamage(sourceEid, increment);
					// The chosen source is removed from destinations and stays out for later
					// steps, so damage is not moved back onto it.
					int matchIndex = destinations.FindIndex((MatchLogic.DamageSelectionTo target) => target.entityID.Equals(sourceEid));
					if (matchIndex > -1)
					{
						destinations.RemoveAt(matchIndex);
					}
				}
				// A destination is credited even when no source was found.
				int destinationIndex = UnityEngine.Random.Range(0, destinations.Count);
				string destinationEid = destinations[destinationIndex].entityID;
				AccountForAddedDamage(destinationEid, increment);
			}
			foreach (MatchLogic.DamageSelectionFinal finalDamageSelection in moveDamageMessage.finalDamageSelections)
			{
				int delta = finalDamageSelection.newDamageCounters - initialDamageCounters[finalDamageSelection.entityID];
				if (delta != 0)
				{
					// delta is in counters, so multiplying by 10 gives tens. E.g. delta -2 passes
					// -20, with the flag true only for additions.
					MonoSingleton<MatchManager>.instance.GetCard(finalDamageSelection.entityID, MatchLogic.BoardPos.GRID).health.ModifyDamageTotal(delta * 10, delta > 0);
				}
			}
		}
		CompleteReparentingAction();
	}

	/// <summary>
	/// Removes in place, and stepping i back after a removal keeps the next element from being
	/// skipped. E.g. send max 3, current 5, new 3, increment 2: 2 + 2 = 4 &gt; 3, so the source is
	/// removed.
	/// </summary>
	private void RemoveInvalidSources(List<MatchLogic.DamageSelectionFrom> damageSources, int maxSendDamageSingle, int minDamageIncrement)
	{
		for (int i = 0; i < damageSources.Count; i++)
		{
			MatchLogic.DamageSelectionFinal damageStateForEntity = GetDamageStateForEntity(damageSources[i].entityID);
			if (damageStateForEntity != null && ((maxSendDamageSingle != -1 && damageStateForEntity.currentDamageCounters - damageStateForEntity.newDamageCounters + minDamageIncrement > maxSendDamageSingle) || damageStateForEntity.newDamageCounters < minDamageIncrement))
			{
				damageSources.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Same in-place removal for receivers whose received count plus one increment would exceed the
	/// cap.
	/// </summary>
	private void RemoveInvalidDestinations(List<MatchLogic.DamageSelectionTo> damageTargets, int maxRecvDamageSingle, int minDamageIncrement)
	{
		for (int i = 0; i < damageTargets.Count; i++)
		{
			MatchLogic.DamageSelectionFinal damageStateForEntity = GetDamageStateForEntity(damageTargets[i].entityID);
			if (damageStateForEntity != null && maxRecvDamageSingle != -1 && damageStateForEntity.newDamageCounters - damageStateForEntity.currentDamageCounters + minDamageIncrement > maxRecvDamageSingle)
			{
				damageTargets.RemoveAt(i);
				i--;
			}
		}
	}

	private bool AreMinConditionsSatisfied()
	{
		return IsMinTotalDamageConditionMet() && IsMinSenderConditionMet() && IsMinSentDamageConditionMetForAllCards() && IsMinReceivedDamageConditionMetForAllCards();
	}

	/// <summary>
	/// Cancel path: the same teardown as submitting, but it sends no SelectInput and restores card
	/// draggability.
	/// </summary>
	private void MatchInterrupt(bool shouldNotDismissSelection)
	{
		matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Remove(matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));
		if (currentSelectedParent != null)
		{
			tempHand.ReturnParentToBoard();
		}
		tempHand.SetCardDraggability(areCardsDraggable: true);
		tempHand.DespawnDamageCounters();
		currentSelectedParent = null;
		awaitingDrop = false;
		awaitingSelection = false;
		ClearCardsWaitingForDrop();
		ClearCardsWaitingForSelection();
		messageBar.Close();
		MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions();
		selectionCompleteCallback(playerSelection);
		Close();
	}

	public ReparentDamageController GetDamageController()
	{
		return tempHand;
	}

	public CentralMessageBar GetMessageBar()
	{
		return messageBar;
	}

	/// <summary>
	/// Runs through unlimitedInputUpdate after an interim update. It unfreezes input and rebuilds
	/// sources, then drop targets, around the current source.
	/// </summary>
	private void UnlimitedConfirm()
	{
		isWaitingForUpdate = false;
		tempHand.SetCardDraggability(areCardsDraggable: true);
		inspectBoardButton.Show();
		SetupSelectableCards();
		UpdateSubmitButton();
		SetupTargetsToReceiveDrop(currentSelectedParent);
	}
}
