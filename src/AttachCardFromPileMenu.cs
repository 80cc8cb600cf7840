/*
 * A battle menu in which the player attaches cards to target cards by dragging them from a
 * temporary hand onto highlighted parents, filling in a reparent selection that is then sent back
 * through MatchUserOperations. OpenWithSelectionRequest resets per-request state, subscribes to
 * network events, builds one TargetDetail per target id and pulls the option cards into the temp
 * hand before opening. Each ReportDrop records the new parent on the matching option and updates
 * the counters, and GetTargetCards and PrepareCardsToReceiveDrop use those counters to work out
 * which targets still accept drops. Depending on the selection flags, a drop may complete the
 * selection, reveal a done button, or send an input update and lock the hand until
 * UnlimitedConfirm arrives. CompleteReparentingAction, MatchInterrupt and OnTimeExpired are the
 * ways out, and each of them except the flagged keep-open branches unsubscribes, returns cards,
 * calls the completion callback and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

using RainierClientSDK;
using MatchLogic;
using LANNOLIX.Localization.Api;

public class AttachCardFromPileMenu : BattleMenu, IBoardSelectionListener, ICardDropListener, ISelectionRequestHandler
{
    /// <summary>
    /// Backs IsAwaitingSelection; set in TakeCardsFromBoard and cleared by ReturnCardsToBoard and
    /// OnClose.
    /// </summary>
    private bool awaitingSelection = false;
    /// <summary>
    /// Backs IsAwaitingDrop for ICardDropListener, with the same set and clear points as
    /// awaitingSelection.
    /// </summary>
    private bool awaitingDrop;
    
    [SerializeField] private CentralMessageBar messageBar;

    [SerializeField] private ReparentHandController tempHand;
    [SerializeField] private BigCardMenu bigCardMenu;
    [SerializeField] private StackCardOverlay stackOverlay;
    [SerializeField] private AnimatedSetActive inspectBoardButton;
    
    /// <summary>
    /// originCardMover holds the card whose effect started the selection while the menu is open,
    /// and hiddenCardMover parks temp hand cards during board inspection.
    /// </summary>
    [SerializeField] private CardMover originCardMover;
    [SerializeField] private CardMover hiddenCardMover;

    //Selection info
    private List<string> draggableCardIDs = new List<string>();
	private MatchLogic.ReparentSelection reparentSelection;
	private MatchLogic.PlayerSelection currentSelectionRequest;
    /// <summary>
    /// Owners that had a target card registered for selection, appended on every
    /// PrepareCardsToReceiveDrop call and emptied by ClearCardsWaitingForSelection.
    /// </summary>
    private List<PlayerCardOwner> owners = new List<PlayerCardOwner>();
    /// <summary>
    /// Ids dropped during this session, which SpawnUncreatedCards skips.
    /// </summary>
    private List<string> attachedCardIDs = new List<string>();

    private Action<MatchLogic.PlayerSelection> selectionCompleteCallback;
    /// <summary>
    /// Called by MatchInterrupt when the interrupt says the selection should stay up; the menu is
    /// then left open and subscribed.
    /// </summary>
    private Action<MatchLogic.PlayerSelection> continueWithoutClosingCallback;

    //Big card preservation
    private HandFanController.HandState defaultBigCardHandState = HandFanController.HandState.EXPANDED;
	private Card3D effectOriginCard;

    public override bool ShowBackButton { get { return false; } }
    public override bool AllowDeepInspectionWhileOpen { get { return true; }  }
    public override bool AllowHoverInspectionWhileOpen { get { return true; } }
    public override Card3D GetMainCard { get { return effectOriginCard; } }
    public bool IsAwaitingSelection { get { return awaitingSelection; } }

    /// <summary>
    /// True after a drop has sent an input update and the hand is locked; OnReturn does nothing
    /// while it is set, and only UnlimitedConfirm clears it.
    /// </summary>
    private bool isWaitingForUpdate;
    /// <summary>
    /// Copied from the originating CardAction's asOftenAsYouLike, and only assigned when that
    /// lookup yields a CardAction; like unlimitedReparent, it makes each drop send an input update
    /// and keeps UnlimitedConfirm subscribed.
    /// </summary>
    private bool canInterrupt;

    /// <summary>
    /// Owner of the first draggable card; when it is a HandController, board inspection hands the
    /// cards back to it instead of hiding them.
    /// </summary>
    private PlayerCardOwner primaryOwner;
    private Card3D currentSelectedParent = null;

    public void OpenWithSelectionRequest(PlayerSelection selectionRequest,
        Action<PlayerSelection> onFinished, Action<PlayerSelection> onContinueWithoutClosing)
    {
        // Counters are reset before anything else, so drops from an earlier request do not count
        // toward this one's minimum, maximum or per-target limits.
        reparentedOptions = 0;
        NumCardsReceivedByTarget.Clear();

        //Preserve incoming values
        currentSelectionRequest = selectionRequest;
        selectionCompleteCallback = onFinished;
        continueWithoutClosingCallback = onContinueWithoutClosing;

        draggableCardIDs.Clear();

        attachedCardIDs.Clear();

        // This subscription is removed in CompleteReparentingAction's normal path and in
        // MatchInterrupt's dismissing path.
        MatchNetworkParser.matchOperationInterrupt += MatchInterrupt;

        CardAction ca = NetworkMatchController.currentMatchInfo.GetAction(selectionRequest.originActionRefID) as CardAction;
        if(ca != null)
        {
            canInterrupt = ca.asOftenAsYouLike;
        }

        // A direct cast, so a variableSelection that is not a ReparentSelection throws
        // InvalidCastException here.
        reparentSelection = (MatchLogic.ReparentSelection)(selectionRequest.variableSelection);

        targetDetails = new List<TargetDetail>();
        isWaitingForUpdate = false;
        // The same condition guards both removals of this handler, so subscription and
        // unsubscription stay paired.
        if(reparentSelection.unlimitedReparent || canInterrupt)
        {
            MatchNetworkParser.unlimitedInputUpdate += UnlimitedConfirm;
        }

        // One TargetDetail per toParents entry; a repeated id gives repeated details, but
        // GetTargetCards skips repeats and ReportDrop's Find only ever increments the first.
        foreach(string s in reparentSelection.toParents)
        {
            targetDetails.Add(new TargetDetail() { id = s });
        }

        // Must run after reparentSelection and targetDetails are set, because it reads both of
        // them through SetupMessageBar and PrepareCardsToReceiveDrop.
        TakeCardsFromBoard(selectionRequest);

        tempHand.SetCardDraggability(true);

        Open();
    }

    float GetMessageBarYPos()
    {
        // The message bar is placed relative to the option cards, so that SelectionOverlayOpener
        // can keep it away from them.
        IEnumerable<string> cardSelectionIds = reparentSelection.reparentOptions.Select(X => X.entityID);
        return MonoSingleton<SelectionOverlayOpener>.instance.GetMessageBarYPos(cardSelectionIds);
    }

    private void SetupMessageBar()
    {
        Button.ButtonClickedEvent buttonEv = new Button.ButtonClickedEvent();
        buttonEv.AddListener(CompleteReparentingAction);
        // A done button is present from the start only when no attachment is required or the count
        // is unlimited; otherwise null is passed, and ReportDrop or OnReturn add the button once
        // reparentedOptions reaches the minimum.
        Button.ButtonClickedEvent doneEvent = (reparentSelection.minReparentedOptions == 0 || reparentSelection.unlimitedReparent) ? buttonEv : null;

        float yPos = GetMessageBarYPos();
        // With no location id the fixed key "match_attach_cards" is used; otherwise the string is
        // built from that id and the selection's locParams.
        if(string.IsNullOrEmpty(reparentSelection.variableSelectionSettings.plLocID))
            messageBar.Setup("match_attach_cards", null, doneEvent, yPos);

        else
            messageBar.Setup(dynamicStringProvider.UpdateSelectionLocStrings(reparentSelection.variableSelectionSettings.plLocID, reparentSelection.locParams), doneEvent, yPos);

    }

    /// <summary>
    /// Appends rather than replaces, so callers clear draggableCardIDs first; options already in
    /// attachedCardIDs are left out, and the others have their running animations stopped.
    /// </summary>
    private void SpawnUncreatedCards(List<ReparentOption> reparentOptions)
	{        
		foreach(ReparentOption op in reparentOptions)
        {
            if (attachedCardIDs.Contains(op.entityID)) continue;

            draggableCardIDs.Add(op.entityID);
            MonoSingleton<MatchManager>.instance.GetCard(op.entityID, BoardPos.PLAYER).positioner.StopAllAnimations();
        }        
    }

    private void ReturnCardsToBoard()
	{
        // Ends all input: the held cards go back, flags and ids are reset, drop and selection
        // registrations on options, targets and owners are cleared, and the bar closes.
        tempHand.ReturnHeldCards();
        currentSelectedParent = null;

        awaitingDrop = false;
        awaitingSelection = false;        
        draggableCardIDs.Clear();
		ClearCardsWaitingForDrop();
        ClearCardsWaitingForSelection();        
        messageBar.Close();
	}

	//Pulls cards out to the player's hand and displays them only. No callbacks will occur unless performed here.
	private void TakeCardsFromBoard(PlayerSelection playerSelection)
	{        		
		// The origin card is moved aside before the option cards are collected and handed to the
		// temp hand.
		MoveOriginCardToOriginMover(playerSelection.originCardEntityID);        
        
		SpawnUncreatedCards(((ReparentSelection)playerSelection.variableSelection).reparentOptions);

        // This indexes the first draggable id, so it throws ArgumentOutOfRangeException when there
        // are no options or every option is already attached.
        Card3D card = MonoSingleton<MatchManager>.instance.GetCard(draggableCardIDs[0], BoardPos.PLAYER);
        // A card whose owner is not a PlayerCardOwner leaves primaryOwner null, which makes
        // AssignDraggableCardsToTempHand assign the cards directly.
        primaryOwner = card.owner as PlayerCardOwner;

        AssignDraggableCardsToTempHand(primaryOwner);
        
        awaitingDrop = true;
        awaitingSelection = true;

        PrepareCardsToReceiveDrop();
        SetupMessageBar();
	}

    private void MoveOriginCardToOriginMover(string originCardEntityID)
    {
        // A null or empty id leaves effectOriginCard unchanged, which is null after any earlier
        // OnClose.
        if (!String.IsNullOrEmpty(originCardEntityID))
        {
            effectOriginCard = MonoSingleton<MatchManager>.instance.GetCard(originCardEntityID, BoardPos.PLAYER);

            if (effectOriginCard != null) {
                effectOriginCard.positioner.SetMover(originCardMover);
            }
        }
    }

    private void AssignDraggableCardsToTempHand(PlayerCardOwner currOwner)
    {
        // The attach type is set before cards arrive and is reset in OnClose.
        tempHand.SetAttachType(reparentSelection.attachType);
        
        if (currOwner != null)
        {
            // With an owner, the temp hand takes the listed cards from it; otherwise each id is
            // looked up and the cards are assigned directly.
            tempHand.SetOwnerToProvideCards(currOwner, draggableCardIDs);
        }
        else
        {
            tempHand.AssignCardsToController(draggableCardIDs.Select(id => MonoSingleton<MatchManager>.instance.GetCard(id, BoardPos.PLAYER)));
        }
    }

    #region overridden methods

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        // The current state is saved before it is overwritten, so OnClose and OnLeave can restore
        // what the player had.
        defaultBigCardHandState = bigCardMenu.handState;
        bigCardMenu.handState = HandFanController.HandState.HIDDEN;

        base.OnOpen(PreviousMenu);

        inspectBoardButton.Show();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        tempHand.ResetAttachType();
        bigCardMenu.handState = defaultBigCardHandState;

        awaitingDrop = false;
        awaitingSelection = false;

        inspectBoardButton.Hide();

        // Uses Unity's object truth test, so a destroyed card counts as absent; the field is
        // nulled after this either way.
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

        // Return cards to their owner after inspection if opened the normal way. Otherwise put them into the temp hand.
        if (NextMenu is BoardInspectionMenu)
        {
            bigCardMenu.handState = defaultBigCardHandState;

            if (ShouldReturnCardsToOwnerForBoardInspection)
            {
                ReturnTempHandCardsToTrueOwner();
            }
            else
            {
                HideTempHandCards();
            }
        }

        messageBar.Close();
        
        base.OnLeave(NextMenu);
    }

    private bool ShouldReturnCardsToOwnerForBoardInspection
    {
        // Only a HandController owner can take its cards back and give them again through
        // SendTrueOwnerCardsToTempHand.
        get { return (primaryOwner is HandController); }
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        // While an input update is pending this returns before base.OnReturn, and the hand stays
        // locked until UnlimitedConfirm runs.
        if (isWaitingForUpdate) return;

        if (PreviousMenu is BoardInspectionMenu)
        {
            bigCardMenu.handState = HandFanController.HandState.HIDDEN;

            if (ShouldReturnCardsToOwnerForBoardInspection)
            {
                SendTrueOwnerCardsToTempHand();
            }
            else
            {
                ShowTempHandCards();
            }
        }

        // SetupMessageBar only gives a done button from the start for a zero minimum or unlimited
        // count, so the check below adds it back; for example, with a minimum of 1, a maximum of 3
        // and one drop made, the button reappears.
        SetupMessageBar();

        if (AllowEarlySubmit(reparentSelection))
        {
            Button.ButtonClickedEvent buttonClickEvent = new Button.ButtonClickedEvent();
            buttonClickEvent.AddListener(CompleteReparentingAction);

            if (reparentedOptions >= reparentSelection.minReparentedOptions)
            {
                messageBar.ShowDoneButton(buttonClickEvent);
            }
        }

        tempHand.SetCardDraggability(true);
        inspectBoardButton.Show();

        base.OnReturn(PreviousMenu);
    }

    private void ReturnTempHandCardsToTrueOwner()
    {
        // The false argument is passed through to ReturnHeldCards; this is the board-inspection
        // counterpart of the full return in ReturnCardsToBoard.
        tempHand.ReturnHeldCards(false);
    }

    private void SendTrueOwnerCardsToTempHand()
    {
        // Takes back from primaryOwner the same draggable ids the temp hand held before
        // inspection.
        tempHand.SetOwnerToProvideCards(primaryOwner, draggableCardIDs);
    }

    #endregion

    #region ICardDropListener implementation

    public bool IsAwaitingDrop { get { return awaitingDrop; } }

    /// <summary>
    /// No card is ever refused as a drop.
    /// </summary>
    public bool IsCardBlocked(Card3D potentialDropCard) { return false; }

    public void ReportDrop(PlayerCardOwner newParent, Card3D droppedCard)
    {
        // A direct cast: the drop target must be a Card3D, or InvalidCastException is thrown.
        Card3D newParentCard = (Card3D)newParent;

        // Counts cards per target object; PrepareCardsToReceiveDrop checks this count against
        // maxReparentedOptions.
        if (NumCardsReceivedByTarget.ContainsKey(newParentCard))
        {
            NumCardsReceivedByTarget[newParentCard]++;
        }
        else
        {
            NumCardsReceivedByTarget.Add(newParentCard, 1);
        }
		
		// Only the first option with the dropped card's id receives the new parent, and that value
		// is what SelectInput later sends.
		for (int ii = 0; ii < reparentSelection.reparentOptions.Count; ii++)
        {
			if (reparentSelection.reparentOptions[ii].entityID == droppedCard.entityID)
            {
				reparentSelection.reparentOptions[ii].newParentEntityID = newParentCard.entityID;
				break;
			}
		}

        attachedCardIDs.Add(droppedCard.cardInfo.entityID);

        // This id-based count drives GetTargetCards, separately from the object-keyed dictionary
        // above.
        targetDetails.Find(target => target.id == newParentCard.entityID).receivedOptions++;
		reparentedOptions++;

		// Registrations are rebuilt after the counters change, so a target that has reached its
		// limit stops accepting drops.
		ClearCardsWaitingForDrop();
        PrepareCardsToReceiveDrop();

        Button.ButtonClickedEvent buttonClickEvent = null;
        if (AllowEarlySubmit(reparentSelection))
        {
            buttonClickEvent = new Button.ButtonClickedEvent();
            buttonClickEvent.AddListener(CompleteReparentingAction);

            if (reparentedOptions >= reparentSelection.minReparentedOptions)
            {
                messageBar.ShowDoneButton(buttonClickEvent);
            }
        }

        tempHand.SetCardForcedDraggableHighlight(droppedCard, false);

        // Auto-completion needs a count limit, so it is skipped when the count is unlimited. For
        // example, with a maximum of 2 and five options it fires on the second drop, and with a
        // maximum of 3 but one option it fires on the first.
        if(this.reparentSelection.autoComplete && !this.reparentSelection.unlimitedReparent)
        {
            if (reparentedOptions >= this.reparentSelection.maxReparentedOptions || reparentedOptions >= this.reparentSelection.reparentOptions.Count)
            {
                CompleteReparentingAction();
                return;
            }
        }

        // Each drop is reported at once, and the hand is locked and lowered with all registrations
        // cleared until UnlimitedConfirm answers.
        if(this.reparentSelection.unlimitedReparent || this.canInterrupt)
        {
            MatchUserOperations.SendInputUpdate(currentSelectionRequest);
			
            tempHand.SetCardDraggability(false);
            messageBar.SetButtonInteractability(false);
            tempHand.HoldDown = true;
            tempHand.LowerHand();

            inspectBoardButton.Hide();

            ClearCardsWaitingForSelection();
            ClearCardsWaitingForDrop();
            isWaitingForUpdate = true;
        }
    }
    #endregion
    public void CompleteReparentingAction()
    {
        // In this branch the input is sent but the menu stays open: events stay subscribed, cards
        // stay in the temp hand and no callback is called.
        if (currentSelectionRequest.KeepOpenThroughFlaggedInterrupts)
        {//Kind of a special/temporary edge case

            messageBar.Close();

            MatchUserOperations.SelectInput(currentSelectionRequest);
            MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions();

            tempHand.SetCardDraggability(false);

            return;
        }

        tempHand.HoldDown = false;

        // Handlers are removed before cards are returned and input is sent, so a network event
        // arriving during shutdown does not run against a closing menu.
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        if (this.reparentSelection.unlimitedReparent || this.canInterrupt)
        {
            MatchNetworkParser.unlimitedInputUpdate -= UnlimitedConfirm;
        }

        ReturnCardsToBoard();
        // Sends the request, including each option's newParentEntityID filled in by ReportDrop or
        // OnTimeExpired.
        MatchUserOperations.SelectInput(currentSelectionRequest);
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions();
        selectionCompleteCallback(currentSelectionRequest);
        Close();
    }

    private void PrepareCardsToReceiveDrop()
	{
        List<string> validTargets = GetTargetCards();

        List<Card3D> targetCards = new List<Card3D>();
        foreach(string id in validTargets)
        {
            Card3D parentTarget = MonoSingleton<MatchManager>.instance.GetCard(id, BoardPos.PLAYER);
            // A negative maxReparentedOptions means there is no per-card cap; otherwise a target
            // card that already holds that many drops is not prepared again.
            if (this.reparentSelection.maxReparentedOptions < 0 || !NumCardsReceivedByTarget.ContainsKey(parentTarget) || NumCardsReceivedByTarget[parentTarget] < this.reparentSelection.maxReparentedOptions)
            {
                parentTarget.PrepareForDrop(this);
                targetCards.Add(parentTarget);

                PlayerCardOwner owner = parentTarget.owner as PlayerCardOwner;
                if (owner != null)
                {
                    // The same owner can be added to the list several times across calls;
                    // ClearCardsWaitingForSelection clears each entry.
                    owner.RegisterCardForSelection(this, parentTarget);
                    owners.Add(owner);
                }
            }
        }

        BoardSelectionHelpers.SetupHighlightsForSelectableCards(targetCards);

        var registrator = new AttachmentSelectionRegistrationHelper();
        // Targets that GetTargetCards dropped keep no selection registration from earlier calls.
        registrator.UnregisterInvalidSelectionTargets(validTargets,targetDetails, MonoSingleton<MatchManager>.instance);
	}

    public void ReportSelection(Card3D selection)
    {
        // Shows the stack overlay for the chosen card unless the overlay is already open.
        if(!stackOverlay.isOpen)
            stackOverlay.Show(selection);
    }

    #region Early submit stuff
    private bool AllowEarlySubmit(ReparentSelection reparentSel)
    {
        // True for an unlimited count or a real range; for example, a minimum of 1 and a maximum
        // of 3 give true, while a minimum and maximum of 2 give false, so there is no done button
        // after drops.
        return reparentSel.unlimitedReparent || reparentSel.minReparentedOptions < reparentSel.maxReparentedOptions;
    }

    #endregion

    /// <summary>
    /// Worked example: targets A, B and C with maxRecvPerTarget 1 and maxTargets 2, after one drop
    /// each on A and B. A and B fail the per-target test, C is added, and then two receiving
    /// targets reach maxTargets, so C is removed and the result is empty.
    /// </summary>
    private List<string> GetTargetCards()
    {
        List<string> output = new List<string>();
        int numReceivingDrops = 0;
        foreach(TargetDetail d in targetDetails)
        {
            if (output.Contains(d.id)) continue;

            if (d.receivedOptions > 0)
                numReceivingDrops += 1;

            // When the count is unlimited, every distinct target stays in the list regardless of
            // how many it has received.
            if (d.receivedOptions < reparentSelection.maxRecvPerTarget || reparentSelection.unlimitedReparent)
                output.Add(d.id);
        }        

        if(numReceivingDrops >= reparentSelection.maxTargets)
        {
            foreach (TargetDetail d in targetDetails)
            {//Can't move this earlier, gotta increment + check the count.
                if(d.receivedOptions == 0 && output.Contains(d.id))
                {
                    output.Remove(d.id);
                }
            }
        }
        return output;
    }

    #region Card Altering methods

    private void ClearCardsWaitingForDrop()
    {
		// Clears every option and every target, whatever its current state.
		foreach (ReparentOption op in reparentSelection.reparentOptions)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(op.entityID, BoardPos.PLAYER);
            card.StopWaitingForDrop();
        }

        foreach (string s in reparentSelection.toParents)
        {
            Card3D parentTarget = MonoSingleton<MatchManager>.instance.GetCard(s, BoardPos.PLAYER);
            parentTarget.StopWaitingForDrop();
        }
    }

    private void ClearCardsWaitingForSelection()
    {
        foreach (var owner in owners)
        {
            owner.ClearSelectionRequest();
        }

        owners.Clear();
    }
    #endregion
    #region Hidden Card method

    private void HideTempHandCards()
    {
        // Captures the temp hand's cards so ShowTempHandCards can move them back;
        // ShowTempHandCards needs this to have run first, since it iterates hiddenCards and then
        // nulls it.
        hiddenCards = tempHand.GetOwnedCards();
        foreach (Card3D card in hiddenCards)
        {
            card.positioner.SetMover(hiddenCardMover);
        }
    }

    private void ShowTempHandCards()
    {
        foreach (Card3D card in hiddenCards)
        {
            // Each hidden card goes back to the mover it had before hiddenCardMover, with false
            // passed through.
            card.positioner.GoToPreviousMover(false);
        }
        hiddenCards = null;
    }
    #endregion
    #region Reponse to actions

    private IEnumerable<Card3D> hiddenCards;

    /// <summary>
    /// Total drops this session, compared against the minimum and maximum and reset on each open.
    /// </summary>
    private int reparentedOptions;

    private List<TargetDetail> targetDetails;

    public void OnTimeExpired()
    {
        // Menus are closed back to this one and dragged cards recalled before the tally, so the
        // counts only reflect finished drops.
        CloseUntilOnTriggeringMenu();
        tempHand.RecallDraggedCards();

        Dictionary<string, int> from = new Dictionary<string, int>();
        Dictionary<string, int> to = new Dictionary<string, int>();

        foreach (string s in reparentSelection.fromParents)
        {
            if (!from.ContainsKey(s)) from.Add(s, 0);
        }

        foreach (string s in reparentSelection.toParents)
        {
            if (!to.ContainsKey(s)) to.Add(s, 0);
        }

        int total = 0;
        // Only options with a non-empty new parent that differs from the current parent count as
        // moved, adding to total and to their from and to entries.
        foreach (ReparentOption op in reparentSelection.reparentOptions)
        {
            if (!string.IsNullOrEmpty(op.newParentEntityID) && op.newParentEntityID != op.parentEntityID)
            {
                total++;
                if (!String.IsNullOrEmpty(op.parentEntityID) && from.ContainsKey(op.parentEntityID))
                    from[op.parentEntityID]++;

                if (!String.IsNullOrEmpty(op.newParentEntityID) && to.ContainsKey(op.newParentEntityID))
                    to[op.newParentEntityID]++;
            }
        }

        // Below the minimum, unassigned options are filled in with the first key in `to` that has
        // room. Example: minimum 2, one target A, maxRecvPerTarget 1 and no drops. The first
        // option gets A and total is 1; the second finds A full and stays unassigned, but total
        // still becomes 2, which ends the loop.
        if (total < reparentSelection.minReparentedOptions)
        {
            if (reparentSelection.fromParents.Count == 0)
            {
                foreach (ReparentOption op in reparentSelection.reparentOptions)
                {
                    if (string.IsNullOrEmpty(op.newParentEntityID))
                    {
                        foreach (string s in to.Keys)
                        {
                            if (to[s] < reparentSelection.maxRecvPerTarget)
                            {
                                to[s]++;
                                op.newParentEntityID = s;
                                break;
                            }
                        }

                        total++;
                    }

                    if (total >= reparentSelection.minReparentedOptions)
                        break;
                }
            }
            else
            {
                foreach (ReparentOption op in reparentSelection.reparentOptions)
                {
                    if (string.IsNullOrEmpty(op.newParentEntityID))
                    {
                        // When options have source parents, an option whose parent has already
                        // sent maxSentPerParent is skipped and does not count toward total.
                        if (from.ContainsKey(op.parentEntityID)
                            && from[op.parentEntityID] >= reparentSelection.maxSentPerParent)
                            continue;

                        foreach (string s in to.Keys)
                        {
                            if (to[s] < reparentSelection.maxRecvPerTarget)
                            {
                                to[s]++;
                                op.newParentEntityID = s;
                                if (!String.IsNullOrEmpty(op.parentEntityID) && from.ContainsKey(op.parentEntityID))
                                    from[op.parentEntityID]++;
                                break;
                            }
                        }

                        total++;
                    }

                    if (total >= reparentSelection.minReparentedOptions)
                        break;
                }
            }
        }

        CompleteReparentingAction();
    }

    private void MatchInterrupt(bool shouldNotDismissSelection)
    {
        // A non-dismissing interrupt only notifies the caller; the menu stays open with its
        // handlers in place.
        if (shouldNotDismissSelection)
        {
            continueWithoutClosingCallback(currentSelectionRequest);
            return;
        }
        
        // Same teardown as CompleteReparentingAction, except that no input is sent.
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        if (this.reparentSelection.unlimitedReparent || this.canInterrupt)
        {
            MatchNetworkParser.unlimitedInputUpdate -= UnlimitedConfirm;
        }
        tempHand.HoldDown = false;
        
        ReturnCardsToBoard();
        MonoSingleton<MatchManager>.instance.ReEvaluateCardsForPossibleActions();
        selectionCompleteCallback(currentSelectionRequest);
        Close();
    }

    private void UnlimitedConfirm()
    {
        // Reverses the lock from ReportDrop; the highlights and drop targets are rebuilt because
        // that lock cleared them.
        isWaitingForUpdate = false;

        tempHand.SetCardDraggability(true);
        messageBar.SetButtonInteractability(true);
        tempHand.HoldDown = false;
        tempHand.RaiseHand();

        inspectBoardButton.Show();

        tempHand.ReEvaluateSelectionHighlightsOfOwnedCards();
        this.PrepareCardsToReceiveDrop();//Now highlights cards properly
    }
    /// <summary>
    /// The same refresh as UnlimitedConfirm, but without unlocking the hand or the bar.
    /// </summary>
    private void NonUnlimitedConfirm()
    {
        tempHand.ReEvaluateSelectionHighlightsOfOwnedCards();
        PrepareCardsToReceiveDrop();
    }



    /// <summary>
    /// Per target id, the number of cards dropped on it, read by GetTargetCards and
    /// AttachmentSelectionRegistrationHelper.
    /// </summary>
    public class TargetDetail
    {
        public string id;
        public int receivedOptions;
    }

	/// <summary>
	/// Keyed by card object and cleared on each open.
	/// </summary>
	Dictionary<Card3D, int> NumCardsReceivedByTarget = new Dictionary<Card3D, int>();	
    #endregion
}
