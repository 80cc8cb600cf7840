/*
 * Runs the drag-to-promote prompt. A selection request opens it, and the player answers by
 * dropping a bench card onto the active slot. OpenWithSelectionRequest sets the shared state: the
 * selection, the side whose slots are used, and the parked active card. The drop override lets
 * only valid bench cards be picked up. A drop (ReportDrop), a timeout (OnTimeExpired) or the
 * optional Done button all end in SubmitSelectionAndClose, which sends the selection and restores
 * the board. A match interrupt skips the send but still restores the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.GameSettings;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game menu in which the player is prompted to promote a benched Pokémon to active.
/// </summary>
public class ActivePromotionDragMenu : BattleMenu, ICardDropListener, ISelectionRequestHandler
{
    [SerializeField]
    [_Rainier.Scripts.Decorators.RequiredDecorator("Message Text")]
    private CentralMessageBar messageBar;

    [SerializeField]
    private ActiveController activeSlot;

    [SerializeField]
    private BenchController benchSlot;

    [SerializeField]
    private OpponentActiveController opponentActiveSlot;

    [SerializeField]
    private BenchController opponentBenchSlot;

    private PlayerSelection playerSelection;

    private EntitySelection entitySelection;

    /// <summary>
    /// Invoked once the selection is either submitted or abandoned by an interrupt.
    /// </summary>
    private Action<PlayerSelection> onFinished;

    private BaseActiveController requestActiveSlot;

    private BenchController requestBenchSlot;

    /// <summary>
    /// The active card present when the menu opened. It is parked under the waiting owner so that
    /// it can be restored if no valid promotion is made.
    /// </summary>
    private Card3D initialActiveCard;

    /// <summary>
    /// At most one of this and currMessageBarTextLocID is non-empty. OnReturn uses them to rebuild
    /// the message bar after an inspection menu closes.
    /// </summary>
    string currMessageBarText = "";

    string currMessageBarTextLocID = "";

    float messageBarPos = 1f;

    /// <summary>
    /// Stays null unless the selection allows zero picks, so the message bar only gets a Done
    /// button when finishing without a card is permitted.
    /// </summary>
    private Button.ButtonClickedEvent doneButtonAction;

    public override bool ShowBackButton => false;

    public override bool AllowBigCardInspection => true;

    public override bool AllowDeepInspectionWhileOpen => true;

    public override bool AllowHoverInspectionWhileOpen => true;

    /// <summary>
    /// Promotions are always recorded in the first selection group.
    /// </summary>
    private SelectionGroup PromotionGroup => entitySelection.selectionGroups[0];

    private string SelectedCardEntityID => PromotionGroup.selectedOptions.FirstOrDefault().entityID;

    public bool IsAwaitingDrop { get; private set; }

    /// <summary>
    /// Subscribes to match interrupts first, so an interrupt arriving while the menu is open can
    /// tear it down. SubmitSelectionAndClose and MatchInterrupt both unsubscribe.
    /// </summary>
    public void OpenWithSelectionRequest(PlayerSelection selectionRequest, Action<PlayerSelection> onFinished, Action<PlayerSelection> onContinueWithoutClosing)
    {
        MatchNetworkParser.matchOperationInterrupt += MatchInterrupt;

        currMessageBarText = "";
        currMessageBarTextLocID = "";
        initialActiveCard = null;
        IsAwaitingDrop = true;
        // Throws if the request's variable selection is not an EntitySelection.
        entitySelection = (EntitySelection)selectionRequest.variableSelection;
        playerSelection = selectionRequest;

        doneButtonAction = null;
        if (entitySelection.totalMinAmount == 0)
        {
            doneButtonAction = new Button.ButtonClickedEvent();
            doneButtonAction.AddListener(SubmitSelectionAndClose);
        }

        if (entitySelection.allValidOptions.Count > 0)
        {
            messageBarPos = MonoSingleton<SelectionOverlayOpener>.instance.GetMessageBarYPos(entitySelection.AllValidOptionIDs);

            // With no custom localisation ID, the fixed "select_active" key is used. Otherwise the
            // string is resolved once with the selection's parameters and shown as plain text.
            if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings?.plLocID))
            {
                currMessageBarTextLocID = "select_active";
                messageBar.Setup(currMessageBarTextLocID, null, doneButtonAction, messageBarPos, true, false);
            }
            else
            {
                currMessageBarText = dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams);
                messageBar.Setup(currMessageBarText, doneButtonAction, messageBarPos, true, false);
            }

            // Any single valid option decides the side. If it sits on the opponent's bench, the
            // opponent's active and bench slots are used; otherwise the player's own slots are
            // used.
            var someValidBenchOption = entitySelection.allValidOptions[0].entityID;
            PlayerID whichPlayer = opponentBenchSlot.ownedCards.Any(card => card.entityID.Equals(someValidBenchOption)) ? PlayerID.Opponent : PlayerID.Self;
            GetSlotsForPlayer(whichPlayer, out requestActiveSlot, out requestBenchSlot);


            Card3D active = requestActiveSlot.ActiveCard;

            if (active != null)
            {
                initialActiveCard = active;
                // Moves the current active card to the waiting owner and the board focus, so the
                // slot is free to receive the dropped card.
                initialActiveCard.SetOwnership(MonoSingleton<MatchManager>.instance.WaitingOwner);
                initialActiveCard.positioner.SetMover(MonoSingleton<MatchManager>.instance.board.GetCardFocus(requestActiveSlot.playerID));
            }
        }

        this.onFinished = onFinished;

        // Only cards whose IDs are in the valid options can be picked up from the bench, and the
        // active slot starts reporting drops to this menu.
        SetupDropOverride(true, entitySelection.AllValidOptionIDs);

        Open();
    }

    private void GetSlotsForPlayer(PlayerID whichPlayer, out BaseActiveController active, out BenchController bench)
    {
        if (whichPlayer == PlayerID.Self)
        {
            active = activeSlot;
            bench = benchSlot;
            return;
        }
        active = opponentActiveSlot;
        bench = opponentBenchSlot;
    }

    private void SetupDropOverride(bool doOverrideDrop, List<string> validCards)
    {
        requestBenchSlot.SetBenchPickupUsability(doOverrideDrop, validCards);

        if (doOverrideDrop)
        {
            requestActiveSlot.PrepareForDrop(this);
        }
        else
        {
            requestActiveSlot.StopWaitingForDrop();
        }
    }

    /// <summary>
    /// Checks the blocked options of every selection group, not only the promotion group.
    /// </summary>
    public bool IsCardBlocked(Card3D potentialDropCard)
    {
        foreach (SelectionGroup selectionGroup in entitySelection.selectionGroups)
        {
            foreach (CardAddress blockedOption in selectionGroup.blockedOptions)
            {
                if (blockedOption.entityID.Equals(potentialDropCard.entityID))
                    return true;
            }
        }

        return false;
    }

    public void ReportDrop(PlayerCardOwner newParent, Card3D droppedCard)
    {
        messageBar.Close();
        PromotionGroup.AddToSelectedOptionsByEntityID(droppedCard.entityID);
        SubmitSelectionAndClose();
    }

    /// <summary>
    /// Picks a uniformly random valid bench card. For example, with 3 valid cards, Random.Range(0,
    /// 3) yields index 0, 1 or 2.
    /// </summary>
    public void OnTimeExpired()
    {
        CloseUntilOnTriggeringMenu();
        var validOptions = requestBenchSlot.GetValidBenchCards();
        if (validOptions.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, validOptions.Count);
            var randId = validOptions[index];

            // A blocked pick is still recorded, but WasNewActiveDaldedorChosen will reject it. The
            // slot's current card is returned to its owner first, and SubmitSelectionAndClose then
            // restores the original active.
            if (IsCardBlockedFromPromotion(randId))
            {
                requestActiveSlot.GetOwnedCards().First().ReturnToOwner();
            }

            PromotionGroup.AddToSelectedOptionsByEntityID(randId);
        }

        messageBar.Close();

        SubmitSelectionAndClose();
    }

    private void SubmitSelectionAndClose()
    {
        // Unsubscribed before submitting so that an interrupt arriving later cannot invoke
        // onFinished a second time.
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        if (!WasNewActiveDaldedorChosen())
        {
            ReturnOldActiveCardToActiveSlot();
        }

        MatchUserOperations.SelectInput(playerSelection, "");
        onFinished?.Invoke(playerSelection);

        SetupDropOverride(false, entitySelection.AllValidOptionIDs);
        Close();
    }

    /// <summary>
    /// The Count check runs first, so SelectedCardEntityID is never read from an empty selection.
    /// </summary>
    private bool WasNewActiveDaldedorChosen()
    {
        return PromotionGroup.selectedOptions.Count > 0 &&
               !IsCardBlockedFromPromotion(SelectedCardEntityID);
    }

    private bool IsCardBlockedFromPromotion(string cardEntityId)
    {
        foreach (CardAddress blocked in PromotionGroup.blockedOptions)
        {
            if (blocked.entityID == cardEntityId)
                return true;
        }

        return false;
    }

    private void ReturnOldActiveCardToActiveSlot()
    {
        // Unity's bool conversion also rejects destroyed cards. If the card is still owned by the
        // active slot it only needs to return to it; otherwise ownership is moved back from the
        // waiting owner.
        if (initialActiveCard && initialActiveCard.owner != null && initialActiveCard.owner as PlayerCardOwner == requestActiveSlot)
        {
            initialActiveCard.ReturnToOwner();
        }
        else if (initialActiveCard)
        {
            initialActiveCard.SetOwnership(requestActiveSlot);
        }
    }

    #region Flow
    public override void OnLeave(BattleMenu NextMenu)
    {
        base.OnLeave(NextMenu);
        // Drag handling is suspended only for inspection menus, while the message bar is closed
        // for every next menu.
        if (NextMenu is BoardInspectionMenu || NextMenu is CardInspectionMenu)
        {
            SetupDropOverride(false, entitySelection.AllValidOptionIDs);
        }

        messageBar.Close();
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);

        // Restores drag handling after inspection menus and the stack overlay, then rebuilds the
        // message bar, preferring the localisation key.
        if (PreviousMenu is BoardInspectionMenu || PreviousMenu is CardInspectionMenu || PreviousMenu is StackCardOverlay)
        {
            SetupDropOverride(true, entitySelection.AllValidOptionIDs);
        }

        if (!string.IsNullOrEmpty(currMessageBarTextLocID))
        {
            messageBar.Setup(currMessageBarTextLocID, null, doneButtonAction, messageBarPos, true, false);
        }
        else if (!string.IsNullOrEmpty(currMessageBarText))
        {
            messageBar.Setup(currMessageBarText, doneButtonAction, messageBarPos, true, false);
        }
    }

    private void MatchInterrupt(bool shouldNotDismissSelection)
    {
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        // Menus opened on top of this one are closed and the action timer is stopped. The
        // selection is handed back through onFinished without being sent, and the parked active
        // card is restored.
        MonoSingleton<MatchManager>.instance.MenuNavigation.CloseUntilOnTriggeringMenu(this);
        MonoSingleton<MatchManager>.instance.actionTimer.StopTimer();
        onFinished?.Invoke(playerSelection);
        ReturnOldActiveCardToActiveSlot();
        SetupDropOverride(false, entitySelection.AllValidOptionIDs);
        Close();
    }
    #endregion
}
