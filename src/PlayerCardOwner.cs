/*
 * Base behaviour for a player's card zone. It links the zone to its PlayerController, tracks cards
 * offered for selection and a pending drop request, and turns ownership changes into ordered
 * virtual hooks. A gain runs, in order, the registry, card modification, drop handling, result
 * processing, FX and a category reset. A loss adjusts reveal, then closes covering overlays before
 * and after removing the card unless a menu that stays open through card motion is in history.
 * Taps pass through delegation, ignore checks, inspection, selection reporting and action
 * selection, and hover drives the match manager's big card hover menu.
 */
using RainierCompendium;
using RainierCompendium.Sort;
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Serialization;
using static MatchLogic.BoardPos;
using static MatchLogic.MatchUtils;

public class PlayerCardOwner : BaseCardOwner, IHoverStateHighlightController
{
    public bool AwaitingSelection { get; private set; }

    public bool AwaitingDrop { get; private set; }

    public virtual RectTransform HoverInspectionRegion => null;

    public virtual bool ShowSelectionOverrideHighlights => true;

    public PlayerController controller { get; private set; }

    /// <summary>
    /// Maps each card offered for selection to whether its selectable highlight should show. A card
    /// mapped to false can still be selected but stays unhighlighted.
    /// </summary>
    private Dictionary<Card3D, bool> pendingSelections = new Dictionary<Card3D, bool>();
    /// <summary>
    /// Replaced by every RegisterCardForSelection call and never cleared here, so
    /// ShouldReportSelection also checks that it still awaits a selection.
    /// </summary>
    protected IBoardSelectionListener selectionReporter;
    /// <summary>
    /// The listener passed to PrepareForDrop. It can block drops and receives drop reports until
    /// StopWaitingForDrop clears it.
    /// </summary>
    protected ICardDropListener cardAttachedListener;

    [FormerlySerializedAs("pos")]
    [SerializeField]
    protected PlayerPos _playerPos;

    [FormerlySerializedAs("_highlightView")]
    [SerializeField]
    protected HighlightView _dropRegionHighlight;

    [SerializeField]
    protected HighlightView _receivingRegionHighlight;


    #region Drag Drop Fields

    [SerializeField]
    PlayerCardDropTarget[] myDropTargets;

    #endregion

    #region Property impl

    /// <summary>
    /// Falls back to UNKNOWN until Init supplies the controller.
    /// </summary>
    public PlayerID playerID => controller?.playerID ?? PlayerID.UNKNOWN;

    public virtual void SetHoverHighlight(bool isHovering)
    {
        if (_receivingRegionHighlight)
        {
            _receivingRegionHighlight.SetHighlight(isHovering ? HighlightView.HighlightState.DROPPABLE : HighlightView.HighlightState.OFF);
        }
    }

    public HighlightView GetDropRegionHighlight()
    {
        return _dropRegionHighlight;
    }


    #endregion

    #region Public Methods

    protected virtual void Awake()
    {
        _thisTransform = this.transform;

        // When no highlight is assigned, this uses a HighlightView on the same GameObject. The
        // Unity truthiness test treats a destroyed reference as missing too.
        if (_dropRegionHighlight == false)
            _dropRegionHighlight = gameObject.GetComponent<HighlightView>();
    }

    #endregion
    public override PlayerPos playerPos => _playerPos;

    /// <summary>
    /// Recomputed on every access from the serialized position and the controller's player.
    /// </summary>
    public MatchLogic.BoardPos boardPos => Board.GetBoardPos(playerPos, playerID);

    [SerializeField]
    protected CardMover baseSlotMover;
    protected Transform _thisTransform;

    public virtual IEnumerable<Card3D> GetOwnedCards()
    {
        yield break;
    }


    public virtual void Init(PlayerController controller)
    {
        this.controller = controller;
    }

    /// <summary>
    /// Registering a card again overwrites its highlight flag. Each call replaces the listener for
    /// the whole zone.
    /// </summary>
    public void RegisterCardForSelection(IBoardSelectionListener listener, Card3D selectableChildCard, bool showHighlight = true)
    {
        if (showHighlight)
        {
            selectableChildCard.view.AddHighlight(HighlightView.HighlightState.SELECTABLE);
        }
        selectionReporter = listener;
        pendingSelections[selectableChildCard] = showHighlight;
        AwaitingSelection = true;
    }

