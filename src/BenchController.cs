/*
 * Manages one player's bench: it decides which cards may enter, keeps gained cards in ownedCards
 * alongside a list of BenchSlot movers in createdSlots, and lays those slots out in rows whenever
 * the slot count or the displayed bench limit changes. Layout rules come from designer data keyed
 * by the displayed bench limit, with the entry for five as a fallback. A card dropped at a chosen
 * position goes through TakeOwnershipAtIndex, which sets pendingSlotIndex before ownership changes
 * so that registry insertion and GetMover can use that index. Dragging cards off the bench is
 * gated by a supplied list of entity IDs and run by one CardPickupHandler shared by every bench
 * card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using LANNOLIX;
using UnityEngine;
using static Board;
using static StackCardOverlay;

public class BenchController : PlayerCardOwner
{
    [SerializeField] private bool alwaysUpdate;

    /// <summary>Contains a reference to the player's bench daldedor, including the empty daldedor.</summary>
    public List<Card3D> ownedCards { get; private set; } = new List<Card3D>();

    [Header("Designer Variables")]
    [SerializeField]
    private BenchCapLayoutMap benchParametersPerCap = new BenchCapLayoutMap();
    /// <summary>
    /// Key used by GetConfigurationForCardCount when benchParametersPerCap has no entry for the
    /// displayed limit.
    /// </summary>
    private readonly int _defaultBenchLimit = 5; // A default bench limit can help us fallback when we don't have designer set parameters

    [Header("Prefab References")]
    [SerializeField] private BenchSlot slotPrefab;

    [Header("Internal Scene References")]
    [SerializeField] private Transform slotParent;

    [Header("External Scene References")]
    [SerializeField, RequiredDecorator("Required to show cards in attack overlay")]
    private AttackOverlay attackOverlay;
    [SerializeField, RequiredDecorator("Required to show cards in stack overlay")]
    private StackCardOverlay stackOverlay;
    [SerializeField, RequiredDecorator("Required to show cards in big card menu")]
    private BigCardMenu bigCardMenu;
    [SerializeField, RequiredDecorator("Required for dragging cards to/from the bench")]
    private BaseCardDrag cardDrag;

    [Header("Wide Bench")]
    [SerializeField, RequiredDecorator("Need wide bench controller to adjust board layout for different bench limits."),]
    private WideBenchViewController wideBenchViewController = null;

    /// <summary>
    /// Slot movers in layout order; RearrangeBench positions them by their index in this list.
    /// </summary>
    private List<BenchSlot> createdSlots = new List<BenchSlot>();
    public override bool IsPersistentOwner { get { return true; } }

    [SerializeField] private AnimationClip benchRevealFlipClip;
    /// <summary>
    /// Index at which the next card should be placed, or -1 for none; GetMover resets it to -1
    /// after reading it.
    /// </summary>
    int pendingSlotIndex = -1;

    /// <summary>
    /// Counts created slots, not entries in ownedCards.
    /// </summary>
    public int numberOfCards { get { return createdSlots.Count; } }

    #region Serialized enhanced parameters to return from GetConfigurationForCardCount, niche, only for decorating specific bench requirements
    /// <summary>
    /// A simple data holder class to contain row/column information, spacing, and a range of targets.<br/>Returns
    /// only the first element of its type that falls within its range, empty present for a reason, as they are
    /// read-only value containers.
    /// </summary>
    [Serializable]
    internal class BenchParameters
    {
        /// <summary>
        /// Inclusive on both ends: a range of (4, 5) accepts 4 and 5, and a range whose x is above
        /// y accepts nothing.
        /// </summary>
        [SerializeField]
        private Vector2Int countRange = new Vector2Int();

        public bool centerTargets = false;

        /// <summary>
        /// RearrangeBench walks numRows rows; with zero rows or zero columns no slot is moved.
        /// </summary>
        public int numRows = 0;
        public int numColumns = 0;

        public bool DoesCountFallWithinRange(int count)
        {
            return count >= countRange.x && count <= countRange.y;
        }

        public float horizontalSpacing = 1f;
        public float verticalSpacing = 1f;

        /// <summary>
        /// Applied uniformly on all three axes to every slot.
        /// </summary>
        public float scale = 1f;

        public BenchParameters()
        {
        }
    }

    [Serializable]
    internal class BenchCapLayoutMap : LANNOLIX.Collections.Reorderable.ReorderableDictionary<int, List<BenchParameters>, BenchCapLayoutMap.Kvp>
    {
        [Serializable] public class Kvp : BKvp { }
        /// <summary>
        /// When the map meets a duplicate key it is replaced by the key plus ten, so a duplicate 5
        /// becomes 15.
        /// </summary>
        public override int GetUniqueKey(int duplicateKey)
        {
            return duplicateKey + 10;
        }
    }
    #endregion
    #region Bench Visability Updates
    private bool areBenchLimitChangesSuppressed;
    #endregion

    public override bool CanGainCard(Card3D card)
    {
        // Damage cards are rejected before any other check.
        if (card.IsDamage)
        {
            return false;
        }

        // The card must be a daldedor whose placeable positions include the bench position for the
        // card's own player.
        BoardPos boardPos = GetBoardPos(PlayerPos.BENCH, card.playerID);
        return card.isDaldedor && card.cardInfo.placeableBoardPos.Contains(boardPos);
    }
    public override void Reveal(Card3D card)
    {
        base.Reveal(card);
        // On the opponent's bench every slot is told; BenchSlot.Reveal animates only in the slot
        // whose MovedCard is this card.
        if (playerID == PlayerID.OPPONENT)
        {
            foreach (BenchSlot slot in createdSlots)
            {
                slot.Reveal(card);
            }
        }
    }

    #region Visual Bench Limit from Server
    /// <summary>
    /// While suppressed, UpdateBenchLimitDisplayFromServerValue does nothing, so the displayed
    /// limit stays as it is until suppression is lifted and it is called again.
    /// </summary>
    public void SuppressBenchSizeChanges(bool isSuppressed)
    {
        areBenchLimitChangesSuppressed = isSuppressed;
    }
    /// <summary>
    /// Can be used for checking to see if we're in the midst of an animation, should probably be replaced with
    /// an enhances state machine approach to visually handling what the server is announcing
    /// </summary>
    public bool IsServerBenchCapDifferentFromDisplayed()
    {
        // True while the server's bench limit and the limit shown by the wide bench view disagree.
        return NetworkMatchController.GetPlayerInfo(playerID).benchLimit != wideBenchViewController.CurrentDisplayedBenchLimit;
    }

    /// <summary>
    /// Responsible for ensuring any visual bench size change events are handed off to the owner,
    /// unless bench size changes are currently suppressed.
    /// </summary>
    public void UpdateBenchLimitDisplayFromServerValue()
    {
        if (areBenchLimitChangesSuppressed)
            return;

        SetVisualBenchLimit(NetworkMatchController.GetPlayerInfo(playerID).benchLimit);
    }
    private void SetVisualBenchLimit(int limit)
    {
        // The limit must be set before RearrangeBench, because layout lookup reads the displayed
        // limit from the wide bench view.
        wideBenchViewController.SetBenchLimit(limit);
        RearrangeBench();
    }
    #endregion
    public override void SetHoverHighlight(bool isHovering)
    {
        // Drives the isHovering bool on the receiving region's animator through the cached hash.
        _receivingRegionHighlight.HighlightAnim.SetBool(IsHoveringAnimHash, isHovering);
    }

    #region Card-Bench Interactions

    // Backing field to tell us what kind of card we're doing the dragging for so we can trigger animation on relative entry type
    private ICardInteractionAnimationTrigger pressedTrigger;
    // Basically for when we are expecting selection from bench
    [SerializeField] bool allowBenchPickup = false;
    /// <summary>
    /// Entity IDs the player may drag off the bench; null whenever pickup is disabled.
    /// </summary>
    List<string> validDraggableEntityIDs = null;
    CardPickupHandler pickupHandler = null;

    /// <summary>
    /// Chooses the placement sound in CreateSlot and the drag direction of the pickup handler.
    /// </summary>
    [SerializeField] private bool isOpponent = false;
    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // The trigger is kept so OnCardRelease only sends CardReleased to the same mover that
        // received CardPressed.
        ICardInteractionAnimationTrigger trigger = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
        if (trigger != null)
        {
            pressedTrigger = trigger;
            pressedTrigger.CardPressed(card);
        }

        // pickupHandler is created in ModifyGainedCard3D when the first card is gained.
        pickupHandler.StartNewDrag(card, touchPosScreen);
    }

    public override void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        base.OnCardDragged(card, touchPosScreen, isAltPress);
        pickupHandler?.HandleDrag(card, touchPosScreen);
    }

    /// <summary>
    /// Passed to the pickup handler as the callback for a card being picked up.
    /// </summary>
    private void OnCardPickedUp(Card3D card)
    {
        foreach (Card3D perspectiveCard in GetOwnedCards())
        {
            // Clear card highlights on bench, I don't see a good reason for allowing to keep them around, but we previously had and I can't remember why
            perspectiveCard.SetHighlight(HighlightView.HighlightState.OFF);
        }
    }

    private void OnNonPickupDrag(Vector2 frameDragVector, Vector2 totalDragVector)
    {
    }
    #endregion

    #region Card Pickups
    /// <summary>
    /// Sets whether or not benched daldedor will be pickup-able. Any daldedor with a valid entity ID
    /// within the networkMatchState.validTarget.CardTargets property is determined to be pickup-able.
    /// </summary>
    public void SetBenchPickupUsability(bool canPickUpBenchCards, List<string> validCards)
    {
        // When pickup is enabled the list is stored and matching cards are highlighted right away;
        // disabling sets it to null, which makes IsPickupAllowed return false.
        allowBenchPickup = canPickUpBenchCards;
        if (canPickUpBenchCards)
        {
            validDraggableEntityIDs = validCards;
            ShowDraggableHighlightsForOverriddenCards();
        }
        else
        {
            validDraggableEntityIDs = null;
        }
    }

    public List<string> GetValidBenchCards()
    {
        return validDraggableEntityIDs;
    }

    /// <summary>
    /// Passed to the pickup handler as its predicate; every condition must hold, so a null list or
    /// disabled pickup blocks all cards.
    /// </summary>
    private bool IsPickupAllowed(Card3D card)
    {
        return allowBenchPickup && validDraggableEntityIDs != null && validDraggableEntityIDs.Contains(card.entityID);
    }

    #endregion

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling=false)
    {
        ICardInteractionAnimationTrigger releasedTrigger = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
        // A release is forwarded only when the card's current mover is the trigger that was
        // pressed.
        if (releasedTrigger != null && releasedTrigger == pressedTrigger)
        {
            releasedTrigger.CardReleased(card);
        }
        // With prohibitDropHandling the handler only forgets the touched card instead of
        // processing a drop.
        if (!prohibitDropHandling)
        {
            pickupHandler.HandleDrop(card);
        }
        else
        {
            pickupHandler.ClearTouchedCard();
        }
        // Re-applies draggable highlights after every release, since a pickup clears bench
        // highlights.
        ShowDraggableHighlightsForOverriddenCards();
    }

    /// <summary>
    /// Only listed cards are changed: their highlights are cleared to OFF and the draggable
    /// highlight is added, while other cards keep theirs.
    /// </summary>
    private void ShowDraggableHighlightsForOverriddenCards()
    {
        if (validDraggableEntityIDs == null)
            return;
        foreach (Card3D card in GetOwnedCards())
        {
            if (validDraggableEntityIDs.Contains(card.entityID))
            {
                card.view.ClearHighlights(HighlightView.HighlightState.OFF);
                card.view.AddDraggableHighlight();
            }
        }
    }

    #region Overrides for Screen to world
    protected override bool ShouldIgnoreTap(Card3D tappedCard, bool isAltPress)
    {
        // Ignored when the card has no info, is the opponent's card during Setup, is animating, or
        // has busy attachments; ShouldIgnoreHover applies the same tests.
        return tappedCard.cardInfo == null || (!tappedCard.cardInfo.isMyCard && MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.Setup) || tappedCard.positioner.isAnimating || tappedCard.AreAttachmentsBusy();
    }

    protected override bool ShouldIgnoreHover(Card3D hoverCard)
    {
        return hoverCard.cardInfo == null || (!hoverCard.cardInfo.isMyCard && MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.Setup) || hoverCard.positioner.isAnimating || hoverCard.AreAttachmentsBusy();
    }

    protected override bool CanShowDeepInspection(Card3D card, bool isAltPress) { return !stackOverlay.isOpen; }
    /// <summary>
    /// Allowed only while the big card menu is closed and either the active promotion drag menu is
    /// open or the card sits in a pending slot mover of either side.
    /// </summary>
    protected override bool CanShowShallowInspection(Card3D tappedCard) { return !bigCardMenu.isOpen && (IsActivePromotionDragMenuOpen() || IsCurrentMoverAPendingSlot(tappedCard.positioner)); }

    private static bool IsActivePromotionDragMenuOpen()
    {
        return MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu is ActivePromotionDragMenu;
    }

    private bool IsCurrentMoverAPendingSlot(CardPositioner pos)
    {
        CardMover curMover = pos.CurrentMover;
        return curMover != null && (curMover.Type == MoverType.OppoPendingSlot || curMover.Type == MoverType.PendingSlot);
    }

    /// <summary>
    /// Needs the local player's card, a possible action flag and at least one active usable action.
    /// </summary>
    protected override bool CanShowActionSelection(Card3D tappedCard) { return tappedCard.cardInfo.isMyCard && tappedCard.hasPossibleActions && tappedCard.cardInfo.activeUsableActions.Count > 0; }
    protected override void ShowDeepInspection(Card3D tappedCard) { stackOverlay.Show(tappedCard); }
    protected override void ShowShallowInspection(Card3D tappedCard) { bigCardMenu.Show(tappedCard); }
    protected override void ShowActionSelection(Card3D tappedCard)
    {
        base.ShowActionSelection(tappedCard);
        attackOverlay.Show(tappedCard, null, true);
    }

    public override bool IsOwnedCardInBaseMover(Card3D card)
    {
        // BenchSlotOpponent derives from BenchSlot, so cards on either bench pass this check.
        return card.positioner.CurrentMover is BenchSlot;
    }

    public override CardMover GetMover(Card3D card3D)
    {
        // Looks for the slot already holding the card; a set pendingSlotIndex overrides that
        // result with the slot at that index.
        BenchSlot slot = createdSlots.Find(slot => slot.MovedCard == card3D);
        if (pendingSlotIndex != -1) // For when we drop a card at a specific place
            slot = createdSlots[pendingSlotIndex];
        pendingSlotIndex = -1;

        // With no existing or pending slot a new one is appended, which also re-lays out the
        // bench.
        if (slot == null)
        {
            slot = CreateSlot();
        }

        return slot;
    }

    /// <summary>
    /// An index of -1 appends the slot; any other value inserts it there and shifts later slots.
    /// Each call plays a placement sound and re-lays out the bench.
    /// </summary>
    public BenchSlot CreateSlot(int index = -1)
    {
        if (isOpponent)
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.opponentPlacingBench);
        else
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardPlaceBench);

        BenchSlot slot = Instantiate(slotPrefab, slotParent);
        slot.flipClip = benchRevealFlipClip;

        if (index == -1)
        {
            createdSlots.Add(slot);
        }
        else
        {
            createdSlots.Insert(index, slot);
        }
        RearrangeBench();
        return slot;
    }
    #endregion

    /// <summary>
    /// Grabs the list of cards in bench.
    /// </summary>
    public List<Card3D> GetBenchCards()
    {
        return ownedCards;
    }

    /// <summary>
    /// Linear search of ownedCards by reference; returns -1 when the card is not on the bench.
    /// </summary>
    public int GetSlotIndex(Card3D originalCard)
    {
        var i = 0;
        foreach (var card in ownedCards)
        {
            if (card == originalCard)
                return i;
            i++;
        }
        return -1;
    }

    /// <summary>
    /// pendingSlotIndex must be set before SetOwnership, because the gain steps that follow read it
    /// to choose the position.
    /// </summary>
    public void TakeOwnershipAtIndex(Card3D newCard, int index)
    {
        pendingSlotIndex = index;
        newCard.SetOwnership(this, false, false, false, false, -1);
    }

    public override void OnGainOwnershipSettled(Card3D card, PlayerID pID)
    {
        // Unity's null check guards against a destroyed card; the FX is spawned either way,
        // flagged for the local player only when pID is LOCAL.
        if (card)
            card.health.ShowMaxHealth();
        ManagerSingleton<FXManager>.instance.SpawnHexFXEvent(HexFXType.Bench, Vector3.zero, null, null, true, pID == PlayerID.LOCAL);
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);
        // With a pending index the card is inserted there and a matching slot is created at the
        // same index; otherwise the card is appended.
        if (pendingSlotIndex != -1)
        {
            ownedCards.Insert(pendingSlotIndex, data.card);
            CreateSlot(pendingSlotIndex);
        }
        else
        {
            ownedCards.Add(data.card);
        }
    }

    protected override BoardPos GetBoardPosForSentPlaceCardOp(Card3D droppedCard)
    {
        return GetBoardPos(PlayerPos.BENCH, droppedCard.playerID);
    }

    protected override bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data)
    {
        // Only the local bench sends the operation, and only during the local turn or Setup.
        return playerID == PlayerID.LOCAL &&
            (MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.LocalTurn ||
            MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.Setup);
    }

    protected override void ModifyGainedCard3D(Card3D card)
    {
        base.ModifyGainedCard3D(card);

        card.interactions.enabled = true;
        card.view.statusEffects.CleanUpEffects();

        // Bench only needs to initialize pickup handler once, very different behaviour
        // between player/opponent benches, so we have to determine the drag direction here.
        if (pickupHandler == null)
        {
            if (!isOpponent)
            {
                pickupHandler = new CardPickupHandler(cardDrag, BaseCardDrag.AllowedDragDirection.UP, 10f, IsPickupAllowed, false, OnCardPickedUp, OnNonPickupDrag);
            }
            else
            {
                pickupHandler = new CardPickupHandler(cardDrag, BaseCardDrag.AllowedDragDirection.DOWN, 10f, IsPickupAllowed, false, OnCardPickedUp, OnNonPickupDrag);
            }
        }
        // Every gained card uses the shared handler for drag status; ModifyRemovedCard3D sets this
        // back to null.
        card.view.SetDragStatusProvider(pickupHandler);
    }

    protected override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop)
    {
        base.PlayCardGainedFX(data, gainedFromDrop);
        // The coroutine runs on this component for the gained card and this bench's player.
        StartCoroutine(IE_PrepareForOwnershipSettlement(data.card, playerID));
    }

    protected override void CloseCoveringOverlaysBeforeCardLoss(OwnerData data, bool droppingCard, bool reveal)
    {
        // Menus are closed only when one is open and the current menu does not have a temporary
        // card owner.
        if (attackOverlay.navigator.IsAnyMenuOpen() && !attackOverlay.navigator.CurrentMenu.MenuHasTemporaryCardOwner)
            attackOverlay.navigator.CloseAll();
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        // Only the card list changes here; its slot is removed in ProcessCardRemovalResult.
        ownedCards.Remove(data.card);
    }

    protected override void SendRemovedCardToCustomPassthroughMover(Card3D card)
    {
        card.positioner.StopAllAnimations();
        card.positioner.SetParent(null, true);
    }

    protected override void ModifyRemovedCard3D(OwnerData data)
    {
        // Max health stays visible when data.playerPos is ACTIVE.
        if (data.playerPos != PlayerPos.ACTIVE)
        {
            data.card.health.HideMaxHealth();
        }
        data.card.view.SetDragStatusProvider(null);
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        base.ProcessCardRemovalResult(data, droppingCard);
        // The slot is found by the card it holds; with no match nothing else happens.
        int removeIndex = createdSlots.FindIndex(slot => slot.MovedCard == data.card);
        if (removeIndex < 0)
            return;

        BenchSlot selected = createdSlots[removeIndex];
        createdSlots.RemoveAt(removeIndex);
        // The slot object is destroyed after leaving the list, and the rest are laid out again to
        // close the gap.
        Destroy(selected.gameObject);
        RearrangeBench();
    }

    /// <summary>
    /// Places slots row by row from createdSlots order. Example with 4 slots, 3 columns and 2 rows:
    /// lastRowColumns is 4 % 3 = 1; row 0 holds 3 slots at x = -h, 0, h and z = v/2; row 1 holds 1
    /// slot at x = 0 and z = -v/2.
    /// </summary>
    private void RearrangeBench()
    {
        int numTargets = createdSlots.Count;
        BenchParameters configInfo = GetConfigurationForCardCount(numTargets);

        // With no matching parameters the slots keep their current transforms.
        if (configInfo == null)
        {
            Debug.LogError($"Could not get valid bench configuration; current bench limit ({wideBenchViewController.CurrentDisplayedBenchLimit}) does not support {numTargets} targets.");
            return;
        }

        var scaleVec = new Vector3(configInfo.scale, configInfo.scale, configInfo.scale);
        var pos = new Vector3();
        var targetIndex = 0;

        // Starts half a row above the origin; each row then moves down by verticalSpacing.
        pos.z = configInfo.verticalSpacing / 2f;

        int columns = configInfo.numColumns;
        // A remainder of zero means the last row is full, so it keeps the full column count.
        int lastRowColumns = configInfo.numColumns == 0 ? 0 : numTargets % configInfo.numColumns;
        if (lastRowColumns == 0)
            lastRowColumns = configInfo.numColumns;
        for (var r = 0; r < configInfo.numRows; r++)
        {
            // Every row after the first uses lastRowColumns.
            if (targetIndex > 0)
            {
                columns = lastRowColumns;
            }

            int numColumnsInRow = columns;
            if (configInfo.centerTargets)
            {
                // With centering, a partial row is centered on the slots it actually holds instead
                // of the full column width.
                numColumnsInRow = Mathf.Min(columns, numTargets - targetIndex);
            }

            // Puts the row's midpoint at x = 0: three columns with spacing 2 start at -2.
            pos.x = (-(numColumnsInRow - 1) * configInfo.horizontalSpacing) / 2f;
            for (var c = 0; c < columns; c++)
            {
                if (targetIndex >= numTargets) break;
                BenchSlot cardMover = createdSlots[targetIndex];

                cardMover.SetTransform(pos, scaleVec);

                pos.x += configInfo.horizontalSpacing;

                targetIndex++;
            }

            pos.z -= configInfo.verticalSpacing;
        }
    }

    private void GetColumnsAndRows(int numberOfTargets, ref int columns, ref int rows)
    {
        if (numberOfTargets == 0)
        {
            columns = 0;
            rows = 0;
        }
        else if (numberOfTargets >= 1 && numberOfTargets <= 3)
        {
            columns = 3;
            rows = 1;
        }
        else if (numberOfTargets == 4)
        {
            columns = 3;
            rows = 2;
        }
        else if (numberOfTargets == 5)
        {
            columns = 3;
            rows = 2;
        }
        else if (numberOfTargets >= 6 && numberOfTargets <= 8)
        {
            columns = 4;
            rows = 2;
        }
    }

    /// <summary>
    /// Example: with a displayed limit of 6 and no entry for 6, the entry for 5 is used.
    /// </summary>
    private BenchParameters GetConfigurationForCardCount(int numberOfTargets)
    {
        int currentBenchLimit = wideBenchViewController.CurrentDisplayedBenchLimit;
        List<BenchParameters> benchParametersSelection = null;

        // Checks for our current bench size
        if (!benchParametersPerCap.TryGetValue(currentBenchLimit, out benchParametersSelection))
            benchParametersSelection = benchParametersPerCap[_defaultBenchLimit]; // Good fallback

        // Returns the set of bench parameters for this cap and number of cards
        return GetBenchLayoutInfoForCount(numberOfTargets, benchParametersSelection);
    }

    /// <summary>
    /// The list is searched in order, so the first entry whose range covers the count wins; null
    /// when none does.
    /// </summary>
    private BenchParameters GetBenchLayoutInfoForCount(int numberOfTargets, List<BenchParameters> parametersForBenchLimit)
    {
        foreach (BenchParameters parameters in parametersForBenchLimit)
        {
            if (parameters.DoesCountFallWithinRange(numberOfTargets))
                return parameters;
        }
        return null;
    }

    public void ReEvaluateCardsForPossibleActionsOnBench()
    {
        for (int i = 0; i < ownedCards.Count; i++)
        {
            ownedCards[i].ReEvaluateSelectionHighlights();
        }
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        return ownedCards;
    }
    /// <summary>
    /// Hashed once and shared by all instances.
    /// </summary>
    private static readonly int IsHoveringAnimHash = Animator.StringToHash("isHovering");
}
