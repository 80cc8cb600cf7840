/*
 * Runs a battle menu where the player moves attached cards from parent cards onto target cards to
 * answer a server selection request, then reports the result. OpenWithSelectionRequest stores the
 * request, subscribes to the network parser's interrupt and input-update events, and builds zeroed
 * per-parent send counters and per-target receive counters. Picking a parent (ReportSelection)
 * loads its attached cards into the temporary hand and arms valid receivers. Each ReportDrop
 * writes the new parent onto the matching ReparentOption, updates the counters and then either
 * completes or sends an input update. The counters and numReparentedOptions are shared state read
 * by GetSelectableCards, GetValidReceivers and the submit checks. CompleteReparentingAction,
 * MatchInterrupt and OnTimeExpired end the menu by clearing handlers and highlights and calling
 * the finish callback.
 */
using MatchLogic;
using RainierClientSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.CardViewer;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cards and owners call back into this menu through ReportSelection and ReportDrop after it
/// registers with them through RegisterCardForSelection and PrepareForDrop, and they read the two
/// awaiting flags.
/// </summary>
public class ReparentCardMenu : BattleMenu, IBoardSelectionListener, ICardDropListener, ISelectionRequestHandler
{
    [SerializeField]
    private CentralMessageBar messageBar;

    [SerializeField]
    private ReparentHandController tempHand;

    [SerializeField]
    private AnimatedSetActive inspectBoardButton;

    [SerializeField]
    private CardMover originCardMover;

    /// <summary>
    /// Cast from the request's variableSelection; its reparentOptions entries get newParentEntityID
    /// and wasReparented written as cards are dropped.
    /// </summary>
    private ReparentSelection reparentSelection;
    private PlayerSelection currentSelectionRequest;
    private Action<PlayerSelection> selectionCompleteCallback;
    private Card3D effectOriginCard;
    /// <summary>
    /// Parent whose attached cards are currently loaded into tempHand; null when no parent is
    /// picked.
    /// </summary>
    private Card3D currentSelectedParent;
    /// <summary>
    /// Entity IDs of every reparent option, rebuilt on each SetupSelectableCards and handed to
    /// tempHand with the chosen parent.
    /// </summary>
    private List<string> draggableCardIDs = new List<string>();
    /// <summary>
    /// Owners registered for selection, kept so ClearCardsWaitingForSelection can undo exactly
    /// those registrations.
    /// </summary>
    private List<PlayerCardOwner> owners = new List<PlayerCardOwner>();
    /// <summary>
    /// Set after a drop in unlimited or interruptible mode and cleared by UnlimitedConfirm; while
    /// it is set, OnReturn does nothing.
    /// </summary>
    private bool isWaitingForUpdate = false;
    private bool canInterrupt = false;
    /// <summary>
    /// Net count of options moved off their original parent: a first move adds one, a return to the
    /// original parent subtracts one, and a move between targets leaves it unchanged.
    /// </summary>
    private int numReparentedOptions = 0;
    private List<TargetDetail> receiverDetails = new List<TargetDetail>();
    private List<ParentDetail> senderDetails = new List<ParentDetail>();

    public override bool ShowBackButton
    {
        get { return false; }
    }

    public override bool AllowDeepInspectionWhileOpen
    {
        get { return true; }
    }

    public override bool AllowHoverInspectionWhileOpen
    {
        get { return true; }
    }

    public override Card3D GetMainCard
    {
        get { return effectOriginCard; }
    }

    /// <summary>
    /// Counters are rebuilt here before SetupSelectableCards reads them.
    /// SetSubmitButtonInteractability runs again after Open because it only enables the button once
    /// this menu is the navigator's current menu.
    /// </summary>
    public void OpenWithSelectionRequest(PlayerSelection selectionRequest, Action<PlayerSelection> onFinished, Action<PlayerSelection> onContinueWithoutClosing)
    {
        awaitingSelection = true;
        currentSelectionRequest = selectionRequest;
        selectionCompleteCallback = onFinished;
        reparentSelection = (ReparentSelection)selectionRequest.variableSelection;
        numReparentedOptions = 0;
        // MatchInterrupt stays subscribed until CompleteReparentingAction or MatchInterrupt
        // removes it.
        MatchNetworkParser.matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Combine(MatchNetworkParser.matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));