    public void UnregisterCardForSelection(Card3D noLongerSelectableCard)
    {
        // Removes the card and lets it recompute its highlights. AwaitingSelection drops only when
        // the last pending card is gone.
        pendingSelections.Remove(noLongerSelectableCard);
        noLongerSelectableCard.ReEvaluateSelectionHighlights();

        if (pendingSelections.Count == 0)
        {
            AwaitingSelection = false;
        }
    }

    public bool CanGainOwnershipFromDrop(Card3D dropCard)
    {
        // A blocked card is reported to the listener before being refused, so the listener learns
        // of the attempt even though ownership does not change.
        if (cardAttachedListener != null && cardAttachedListener.IsCardBlocked(dropCard))
        {
            cardAttachedListener.ReportDrop(this, dropCard);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Marks the zone as awaiting a drop and forces every drop target to accept received drops.
    /// StopWaitingForDrop reverses both.
    /// </summary>
    public override void PrepareForDrop(ICardDropListener listener)
    {
        AwaitingDrop = true;
        cardAttachedListener = listener;

        if (myDropTargets.Length > 0)
        {
            for (int i = 0; i < myDropTargets.Length; i++)
            {
                myDropTargets[i].ShouldForceAllowReceivedDrops = true;
            }
        }
    }

    public override void StopWaitingForDrop()
    {
        AwaitingDrop = false;
        cardAttachedListener = null;

        foreach (var dropTarget in myDropTargets)
        {
            dropTarget.ShouldForceAllowReceivedDrops = false;
        }
    }

    public bool IsDropReceiveBehaviorOverridden()
    {
        // Needs both a stored listener and that listener still awaiting a drop, so a listener that
        // has stopped waiting no longer gets reports.
        return cardAttachedListener != null && cardAttachedListener.IsAwaitingDrop;
    }

    public void ClearSelectionRequest()
    {
        // The loop runs over a copy of the keys because UnregisterCardForSelection removes entries
        // from the dictionary.
        foreach (Card3D card in new List<Card3D>(pendingSelections.Keys))
        {
            UnregisterCardForSelection(card);
        }

        AwaitingSelection = false;
    }

    public void ReturnFocusedCards()
    {
        foreach (Card3D card in GetOwnedCards())
        {
            // Only cards sitting in either processing slot mover are returned to their owner;
            // cards in any other mover stay where they are.
            if (card.positioner.CurrentMover != null && (card.positioner.CurrentMover.Type == MoverType.ProcessingCardSlot || card.positioner.CurrentMover.Type == MoverType.OppoProcessingSlot))
            {
                card.ReturnToOwner();
            }
        }
    }

    protected virtual bool CanCardBeSentToMenu(Card3D card)
    {
        // A card can also go to a menu only if it is not in an operation and rests, unanimated, in
        // this zone's base slot mover.
        return (!MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen()
            || MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu.AllowDeepInspectionWhileOpen) // While a menu is open we should only allow inspection in special cases
            && !card.IsInOperation()
            && IsCardIdleInBaseMover(card);
    }

    /// <summary>
    /// An unregistered card yields false here; a registered card yields true unless its owner is a
    /// T.
    /// </summary>
    protected static bool IsCardInPublicRegistryAndNotOwnedBy<T>(string entityID) where T : PlayerCardOwner
    {
        return MonoSingleton<MatchManager>.instance.TryGetRegisteredCard(entityID, out Card3D card)
            && !(card.owner is T);
    }

    protected static bool IsCardPrivateOrOwnedBy<T>(string entityID) where T : PlayerCardOwner
    {
        // The complement of the check above: an unregistered card counts as private and yields
        // true, as does a card owned by a T.
        return MonoSingleton<MatchManager>.instance.TryGetRegisteredCard(entityID, out Card3D card) == false || card.owner is T;
    }

    public bool IsCardIdleInBaseMover(Card3D card)
    {
        return !card.positioner.isAnimating && IsOwnedCardInBaseMover(card);
    }

    public virtual bool IsOwnedCardInBaseMover(Card3D card)
    {
        // A zone without a base slot mover returns false for every card, even for one whose
        // current mover is also null.
        return card.positioner.CurrentMover == baseSlotMover && baseSlotMover != null;
    }

    public override bool CanGainCard(Card3D card)
    {
        // Placement is checked against the ACTIVE position of the card's own player, not this
        // zone's position. A card with no card info is rejected.
        var boardPos = Board.GetBoardPos(PlayerPos.ACTIVE, card.playerID);
        return card.cardInfo is object && card.cardInfo.placeableBoardPos.Contains(boardPos);
    }

    public sealed override void OnGainOwnership(OwnerData data, bool gainedFromDrop = false)
    {
        // The hooks run in a fixed order, so every later hook sees the card already registered.
        // Drop handling runs only for drops, and the category reset always comes last.
        AddGainedCardToLocalRegistry(data, gainedFromDrop);
        ModifyGainedCard3D(data.card);

        if (gainedFromDrop)
        {
            HandleGainByDrop(data);
        }

        ProcessCardGainedResult(data, gainedFromDrop);
        PlayCardGainedFX(data, gainedFromDrop);

        ResetCategoryOverrideIfOutOfPlay(data);
    }

    protected virtual void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop) { }

    protected virtual void ModifyGainedCard3D(Card3D card) { }

    protected virtual void PlayCardGainedFX(OwnerData data, bool gainedFromDrop) { }

    protected virtual void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop) { }

