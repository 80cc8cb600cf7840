/*
 * Runs a card selection request on the board. It hides and locks the hand, registers each
 * selectable card with its owning player, highlights those cards and shows a message bar that may
 * carry a done button. Each reported card counts against the first selection group's minimum and
 * maximum. The selection is submitted automatically or through the button. Submission, timeout and
 * match interrupt all unlock the hand, return the source card, clear owner registrations and
 * invoke the callback before closing; only the first two send the selection through SelectInput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoardSelectionMenu : BattleMenu, ISelectionRequestHandler, IBoardSelectionListener
{
	[Header("Designer Variables")]
	[SerializeField][Range(0, 1)] private float messageBarYPositionPct = 0.1f;
	List<string> selectedCardIDs = new List<string>();
	HashSet<PlayerCardOwner> owners = new HashSet<PlayerCardOwner>();

	[Header("External References")]
	[SerializeField] private CentralMessageBar messageBar = null;
	[SerializeField] private HandFanController hand = null;
	[SerializeField] private BoardInspectionButton inspectButton = null;

	private Card3D sourceCard = null;

	private MatchLogic.PlayerSelection response = null;
	private MatchLogic.EntitySelection entitySelection = null;

	private bool currentSelectionRequestIsForAttachedCards = false;

	private Action<MatchLogic.PlayerSelection> onSelection = null;

	private string prevMessageBarText = null;
	private UnityEngine.UI.Button.ButtonClickedEvent currentClickEvent = null;


	public override bool ShowBackButton => false;
	public override bool AllowDeepInspectionWhileOpen => true;
	public bool IsAwaitingSelection { get; private set; } = false;

	public void OpenWithSelectionRequest(MatchLogic.PlayerSelection playerSelection, Action<MatchLogic.PlayerSelection> onFinished, Action<MatchLogic.PlayerSelection> onContinueWithoutClosing)
	{
		hand.SetHandState(HandFanController.HandState.HIDDEN, false);
		hand.LockHand();
		// Stays subscribed until SubmitSelection or MatchInterrupt removes it, so an interrupt
		// during the request tears the menu down.
		MatchNetworkParser.matchOperationInterrupt += MatchInterrupt;

		onSelection = onFinished;

		sourceCard = MatchManager.instance.GetCard(playerSelection.originCardEntityID);
		// The card that caused the request is shown on the local focus mover; teardown sends it
		// back with ReturnToOwner.
		if (sourceCard != null) sourceCard.positioner.SetMover(MatchManager.instance.board.cardFocusLocal);

		IsAwaitingSelection = true;
		response = playerSelection;
		entitySelection = (MatchLogic.EntitySelection)response.variableSelection;
		currentSelectionRequestIsForAttachedCards = false;

		List<Card3D> selectableCards = new List<Card3D>();

		foreach (string option in EntitySelectionOverlay.CompileValidOptions(entitySelection.selectionGroups))
		{
			// Don't include options that are already selected, if re-selecting is not allowed.
			if (entitySelection.variableSelectionSettings is MatchLogic.EntitySelectionSettings eSelectSettings
				&& !eSelectSettings.allowReselect && selectedCardIDs.Contains(option))
			{
				continue;
			}

			// Attached cards are represented by their parent on the board, so the card highlighted
			// here may not carry the option's own id.
			Card3D card = GetSelectableCard(option);
			selectableCards.Add(card);

			if (card.owner is PlayerCardOwner player)
			{
				player.RegisterCardForSelection(this, card);
				// Owners are kept in a set so each is cleared once at teardown, even when it holds
				// several selectable cards.
				owners.Add(player);
			}
		}

		UnityEngine.UI.Button.ButtonClickedEvent doneClickEvent = null;

		if (ShowDoneButton(entitySelection))
		{
			doneClickEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
			doneClickEvent.AddListener(ManualSubmit);
		}

		// Kept so OnReturn can rebuild the bar with the same button. It holds the done event only
		// when the first group needs no picks.
		currentClickEvent = entitySelection.selectionGroups[0].minAmount == 0 ? doneClickEvent : null;

		if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
		{
			messageBar.Setup("match_select_highlighted_card_board", null, doneClickEvent, this.messageBarYPositionPct, true);
		}
		else
		{
			messageBar.Setup(dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams),
				doneClickEvent, this.messageBarYPositionPct, true);
		}

		messageBar.SetButtonInteractability(entitySelection.totalMinAmount == 0);

		BoardSelectionHelpers.SetupHighlightsForSelectableCards(selectableCards);

		Open();
	}

	/// <summary>
	/// No done button when the count is fixed, or when at most one pick is allowed and some pick is
	/// required. For example, min 1 max 1, min 2 max 2 and min 0 max 0 give false, while min 0 max
	/// 1 and min 1 max 3 give true.
	/// </summary>
	bool ShowDoneButton(MatchLogic.EntitySelection entitySelectData)
	{
		if (entitySelectData.totalMinAmount == entitySelectData.totalMaxAmount || (entitySelectData.totalMaxAmount <= 1 && entitySelectData.totalMinAmount != 0))
			return false;

		return true;
	}

	public void ReportSelection(Card3D card)
	{
		string cardEntityID = null;

		// For attached-card requests the reported card is a host. The first valid option whose
		// parent is that host is recorded instead.
		if (currentSelectionRequestIsForAttachedCards)
		{
			var options = entitySelection.selectionGroups[0].validOptions;

			for (int i = 0; i < options.Count; i++)
			{
				if (card.entityID == MatchManager.instance.GetCard(options[i].entityID).cardInfo.parentEntityID
					&& !selectedCardIDs.Contains(card.entityID))
				{
					cardEntityID = options[i].entityID;
					break;
				}
			}
		}
		else
		{
			cardEntityID = card.entityID;
		}

		if (cardEntityID == null)
			return;

		// Without reselect, a picked card loses its highlight, and a repeated id is dropped before
		// counting.
		if (entitySelection.variableSelectionSettings is MatchLogic.EntitySelectionSettings eSelectionSettings && !eSelectionSettings.allowReselect)
		{
			card.SetHighlight(HighlightView.HighlightState.OFF);
			if (selectedCardIDs.Contains(cardEntityID))
				return;
		}

		selectedCardIDs.Add(cardEntityID);

		int currSelected = selectedCardIDs.Count;
		int minReq = entitySelection.selectionGroups[0].minAmount;
		int maxReq = entitySelection.selectionGroups[0].maxAmount;

		// Counts only the first selection group. With min 2 max 2 the second pick submits. With
		// min 1 max 3 the first pick gives the bar a fresh done event, and the third pick submits.
		if (minReq == maxReq && minReq == currSelected)
		{
			SubmitSelection();
		}
		else if (minReq == currSelected)
		{
			var manualClick = new UnityEngine.UI.Button.ButtonClickedEvent();
			manualClick.AddListener(ManualSubmit);
			currentClickEvent = manualClick;

			if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
				messageBar.Setup("match_select_highlighted_card_board", null, manualClick, this.messageBarYPositionPct, true);
			else
				messageBar.Setup(dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams), manualClick, this.messageBarYPositionPct, true);
		}
		else if (maxReq == currSelected)
		{
			SubmitSelection();
		}

		messageBar.SetButtonInteractability(currSelected >= entitySelection.totalMinAmount);
	}

	public void ManualSubmit() { SubmitSelection(); }

	protected override void OnOpen(BattleMenu PreviousMenu) 
	{
		inspectButton.SetButtonVisibility(true);
	}

	public override void OnClose(BattleMenu NextMenu) 
	{
		inspectButton.SetButtonVisibility(false);
	}

	public override void OnLeave(BattleMenu NextMenu) 
	{
		// When we leave to the big card inspection menu, we want to maintain our highlight settings.
		inspectButton.SetButtonVisibility(false);

		// Saved so OnReturn can rebuild the bar with the same text and click event.
		prevMessageBarText = messageBar.CurrText;
		messageBar.Close();
	}

	public override void OnReturn(BattleMenu PreviousMenu) 
	{
		inspectButton.SetButtonVisibility(true);

		messageBar.Setup(prevMessageBarText, currentClickEvent, messageBarYPositionPct, true);

		MatchManager.instance.ReEvaluateCardsForPossibleActions(false);
		base.OnReturn(PreviousMenu);
	}

	private Card3D GetSelectableCard(string option)
	{
		// Looks up the option's card and, if it has a parentEntityID, returns the parent card
		// instead. For example, an attachment whose parent is "A" resolves to card "A".
		return MatchManager.instance.GetCard(
			string.IsNullOrEmpty(MatchManager.instance.GetCard(option).cardInfo.parentEntityID)
				? option
				: MatchManager.instance.GetCard(option).cardInfo.parentEntityID);
	}

	void SubmitSelection()
	{
		MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
		hand.UnlockHand();

		if (sourceCard != null) sourceCard.ReturnToOwner();
		
		IsAwaitingSelection = false;
		// Note that the below grabbing of index 0, the first selection group 
		// only works for these kinds of selection requests because we only gather entities of the same origin card entity id
		// 
		// Otherwise we'd need flags like "group specifier" as other card selection menus 
		entitySelection.selectionGroups[0].selectedOptions.Clear();
		// The ids are copied into the group before selectedCardIDs is cleared below, so these
		// steps must stay in this order.
		foreach (string cardID in selectedCardIDs)
		{
			entitySelection.selectionGroups[0].AddToSelectedOptionsByEntityID(cardID);
		}

		messageBar.Close();
		selectedCardIDs.Clear();

		RainierClientSDK.MatchUserOperations.SelectInput(response);

		foreach (PlayerCardOwner owner in owners)
		{
			owner.ClearSelectionRequest();
		}

		MatchManager.instance.ReEvaluateCardsForPossibleActions(false);

		owners.Clear();
		onSelection?.Invoke(response);
		hand.SetHandState(HandFanController.HandState.EXPANDED, false);
		currentClickEvent = null;
		Close();
	}

	public void OnTimeExpired()
	{
		CloseUntilOnTriggeringMenu();

		// Target count for auto-filling: the overall minimum, unless both totals are 0, in which
		// case the first group's minimum is used. For example, totals 1 and 3 give 1, and totals 0
		// and 0 with a group minimum of 2 give 2.
		int minAmount = entitySelection.totalMinAmount != entitySelection.totalMaxAmount || entitySelection.totalMinAmount != 0
			? entitySelection.totalMinAmount
			: entitySelection.selectionGroups[0].minAmount;

		while (selectedCardIDs.Count < minAmount)
		{
			if (entitySelection.variableSelectionSettings is MatchLogic.EntitySelectionSettings timeoutSettings && timeoutSettings.allowReselect)
			{
				// With reselect allowed, the first valid option is added again and again until the
				// target is met.
				selectedCardIDs.Add(entitySelection.selectionGroups[0].validOptions[0].entityID);
				continue;
			}
			else
			{
				MatchLogic.EntityOption option = entitySelection.selectionGroups[0].validOptions.FirstOrDefault(x => !selectedCardIDs.Contains(x.entityID));

				// Stops early once every valid option is picked, so the submission can hold fewer
				// than the target.
				if (option == null)
					break;

				selectedCardIDs.Add(option.entityID);
			}
		}

		SubmitSelection();
	}

	/// <summary>
	/// Teardown for an interrupt, with the same cleanup as SubmitSelection. No selected options are
	/// written and no input is sent, but the callback still receives the response.
	/// </summary>
	void MatchInterrupt(bool shouldNotDismissSelection)
	{
		MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
		hand.UnlockHand();

		if (sourceCard != null) sourceCard.ReturnToOwner();

		IsAwaitingSelection = false;
		currentClickEvent = null;
		messageBar.Close();
		selectedCardIDs.Clear();
		foreach (PlayerCardOwner owner in owners)
		{
			owner.ClearSelectionRequest();
		}
		owners.Clear();

		hand.SetHandState(HandFanController.HandState.EXPANDED, false);
		onSelection?.Invoke(response);
		Close();
	}
}