        var actionWithOptions = NetworkMatchController.currentMatchInfo.GetAction(selectionRequest.originActionRefID) as CardAction;
        if (actionWithOptions != null)
        {
            canInterrupt = actionWithOptions.asOftenAsYouLike;
        }

  
        isWaitingForUpdate = false;
        // Each open adds one confirm handler after dropping any left from an earlier open.
        RemoveConfirmHandlers();
        // In unlimited or interruptible mode each drop locks input, and UnlimitedConfirm unlocks
        // it when the update arrives; otherwise NonUnlimitedConfirm only refreshes highlights.
        if (reparentSelection.unlimitedReparent || canInterrupt)
        {
            MatchNetworkParser.unlimitedInputUpdate = (UnityEngine.Events.UnityAction)Delegate.Combine(MatchNetworkParser.unlimitedInputUpdate, new UnityEngine.Events.UnityAction(UnlimitedConfirm));
        }
        else
        {
            MatchNetworkParser.unlimitedInputUpdate = (UnityEngine.Events.UnityAction)Delegate.Combine(MatchNetworkParser.unlimitedInputUpdate, new UnityEngine.Events.UnityAction(NonUnlimitedConfirm));
        }

        if (!string.IsNullOrEmpty(selectionRequest.originCardEntityID))
        {
            effectOriginCard = MatchManager.instance.GetCard(selectionRequest.originCardEntityID);
            if (effectOriginCard != null)
            {
                effectOriginCard.positioner.SetMover(originCardMover);
            }
        }

        // Each parent and target starts at a count of zero; later lookups use List.Find, which
        // returns the first entry with a matching ID.
        senderDetails = reparentSelection.fromParents.Select(source => new ParentDetail { id = source }).ToList();
        receiverDetails = reparentSelection.toParents.Select(target => new TargetDetail { id = target }).ToList();