    void HandleGainByDrop(OwnerData data)
    {
        // In this class the network send and the listener report are independent, so a single drop
        // can trigger both.
        if (ShouldSendNetworkOperationOnReceiveDrop(data))
        {
            SendNetworkOperationForGain(data);
        }

        if (AwaitingDrop && IsDropReceiveBehaviorOverridden())
        {
            cardAttachedListener.ReportDrop(this, data.card);
        }
    }
    private void ResetCategoryOverrideIfOutOfPlay(OwnerData ownerData)
    {
        // A card with no card info, or whose current position is out of play, loses any category
        // override at the end of every gain.
        if (ownerData.card.cardInfo is null || IsOutOfPlay(ownerData.card.cardInfo.currentPos))
        {
            // After all ownership events given card is shuffled back to the deck, the card info should
            // be sent back to its default
            ownerData.card.ResetCardCategoryOverride();
        }
    }

    protected virtual void SendNetworkOperationForGain(OwnerData data)
    {
        // The target position comes from the subclass. In this class it is the default BoardPos
        // value.
        RainierClientSDK.MatchUserOperations.PlaceCard(data.card.entityID, GetBoardPosForSentPlaceCardOp(data.card), "");
    }

    protected virtual bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data)
    {
        return false;
    }

    protected virtual MatchLogic.BoardPos GetBoardPosForSentPlaceCardOp(Card3D droppedCard)
    {
        return default(MatchLogic.BoardPos);
    }

    public sealed override void OnLoseOwnership(OwnerData data, bool droppingCard = false, bool reveal = false)
    {
        base.OnLoseOwnership(data, droppingCard, reveal);

        // Both overrides are computed before either is applied. When both are true, suppression
        // wins because it is applied last.
        bool enableForcedReveal = ShouldForceEnableReveal(data.card, droppingCard);
        bool forceSuppressReveal = ShouldForceSuppressReveal(data.card, droppingCard);

        if (enableForcedReveal)
        {
            reveal = true;
        }

        if (forceSuppressReveal)
        {
            reveal = false;
        }

        // When any menu in the navigation history stays open through background card motion, both
        // overlay-closing hooks are skipped for this loss.
        bool isBigCardCurrentlyOpen = MonoSingleton<MatchManager>.instance.MenuNavigation.DoesAnyMenuInHistorySatisfyCondition(RemainOpenChecker);
        if (!isBigCardCurrentlyOpen)
        {
            CloseCoveringOverlaysBeforeCardLoss(data, droppingCard, reveal);
        }

        // The card leaves the registry before it is sent to the passthrough movers. The reveal
        // mover runs only if reveal is still true after the overrides.
        RemoveCardFromLocalRegistry(data);
        SendRemovedCardToPassthroughMovers(data.card, reveal);

        ModifyRemovedCard3D(data);
        ProcessCardRemovalResult(data, droppingCard);

        if (!isBigCardCurrentlyOpen)
        {
            CloseCoveringOverlaysAfterCardLoss(data, droppingCard, reveal);
        }
    }

    private bool RemainOpenChecker(BattleMenu menu) => menu.RemainOpenThroughBackgroundCardMotion;

    protected virtual bool ShouldForceEnableReveal(Card3D card, bool droppingCard)
    {
        return false;
    }

    protected virtual bool ShouldForceSuppressReveal(Card3D card, bool droppingCard)
    {
        return false;
    }

    protected virtual void CloseCoveringOverlaysBeforeCardLoss(OwnerData data, bool droppingCard, bool reveal) { }

    protected virtual void RemoveCardFromLocalRegistry(OwnerData data) { }
    protected virtual void SendRemovedCardToCustomPassthroughMover(Card3D positioner) { }

    protected virtual void ModifyRemovedCard3D(OwnerData data) { }

    protected virtual void ProcessCardRemovalResult(OwnerData data, bool droppingCard) { }

    protected virtual void CloseCoveringOverlaysAfterCardLoss(OwnerData data, bool droppingCard, bool reveal) { }

    void SendRemovedCardToPassthroughMovers(Card3D card, bool reveal)
    {
        SendRemovedCardToCustomPassthroughMover(card);

        if (reveal)
        {
            SendCardThroughRevealMover(card);
        }
    }

    public override void OnGainOwnershipSettled(Card3D card, PlayerID pID) { }

    /// <summary>
    /// Every card is positioned by the single base slot mover unless a subclass overrides this.
    /// </summary>
    public override CardMover GetMover(Card3D card3D)
    {
        return baseSlotMover;
    }

    #region Highlight Setters

    /// <summary>
    /// Sets the highlights on the player's owned cards
    /// </summary>
    /// <param name="newState"></param>
    public void SetHighlightForOwnedCards(HighlightView.HighlightState newState)
    {
        // The type pattern also skips the loop when an override returns null, and null cards
        // inside the sequence are skipped individually.
        if (GetOwnedCards() is IEnumerable<Card3D> cardList)
        {
            foreach (Card3D card in cardList)
            {
                if (card == null)
                {
                    continue;
                }
                card.view.SetHighlight(newState);
            }
        }
    }

    public void SetHighlightForSelectableCards()
    {
        // Does nothing unless a selection is pending. Each pending card gets SELECTABLE or OFF
        // according to its stored flag.
        if (AwaitingSelection == false)
        {
            return;
        }

        foreach (var kvp in pendingSelections)
        {
            kvp.Key.SetHighlight(kvp.Value ? HighlightView.HighlightState.SELECTABLE : HighlightView.HighlightState.OFF);
        }
    }

    public bool IsCardPendingSelection(Card3D card)
    {
        return pendingSelections.ContainsKey(card);
    }

    public bool ShouldShowPendingSelectionHighlights(Card3D card)
    {
        // Returns false both for cards that are not pending and for cards registered with the
        // highlight turned off.
        return pendingSelections.TryGetValue(card, out bool showHighlight) && showHighlight;
    }

    public virtual void ToggleHighlight(HighlightView.HighlightState newState)
    {
        if (_dropRegionHighlight)
        {
            _dropRegionHighlight.SetHighlight(newState);
        }
    }

    #endregion

    #region Player Interaction Responses

    public sealed override void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // Delegation takes priority over every other check, including ShouldIgnoreTap.
        if (IsTapBehaviorDelegated(card))
        {
            SendTapToDelegatedHandler(card, touchPosScreen, isAltPress);
            return;
        }

        if (ShouldIgnoreTap(card, isAltPress))
        {
            return;
        }

        // Both values are captured before PlayTapReaction runs, so the reaction cannot change
        // which branch is chosen.
        bool canCardBeMovedToMenu = CanCardBeSentToMenu(card);
        bool isInspectionOpen = IsBoardInspectionOpen();

        PlayTapReaction(card);

        // An alt press or an open board inspection goes to inspection. Otherwise a pending
        // selection is reported, then action selection is tried, with inspection as the fallback.
        // For example, a plain tap on a pending card with no board inspection open reports the
        // selection even when action selection is possible.
        if (isAltPress)
        {
            TryInitiateOwnerInspection(card, isAltPress, canCardBeMovedToMenu);
        }
        else if (isInspectionOpen)
        {
            TryInitiateOwnerInspection(card, isAltPress, canCardBeMovedToMenu);
        }
        else if (ShouldReportSelection(card))
        {
            selectionReporter.ReportSelection(card);
        }
        else if (canCardBeMovedToMenu && CanShowActionSelection(card))
        {
            ShowActionSelection(card);
        }
        else
        {
            TryInitiateOwnerInspection(card, isAltPress, canCardBeMovedToMenu);
        }
    }

    protected virtual bool ShouldIgnoreTap(Card3D tappedCard, bool isAltPress)
    {
        return false;
    }

    protected virtual bool ShouldIgnoreHover(Card3D hoverCard)
    {
        return false;
    }

    protected virtual bool IsTapBehaviorDelegated(Card3D tappedCard)
    {
        return false;
    }

    protected virtual void SendTapToDelegatedHandler(Card3D tappedCard, Vector2 touchPosScreen, bool isAltPress)
    { }

    protected virtual bool CanShowDeepInspection(Card3D card, bool isAltPress)
    {
        return false;
    }

    protected virtual void ShowDeepInspection(Card3D tappedCard)
    {

    }

    protected virtual bool CanShowShallowInspection(Card3D tappedCard)
    {
        return false;
    }
    protected virtual void ShowShallowInspection(Card3D tappedCard)
    {

    }

    protected virtual bool CanShowActionSelection(Card3D tappedCard)
    {
        return false;
    }

    protected virtual void ShowActionSelection(Card3D tappedCard)
    {

    }

    protected virtual void PlayTapReaction(Card3D tappedCard)
    {

    }

    protected virtual void RespondToUnhandledTap(Card3D tappedCard)
    {

    }

    bool ShouldReportSelection(Card3D card)
    {
        // Requires the zone flag, a listener that still awaits a selection, and the card being one
        // of the pending ones.
        return AwaitingSelection && selectionReporter is object && selectionReporter.IsAwaitingSelection && pendingSelections.ContainsKey(card);
    }

    void TryInitiateOwnerInspection(Card3D card, bool isAltPress, bool canCardBeMovedToMenu)
    {
        // No inspection of any depth runs while the FTUEMatchManager instance has blockInspection
        // set.
        if (FTUEMatchManager.Instance.blockInspection)
        {
            return;
        }

        // Deep inspection also needs the card to be sendable to a menu. Shallow inspection is
        // tried next, and the unhandled-tap hook runs when neither applies.
        if (canCardBeMovedToMenu && CanShowDeepInspection(card, isAltPress))
        {
            ShowDeepInspection(card);
        }
        else if (CanShowShallowInspection(card))
        {
            ShowShallowInspection(card);
        }
        else
        {
            RespondToUnhandledTap(card);
        }
    }

    protected bool IsBoardInspectionOpen()
    {
        // Returns false when there is no match manager or navigation. Only a BoardInspectionMenu
        // as the current menu counts.
        var nav = MonoSingleton<MatchManager>.instance?.MenuNavigation;
        if (!nav)
        {
            return false;
        }

        return nav.IsAnyMenuOpen()
            && nav.CurrentMenu is BoardInspectionMenu;
    }
    #endregion

    #region Card Hover Logic

    public override void OnEnter(Card3D card, Vector2 touchPosScreen)
    {
        base.OnEnter(card, touchPosScreen);

        // Hover inspection starts only when a hover menu exists and the subclass does not ignore
        // the card; the region defaults to null. OnExit closes the menu regardless of
        // ShouldIgnoreHover.
        if (MonoSingleton<MatchManager>.instance.bigCardHoverMenu != null && !ShouldIgnoreHover(card))
        {
            MonoSingleton<MatchManager>.instance.bigCardHoverMenu.BeginHoverInspection(card, GetHoverInspectionRegionForCard(card));
        }
    }

    public override void OnExit(Card3D card, Vector2 touchPosScreen)
    {
        base.OnExit(card, touchPosScreen);

        if (MonoSingleton<MatchManager>.instance.bigCardHoverMenu != null)
        {
            MonoSingleton<MatchManager>.instance.bigCardHoverMenu.Close();
        }
    }

    protected virtual IHoverInspectionRegionProvider GetHoverInspectionRegionForCard(Card3D card)
    {
        return null;
    }

    #endregion
}