        SetupSelectableCards();
        tempHand.SetCardDraggability(true);
        Open();
        SetSubmitButtonInteractability();
    }

    /// <summary>
    /// Rebuilds the message bar and the highlighting of selectable parents from the current
    /// counters; it runs after every selection, drop, return and confirm. Earlier owner
    /// registrations are cleared first so owners does not grow across calls.
    /// </summary>
    private void SetupSelectableCards()
    {
        ClearCardsWaitingForSelection();
        Button.ButtonClickedEvent submitCallback = new Button.ButtonClickedEvent();
        submitCallback.AddListener(CompleteReparentingAction);
        // The submit callback is withheld when a minimum is required, is not yet met, and the mode
        // is not unlimited; for example, a minimum of 2 with 1 card moved gives a null callback.
        var actualCallback = CurrSelectionRequiresReparent && !AreSubmissionRequirementsMet() && !reparentSelection.unlimitedReparent ? null : submitCallback;

        if (string.IsNullOrEmpty(reparentSelection.variableSelectionSettings.plLocID))
        {
            messageBar.Setup("match_move_attached_cards_around", null, actualCallback, GetMessageBarYPos());
        }
        else
        {
            string max = dynamicStringProvider.UpdateSelectionLocStrings(reparentSelection.variableSelectionSettings.plLocID, reparentSelection.locParams);
            messageBar.Setup(max, actualCallback, GetMessageBarYPos());
        }


        SetSubmitButtonInteractability();
        draggableCardIDs.Clear();
        foreach (ReparentOption reparentOption in reparentSelection.reparentOptions)
        {
            draggableCardIDs.Add(reparentOption.entityID);
        }
        var validSelectableCards = GetSelectableCards();
        if (validSelectableCards.Count > 0)
        {
            // A single selectable parent with nothing picked is chosen automatically.
            // ReportSelection then calls back in here with currentSelectedParent set, and
            // GetSelectableCards excludes that parent, so the auto-pick does not repeat. The owner
            // is added to owners so it is cleared later.
            if (validSelectableCards.Count == 1 && currentSelectedParent == null)
            {
                owners.Add((PlayerCardOwner)MatchManager.instance.GetCard(validSelectableCards[0]).owner);
                ReportSelection(MatchManager.instance.GetCard(validSelectableCards[0]));
            }
            else
            {
                List<Card3D> potentialCards = new List<Card3D>();
                foreach (string cardEntityID in validSelectableCards)
                {
                    Card3D card = MatchManager.instance.GetCard(cardEntityID);
                    potentialCards.Add(card);
                    // Cards whose owner is not a PlayerCardOwner are still highlighted but never
                    // registered for selection.
                    PlayerCardOwner cardOwner = card.owner as PlayerCardOwner;
                    if (cardOwner != null)
                    {
                        cardOwner.RegisterCardForSelection(this, card, true);
                        owners.Add(cardOwner);
                    }
                }
                BoardSelectionHelpers.SetupHighlightsForSelectableCards(potentialCards);
            }
        }
    }

    private bool CurrSelectionRequiresReparent
    {
        get { return reparentSelection.minReparentedOptions > 0; }
    }

    private float GetMessageBarYPos()
    {
        // The bar's vertical position comes from the overlay opener, based on the entity IDs of
        // all option cards.
        IEnumerable<string> optionEntityIDs = reparentSelection.reparentOptions.Select((ReparentOption option) => option.entityID);
        return MonoSingleton<SelectionOverlayOpener>.instance.GetMessageBarYPos(optionEntityIDs);
    }

    /// <summary>
    /// A parent is selectable when it is not the current parent, is not already listed, is under
    /// maxSentPerParent (or the mode is unlimited), and still has at least one option card
    /// attached. The Contains check skips repeated IDs, so their counts are not added again.
    /// </summary>
    private List<string> GetSelectableCards()
    {
        List<string> selectableParents = new List<string>();
        int parentsThatSent = 0;
        foreach (ParentDetail senderDetail in senderDetails)
        {
            if ((currentSelectedParent == null || string.Compare(senderDetail.id, currentSelectedParent.entityID) != 0) && !selectableParents.Contains(senderDetail.id))
            {
                if (senderDetail.numSentOptions > 0)
                {
                    parentsThatSent++;
                }
                if (senderDetail.numSentOptions < reparentSelection.maxSentPerParent || reparentSelection.unlimitedReparent)
                {
                    var card = MatchManager.instance.GetCard(senderDetail.id);
                    if (reparentSelection.reparentOptions.Any(movableChild => card.IsCardAttached(movableChild.entityID)))
                    {
                        selectableParents.Add(senderDetail.id);
                    }
                }
            }
        }
        // Once parentsThatSent reaches maxSelectionParents, only parents that have already sent
        // stay selectable. Example: with a cap of 1, A has sent 1 and B has sent 0, so B is
        // removed. The count skips the current parent, and this cap applies even in unlimited
        // mode.
        if (parentsThatSent >= reparentSelection.maxSelectionParents)
        {
            foreach (ParentDetail senderDetail in senderDetails)
            {
                if (senderDetail.numSentOptions == 0 && selectableParents.Contains(senderDetail.id))
                {
                    selectableParents.Remove(senderDetail.id);
                }
            }
        }
        return selectableParents;
    }

    /// <summary>
    /// Mirrors GetSelectableCards for targets, using maxRecvPerTarget for the per-target cap and
    /// maxTargets for the number of distinct targets.
    /// </summary>
    private List<string> GetValidReceivers()
    {
        List<string> validReceivers = new List<string>();
        int targetsThatReceived = 0;
        foreach (TargetDetail receiverDetail in receiverDetails)
        {
            if (!validReceivers.Contains(receiverDetail.id))
            {
                if (receiverDetail.numReceivedOptions > 0)
                {
                    targetsThatReceived++;
                }
                if (receiverDetail.numReceivedOptions < reparentSelection.maxRecvPerTarget || reparentSelection.unlimitedReparent)
                {
                    validReceivers.Add(receiverDetail.id);
                }
            }
        }
        // The distinct-target cap is skipped in unlimited mode. Example: with maxTargets 2, T1 and
        // T2 have received and T3 has not, so T3 drops out.
        if (targetsThatReceived >= reparentSelection.maxTargets && !reparentSelection.unlimitedReparent)
        {
            foreach (TargetDetail receiverDetail in receiverDetails)
            {
                if (receiverDetail.numReceivedOptions == 0 && validReceivers.Contains(receiverDetail.id))
                {
                    validReceivers.Remove(receiverDetail.id);
                }
            }
        }
        return validReceivers;
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);
        inspectBoardButton.Show();
    }

    /// <summary>
    /// Returns the origin card to its owner and forgets it, so a later open starts from the new
    /// request's origin card.
    /// </summary>
    public override void OnClose(BattleMenu NextMenu)
    {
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

    /// <summary>
    /// When another menu covers this one, held cards go back to the board and the bar closes;
    /// OnReturn rebuilds both.
    /// </summary>
    public override void OnLeave(BattleMenu NextMenu)
    {
        inspectBoardButton.Hide();
        if (currentSelectedParent != null)
        {
            tempHand.ReturnHeldCards(true);
        }
        messageBar.Close();
        base.OnLeave(NextMenu);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        // While a drop's input update is pending, returning skips everything, including
        // base.OnReturn, and UnlimitedConfirm restores the view instead.
        if (isWaitingForUpdate)
        {
            return;
        }
        inspectBoardButton.Show();
        base.OnReturn(PreviousMenu);
        // OnLeave sent the held cards back, so the previous parent is selected again to reload
        // them and re-arm the receivers.
        if (currentSelectedParent != null)
        {
            var temp = currentSelectedParent;
            currentSelectedParent = null;
            ReportSelection(temp);
        }
        else
        {
            SetupSelectableCards();
        }


        if (effectOriginCard != null)
        {
            // The origin card's positioner history is cleared before the mover is set again.
            effectOriginCard.positioner.ClearHistory();
            effectOriginCard.positioner.SetMover(originCardMover);
        }
    }

    private bool awaitingSelection = false;
    private bool awaitingDrop = false;

    public bool IsAwaitingSelection
    {
        get { return awaitingSelection; }
    }

    /// <summary>
    /// Switching to a different parent first returns the held cards of the old one. The chosen
    /// parent stops waiting for a drop and is left out of the receivers, so a card cannot be
    /// dropped back on the card it is taken from through this path.
    /// </summary>
    public void ReportSelection(Card3D selection)
    {
        awaitingDrop = true;
        if (currentSelectedParent != null && currentSelectedParent != selection)
        {
            tempHand.ReturnHeldCards(true);
        }
        currentSelectedParent = selection;
        tempHand.SetParentCard(selection, draggableCardIDs);
        selection.StopWaitingForDrop();
        var validReceivers = GetValidReceivers();
        foreach (string targetEntityID in validReceivers)
        {
            Card3D card = MatchManager.instance.GetCard(targetEntityID);
            if (!string.Equals(targetEntityID, selection.entityID))
            {
                card.PrepareForDrop(this);
            }
        }

        SetupSelectableCards();
    }

    public bool IsAwaitingDrop
    {
        get { return awaitingDrop; }
    }

    /// <summary>
    /// Always false, so no receiver is refused here; limits come from which cards GetValidReceivers
    /// arms.
    /// </summary>
    public bool IsCardBlocked(Card3D potentialDropCard)
    {
        return false;
    }

    /// <summary>
    /// The option is found by the dropped card's entity ID. An empty newParentEntityID means the
    /// card is still on its original parent, so dropping it back on that parent resets the field to
    /// empty. wasReparented stays true even after such a return.
    /// </summary>
    public void ReportDrop(PlayerCardOwner newParent, Card3D droppedCard)
    {
        Card3D receiver = (Card3D)newParent;
        bool cardReturnedToOriginalParent = false;
        bool currentParentIsOriginalParent = false;
        for (int i = 0; i < reparentSelection.reparentOptions.Count; i++)
        {
            ReparentOption reparentOption = reparentSelection.reparentOptions[i];
            if (reparentOption.entityID == droppedCard.entityID)
            {
                cardReturnedToOriginalParent = reparentOption.parentEntityID == receiver.entityID;
                currentParentIsOriginalParent = reparentOption.newParentEntityID == "";
                reparentSelection.reparentOptions[i].newParentEntityID = (cardReturnedToOriginalParent ? "" : receiver.entityID);
                reparentSelection.reparentOptions[i].wasReparented = true;
                break;
            }
        }

        // The sender is the parent currently held in tempHand, which is where the dropped card sat
        // just before this drop.
        string senderID = currentSelectedParent.entityID;
        string receiverID = receiver.entityID;
        ParentDetail senderDetail = senderDetails.Find((ParentDetail parent) => parent.id == senderID);
        UpdateSentAndReceivedCounts(receiverID, senderID, cardReturnedToOriginalParent, currentParentIsOriginalParent, senderDetail);

        // All targets are disarmed and then only those still valid under the new counts are
        // re-armed, again leaving out the current parent.
        ClearCardsWaitingForDrop();
        var validReceivers = GetValidReceivers();
        foreach (string targetEntityID in validReceivers)
        {
            Card3D card = MatchManager.instance.GetCard(targetEntityID);
            if (!string.Equals(targetEntityID, currentSelectedParent.entityID))
            {
                card.PrepareForDrop(this);
            }
        }
        
        SetupSelectableCards();
        SetupSubmitMessageBar();
        // A sender that hits its per-parent cap outside unlimited mode is deselected and its cards
        // go back.
        if (senderDetail.numSentOptions >= reparentSelection.maxSentPerParent && !reparentSelection.unlimitedReparent)
        {
            tempHand.ReturnHeldCards(true);
            currentSelectedParent = null;
        }

        // autoComplete finishes at once when the moved count reaches maxReparentedOptions or the
        // number of options; for example, max 2 with two cards moved submits without the button.
        if (reparentSelection.autoComplete && !reparentSelection.unlimitedReparent && (numReparentedOptions >= reparentSelection.maxReparentedOptions || numReparentedOptions >= reparentSelection.reparentOptions.Count))
        {
            CompleteReparentingAction();
        }
        else
        {
            // Otherwise the server receives an input update with an empty value. In unlimited or
            // interruptible mode the hand, button, inspect button and highlights stay locked until
            // UnlimitedConfirm.
            MatchUserOperations.SendInputUpdate(currentSelectionRequest, "");

            if (reparentSelection.unlimitedReparent || canInterrupt)
            {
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
    }

    /// <summary>
    /// Handles three cases. Example: A holds card x, and x is dropped on T, giving A sent 1, T
    /// received 1 and a count of 1. Then, from T, x is dropped on U: T goes to 0 and U to 1. Then,
    /// from U, x is dropped on A: A's sent count goes to 0, U goes to 0 and the count goes to 0.
    /// </summary>
    private void UpdateSentAndReceivedCounts(string receiverID, string senderID, bool cardReturnedToOriginalParent, bool currentParentIsOriginalParent, ParentDetail senderDetail)
    {
        if (cardReturnedToOriginalParent)
        {
            // On a return, the receiver is the original parent, so its sent count is found among
            // the senders. The card leaves the target it sat on, which is the current parent's ID.
            senderDetails.Find((ParentDetail parent) => parent.id == receiverID).numSentOptions--;
            receiverDetails.Find((TargetDetail parent) => parent.id == senderID).numReceivedOptions--;
            numReparentedOptions--;
        }
        else if (!currentParentIsOriginalParent)
        {
            receiverDetails.Find((TargetDetail parent) => parent.id == senderID).numReceivedOptions--;
            receiverDetails.Find((TargetDetail parent) => parent.id == receiverID).numReceivedOptions++;
        }
        else
        {
            receiverDetails.Find((TargetDetail target) => target.id == receiverID).numReceivedOptions++;
            senderDetail.numSentOptions++;
            numReparentedOptions++;
        }
    }

    /// <summary>
    /// The bar is rebuilt with submit text only once the minimum is reached; below it, the bar set
    /// by SetupSelectableCards stays.
    /// </summary>
    private void SetupSubmitMessageBar()
    {
        Button.ButtonClickedEvent button = new Button.ButtonClickedEvent();
        button.AddListener(CompleteReparentingAction);
        if (numReparentedOptions >= reparentSelection.minReparentedOptions)
        {
            if (string.IsNullOrEmpty(reparentSelection.variableSelectionSettings.plLocID))
            {
                messageBar.Setup("match_attach_cards", null, button, 1f);
            }
            else
            {
                string msg = dynamicStringProvider.UpdateSelectionLocStrings(reparentSelection.variableSelectionSettings.plLocID, reparentSelection.locParams);
                messageBar.Setup(msg, button, 1f);
            }
        }
        SetSubmitButtonInteractability();
    }

    private void SetSubmitButtonInteractability()
    {
        bool submitButtonInteractable = AreSubmissionRequirementsMet() && navigator.IsCurrentMenuOfType<ReparentCardMenu>();
        messageBar.SetButtonInteractability(submitButtonInteractable);
    }

    /// <summary>
    /// The net move count is checked first, then the count from the final arrangement, which can be
    /// lower.
    /// </summary>
    private bool AreSubmissionRequirementsMet()
    {
        if (numReparentedOptions < reparentSelection.minReparentedOptions)
        {
            return false;
        }
            
        return CalculateFinalCardMovementChangeCount() >= reparentSelection.minReparentedOptions;
    }

    /// <summary>
    /// Groups cards by parent ID joined with cardSourceID and sums only positive net changes, so
    /// trading identical cards counts as nothing. Example: one S copy moves A to B, giving A+S at
    /// -1 and B+S at +1, a total of 1. If another S copy also moves B to A, both keys net to 0, a
    /// total of 0.
    /// </summary>
    private int CalculateFinalCardMovementChangeCount()
    {
        int movementCount = 0;
        Dictionary<string, int> originalPositionCount = new Dictionary<string, int>();

        foreach (ReparentOption reparentOption in reparentSelection.reparentOptions)
        {
            if (reparentOption.newParentEntityID != "")
            {
                Card3D movedCard = MatchManager.instance.GetCard(reparentOption.entityID);
                string originalParentKey = reparentOption.parentEntityID + movedCard.cardInfo.cardSourceID;
                string newParentKey = reparentOption.newParentEntityID + movedCard.cardInfo.cardSourceID;

                if (originalPositionCount.ContainsKey(originalParentKey))
                    originalPositionCount[originalParentKey] -= 1;
                else
                    originalPositionCount.Add(originalParentKey, -1);

                if (originalPositionCount.ContainsKey(newParentKey))
                    originalPositionCount[newParentKey] += 1;
                else
                    originalPositionCount.Add(newParentKey, 1);
            }
        }

        foreach (string key in originalPositionCount.Keys)
        {
            if (originalPositionCount[key] > 0)
            {
                movementCount += originalPositionCount[key];
            }
        }

        return movementCount;
    }

    private bool AllowSubmit()
    {
        return false;
    }

    /// <summary>
    /// Handlers are removed first so neither confirm handler nor MatchInterrupt runs on this menu
    /// afterwards. The choices are sent through SelectInput before the finish callback and Close.
    /// </summary>
    public void CompleteReparentingAction()
    {
        tempHand.HoldDown = false;
        RemoveConfirmHandlers();
        MatchNetworkParser.matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Remove(MatchNetworkParser.matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));
        if (currentSelectedParent != null)
        {
            tempHand.ReturnHeldCards(true);
        }
        currentSelectedParent = null;
        awaitingDrop = false;
        awaitingSelection = false;
        ClearCardsWaitingForDrop();
        ClearCardsWaitingForSelection();
        messageBar.Close();
        MatchUserOperations.SelectInput(currentSelectionRequest, "");
        MatchManager.instance.ReEvaluateCardsForPossibleActions(false);
        selectionCompleteCallback(currentSelectionRequest);
        Close();
    }

    /// <summary>
    /// Disarms every target in toParents, whether or not it was armed.
    /// </summary>
    private void ClearCardsWaitingForDrop()
    {
        foreach (string targetEntityID in reparentSelection.toParents)
        {
            MatchManager.instance.GetCard(targetEntityID).StopWaitingForDrop();
        }
    }

    private void ClearCardsWaitingForSelection()
    {
        foreach (PlayerCardOwner owner in owners)
        {
            owner.ClearSelectionRequest();
        }
        owners.Clear();
    }

    /// <summary>
    /// Unmoved options are assigned to toParents in order until the minimum is met.
    /// autoAssignedCount is never reset, so after the first target fills, each assignment advances
    /// j. Example: minimum 3, nothing moved, maxRecvPerTarget 2 and targets T1, T2: options go to
    /// T1, T1, then T2.
    /// </summary>
    public void OnTimeExpired()
    {
        CloseUntilOnTriggeringMenu();
        tempHand.RecallDraggedCards();
        int reparentedCount = 0;
        for (int i = 0; i < reparentSelection.reparentOptions.Count(); i++)
        {
            if (!string.IsNullOrEmpty(reparentSelection.reparentOptions[i].newParentEntityID))
            {
                reparentedCount++;
            }
        }
        int autoAssignedCount = 0;

        for (int j = 0, k = 0; reparentedCount < reparentSelection.minReparentedOptions && j < reparentSelection.toParents.Count() && k < reparentSelection.reparentOptions.Count(); k++)
        {
            if (!string.IsNullOrEmpty(reparentSelection.reparentOptions[k].newParentEntityID))
            {
                continue;
            }
            reparentSelection.reparentOptions[k].newParentEntityID = reparentSelection.toParents[j];
            reparentedCount++;
            autoAssignedCount++;
            if (autoAssignedCount >= reparentSelection.maxRecvPerTarget)
            {
                j++;
            }
        }
        CompleteReparentingAction();
    }

    /// <summary>
    /// Tears down the menu like CompleteReparentingAction but sends no SelectInput; the finish
    /// callback still runs.
    /// </summary>
    private void MatchInterrupt(bool shouldNotDismissSelection)
    {
        RemoveConfirmHandlers();
        MatchNetworkParser.matchOperationInterrupt = (UnityEngine.Events.UnityAction<bool>)Delegate.Remove(MatchNetworkParser.matchOperationInterrupt, new UnityEngine.Events.UnityAction<bool>(MatchInterrupt));
        if (currentSelectedParent != null)
        {
            tempHand.ReturnHeldCards(true);
        }
        tempHand.HoldDown = false;
        currentSelectedParent = null;
        awaitingDrop = false;
        awaitingSelection = false;
        ClearCardsWaitingForDrop();
        ClearCardsWaitingForSelection();
        messageBar.Close();
        MatchManager.instance.ReEvaluateCardsForPossibleActions(false);
        selectionCompleteCallback(currentSelectionRequest);
        Close();
    }

    /// <summary>
    /// Undoes the lock set in ReportDrop and re-selects the current parent so its receivers are
    /// armed under the new counts.
    /// </summary>
    private void UnlimitedConfirm()
    {
        isWaitingForUpdate = false;
        tempHand.SetCardDraggability(true);
        tempHand.HoldDown = false;
        tempHand.RaiseHand();
        inspectBoardButton.Show();
        tempHand.ReEvaluateSelectionHighlightsOfOwnedCards();
        SetupSelectableCards();
        SetSubmitButtonInteractability();
        if (currentSelectedParent != null)
        {
            ReportSelection(currentSelectedParent);
        }
    }

    private void NonUnlimitedConfirm()
    {
        tempHand.ReEvaluateSelectionHighlightsOfOwnedCards();
        SetupSelectableCards();
    }

    /// <summary>
    /// Both handlers are removed because only one was added; Delegate.Remove leaves the list
    /// unchanged when a handler is absent.
    /// </summary>
    private void RemoveConfirmHandlers()
    {
        MatchNetworkParser.unlimitedInputUpdate = (UnityEngine.Events.UnityAction)Delegate.Remove(MatchNetworkParser.unlimitedInputUpdate, new UnityEngine.Events.UnityAction(UnlimitedConfirm));
        MatchNetworkParser.unlimitedInputUpdate = (UnityEngine.Events.UnityAction)Delegate.Remove(MatchNetworkParser.unlimitedInputUpdate, new UnityEngine.Events.UnityAction(NonUnlimitedConfirm));
    }

    /// <summary>
    /// These detail types are classes, so the object returned by List.Find is changed in place by
    /// ++ and --.
    /// </summary>
    private class TargetDetail
    {
        public string id;
        public int numReceivedOptions;
    }

    private class ParentDetail
    {
        public string id;
        public int numSentOptions;
    }
}
