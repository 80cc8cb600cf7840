/*
 * Plays a swap-cards modification on the board. RunOperation groups the deltas by source and
 * destination board position, asks owners of those positions to prepare for removal and later
 * insertion, and polls the returned waiters before the next phase starts. Prize destination
 * indices are corrected, cards may be pulled to a focus spot, and then each card is moved by its
 * own coroutine, one at a time. A flag records each finished phase, so
 * CleanupAfterOperationFailure can stop running coroutines, run only the phases that were skipped
 * with no waiting, and snap every card into its final place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANNOLIX.NewRelic;
using UnityEngine;

public class SwapCardsOperation : MoveCardOperation
{
    /// <summary>
    /// Source positions where a swapped card may still be held by the pile and must first be pulled
    /// out to the focus spot.
    /// </summary>
    static readonly PlayerPos[] PositionsThatStackCards = new[] { PlayerPos.DISCARD, PlayerPos.PRIZE, PlayerPos.DECK };

    private MatchLogic.SwapCardsModification mod;

    /// <summary>
    /// Each of these flags is set once its phase has run, so failure cleanup does not repeat a
    /// phase that already happened.
    /// </summary>
    private bool removalPrepared;
    private bool insertPrepared;
    private bool prizeIndicesSwapped;
    private bool hiddenCardsExtracted;
    private bool cardsExtractedToTempOwner;

    private List<KeyValuePair<Card3D, MatchLogic.SwapCardsModification.SwapCardDelta>> targetedCard3Ds;

    /// <summary>
    /// Maps each board position to (index, entityID) pairs, holding only deltas that Collate
    /// accepted for that position.
    /// </summary>
    private Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> cardPrevPosInfo;
    private Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> cardNextPosInfo;

    /// <summary>
    /// The count of focus moves started; the completion callback raises numCardExtractionsFinished,
    /// and RunOperation waits until the two are equal.
    /// </summary>
    private int numExtractedCards;
    private int numCardExtractionsFinished;
    
    public SwapCardsOperation(MatchLogic.MatchOperationResult operation, MatchLogic.SwapCardsModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }

    /// <summary>
    /// With no deltas, only the sidebar update and the completion flag run.
    /// </summary>
    protected override IEnumerator RunOperation()
    {
        if (mod.swapCardDeltas.Count > 0)
        {
            if (MonoSingleton<MatchManager>.instance.WaitingOwner.HasWaitingPrivateCards)
            {
                // Makes public those waiting private cards whose source entity ID does not start
                // with "PRIVATE", passing a new CardAddress built from each delta's source
                // address.
                MonoSingleton<MatchManager>.instance.WaitingOwner.PublicizeWaitingCards(mod.swapCardDeltas.Where(delta => !delta.fromCardAddress.entityID.StartsWith("PRIVATE")).Select(x => new MatchLogic.CardAddress()
                {
                    entityID = x.fromCardAddress.entityID,
                    pos = x.fromCardAddress.pos,
                    index = x.fromCardAddress.index
                }));
            }

            CollateMovementInfoByBoardPos(mod.swapCardDeltas, out cardPrevPosInfo, out cardNextPosInfo);

            // Removal preparation starts here, but its waiters are only polled after the
            // extraction and temp-owner steps, so that work overlaps with it.
            var removalPrepWaiters = PrepareRemovalForPrevBoardPositions(cardPrevPosInfo);

            // The player is taken from the first delta's source position only.
            var activePlayerID = Board.GetPlayerI(mod.swapCardDeltas[0].fromCardAddress.pos);
            var activePlayer = MonoSingleton<MatchManager>.instance.board.GetPlayer(activePlayerID);

            if (mod.swapCardDeltas.Any(x => MatchLogic.MatchUtils.IsPrize(x.fromCardAddress.pos)))
            {
                if (MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen())
                {
                    MonoSingleton<MatchManager>.instance.MenuNavigation.CloseAll();
                }

                // This rewrites destination indices and rebuilds cardNextPosInfo, so it must run
                // before insertion preparation reads that map.
                UpdatePrizeSwapIndices(activePlayer);
            }

            if (!mod.keepCardsHidden)
            {
                numCardExtractionsFinished = 0;

                var extractionDelay = new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.swapOp_extractHiddenStaggerDelay);
                foreach (var delta in mod.swapCardDeltas)
                {
                    if (DoesCardNeedExtractionToFocus(
                        delta.fromCardAddress.entityID,
                        Board.GetPlayerPos(delta.fromCardAddress.pos),
                        Board.GetPlayerPos(delta.toCardAddress.pos)))
                    {
                        // Incremented before the move starts because SendCardToFocusSpot calls the
                        // callback at once when the card is missing, which keeps the two counters
                        // balanced.
                        ++numExtractedCards;
                        SendCardToFocusSpot(delta, OnMoveToFocusComplete);
                        yield return extractionDelay;
                    }
                }

                // Set before the wait, since every extraction has already started and cleanup must
                // not start them again.
                hiddenCardsExtracted = true;

                while (numCardExtractionsFinished < numExtractedCards)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.swapOp_postExtractHiddenYieldTime);
            }

            // This local list shadows the field of the same name.
            var targetedCard3Ds = GetCardsTargetedBySwap(mod);
            ExtractCardsToTempOwner(targetedCard3Ds);

            // Loops until every removal waiter returns false.
            while(removalPrepWaiters.Any(awaitingRemoval => awaitingRemoval()))
            {
                yield return null;
            }

            // Insertion preparation starts only after all removals are prepared.
            var insertionPrepWaiters = PrepareInsertionForNextBoardPositions();
            // Cards are moved in list order, and each coroutine finishes before the next starts;
            // registering it in movedCards lets failure cleanup stop it.
            foreach (var card3Ds in targetedCard3Ds)
            {
                Card3D card = card3Ds.Key;
                MatchLogic.SwapCardsModification.SwapCardDelta delta = card3Ds.Value;

                // A non-empty destination parent entity means the card goes onto another card
                // rather than into a slot.
                if (!string.IsNullOrEmpty(delta.toCardAddress.parentEntityID))
                {
                    //we are attaching to another card
                    Coroutine processCoroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(
                        this.ProcessAttachedCard(
                            card, 
                            delta.toCardAddress.pos, 
                            delta.toCardAddress.index, 
                            delta.toCardAddress.parentEntityID));

                    movedCards.Add(delta, new ProcessedCard(processCoroutine, card));

                    yield return processCoroutine;
                }
                else
                {
                    //we are not attaching to another card
                    Coroutine processCoroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(
                        this.ProcessCard(
                            card, 
                            delta.fromCardAddress.pos, 
                            delta.toCardAddress.pos, 
                            delta.toCardAddress.index));

                    movedCards.Add(delta, new ProcessedCard(processCoroutine, card));

                    yield return processCoroutine;
                }
            }

            while(insertionPrepWaiters.Any(awaitingInsertion => awaitingInsertion()))
            {
                yield return null;
            }
        }

        //The match info sidebar needs to be made visible again for local player after the other player's selects battle position.
        if (MonoSingleton<MatchManager>.instance.IsMyTurn)
        {
            MonoSingleton<MatchManager>.instance.MatchInfoSidebar.SetVisibility(true);
        }
        // Reached only when every phase has completed; failures are handled by
        // CleanupAfterOperationFailure.
        operationCompletedNormally = true;
    }

    /// <summary>
    /// Returns a list of cards that are object targets for the given modification.
    /// If all the targeted card's are benching or retreating cars, then the list is guaranteed to be sorted by ToPos
    /// </summary>
    private List<KeyValuePair<Card3D, MatchLogic.SwapCardsModification.SwapCardDelta>> GetCardsTargetedBySwap(MatchLogic.SwapCardsModification swapMod)
    {
        // Resolves each delta's Card3D from its source entity, position and index, and keeps it
        // paired with its delta.
        var result = swapMod.swapCardDeltas.Select(delta =>
            new KeyValuePair<Card3D, MatchLogic.SwapCardsModification.SwapCardDelta>(MonoSingleton<MatchManager>.instance.GetCard(
                delta.fromCardAddress.entityID,
                delta.fromCardAddress.pos,
                delta.fromCardAddress.index)
            , delta)).ToList();

        if (result.TrueForAll(swapTarget => ClientMatchUtils.IsMotionBetweenActiveAndBench(swapTarget.Value.toCardAddress.pos, swapTarget.Value.fromCardAddress.pos)))
        {
            // The comparison uses rhs against lhs, so the list is sorted in descending order of
            // destination position; it runs only when every delta moves between active and bench,
            // and an empty list also passes TrueForAll.
            result.Sort((lhsSwap, rhsSwap) => rhsSwap.Value.toCardAddress.pos.CompareTo(lhsSwap.Value.toCardAddress.pos));
        }

        return result;
    }

    private void ExtractCardsToTempOwner(IEnumerable<KeyValuePair<Card3D, MatchLogic.SwapCardsModification.SwapCardDelta>> cardDeltaPairs)
    {
        foreach (var cardDeltaPair in cardDeltaPairs)
        {
            Card3D card = cardDeltaPair.Key;
            MatchLogic.SwapCardsModification.SwapCardDelta delta = cardDeltaPair.Value;

            // Cards whose current owner differs from the owner of their source position are left
            // as they are.
            if (ShouldCardBeExtractedToTempOwner(card, delta.fromCardAddress.pos))
            {
                // Set ownership to a temp holder to get code-driven movement reset and catch newly-drawn cards that lack owners
                card.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner);
            }
        }

        // Set even when no card qualified, so cleanup skips this step.
        cardsExtractedToTempOwner = true;
    }

    static bool ShouldCardBeExtractedToTempOwner(Card3D swappedCard, MatchLogic.BoardPos initialPosition)
    {
        // Returns true when the source position has no owner, or when that owner is the card's
        // current owner; an owner that is not a PlayerCardOwner casts to null and fails the
        // comparison.
        PlayerCardOwner posOwner = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(initialPosition);
        return posOwner == null || posOwner == swappedCard.owner as PlayerCardOwner;
    }

    void OnMoveToFocusComplete(CardPositioner pos)
    {
        ++numCardExtractionsFinished;
    }

    /// <summary>
    /// Reads the cardNextPosInfo field, so it sees indices that UpdatePrizeSwapIndices rewrote;
    /// owners that return null add nothing to wait for.
    /// </summary>
    List<Func<bool>> PrepareInsertionForNextBoardPositions() {
        var insertPrepWaiters = new List<Func<bool>>();
        foreach (var insertPosMod in cardNextPosInfo) {
            IRequiresInsertPreparation insertPrepRequirer = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(insertPosMod.Key) as IRequiresInsertPreparation;
            if (insertPrepRequirer != null) {
                Func<bool> waiter = insertPrepRequirer.PrepareForInsertion(insertPosMod.Value);
                if (waiter != null) {
                    insertPrepWaiters.Add(waiter);
                }
            }
        }

        insertPrepared = true;

        return insertPrepWaiters;
    }

    /// <summary>
    /// Same pattern as insertion preparation, but reads the map passed in; only owners implementing
    /// the removal interface take part.
    /// </summary>
    List<Func<bool>> PrepareRemovalForPrevBoardPositions(Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> modsFromPrev) {
        var removalPrepWaiters = new List<Func<bool>>();
        foreach (var removalModForPos in modsFromPrev) {
            IRequiresRemovalPreparation removalPrepRequirer = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(removalModForPos.Key) as IRequiresRemovalPreparation;
            if (removalPrepRequirer != null) {
                Func<bool> waiter = removalPrepRequirer.PrepareForRemoval(removalModForPos.Value);
                if (waiter != null) {
                    removalPrepWaiters.Add(waiter);
                }
            }
        }

        removalPrepared = true;

        return removalPrepWaiters;
    }

    void UpdatePrizeSwapIndices(PlayerController player)
    {
        // Uses the first two deltas as the swapped pair, so it needs at least two. When a prize
        // card leaves, the other card's destination index becomes that card's CardOrder: a prize
        // card at order 4 swapped with a hand card sends the hand card to index 4.
        if (MatchLogic.MatchUtils.IsPrize(mod.swapCardDeltas[0].fromCardAddress.pos))
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(
                mod.swapCardDeltas[0].fromCardAddress.entityID,
                mod.swapCardDeltas[0].fromCardAddress.pos,
                mod.swapCardDeltas[0].fromCardAddress.index);

            mod.swapCardDeltas[1].toCardAddress.index = card.positioner.CardOrder;
        }
        if (MatchLogic.MatchUtils.IsPrize(mod.swapCardDeltas[1].fromCardAddress.pos))
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(
                mod.swapCardDeltas[1].fromCardAddress.entityID,
                mod.swapCardDeltas[1].fromCardAddress.pos,
                mod.swapCardDeltas[1].fromCardAddress.index);

            mod.swapCardDeltas[0].toCardAddress.index = card.positioner.CardOrder;
        }

        // Rebuilds only the destination map, because only destination indices changed; the rebuilt
        // source map is discarded.
        CollateMovementInfoByBoardPos(mod.swapCardDeltas, out _, out cardNextPosInfo);

        if (player.prize.prizeDisplayMenu.IsAwaitingSelection)
        {
            player.prize.prizeDisplayMenu.AnimateSelection();
        }

        prizeIndicesSwapped = true;
    }

    /// <summary>
    /// Moves the card under the focus mover of its player and queues a trigger that raises the
    /// callback when it arrives; when immediate is true the card is placed at once, as failure
    /// cleanup needs.
    /// </summary>
    static void SendCardToFocusSpot(MatchLogic.SwapCardsModification.SwapCardDelta delta, CardAnimEventTrigger.CardAnimEvent onMoveToFocusComplete, bool immediate = false)
    {
        var activeCard =
                MonoSingleton<MatchManager>.instance.GetCard(
                    delta.fromCardAddress.entityID,
                    delta.fromCardAddress.pos,
                    delta.fromCardAddress.index);

        if (activeCard) //make sure card is still around at this point
        {
            CardMover prevMover = MonoSingleton<MatchManager>.instance.board.GetCardFocus(activeCard.playerID);

            activeCard.positioner.SetMover(prevMover);
            activeCard.positioner.QueueAnimation(new CardAnimEventTrigger(onMoveToFocusComplete), null);

            if (immediate)
            {
                prevMover.ForceMovedCardIntoPosition(activeCard.positioner);
            }
        }
        else
        {
            // Reports completion with a null positioner so that waiting counters still advance.
            onMoveToFocusComplete(null);
        }
    }

    static bool DoesCardNeedExtractionToFocus(string entityID, PlayerPos prevPos, PlayerPos curPos)
    {
        // True when the card is still held by a stacking pile, or when it goes from active to
        // bench.
        return DoesCardNeedToBeRemovedFromStack(prevPos, entityID) ||
               IsCardBeingBenchedFromActive(prevPos, curPos);   
    }

    static bool IsCardBeingBenchedFromActive(PlayerPos prevPos, PlayerPos curPos)
    {
        return prevPos == PlayerPos.ACTIVE && curPos == PlayerPos.BENCH;
    }

    static bool DoesCardNeedToBeRemovedFromStack(PlayerPos prevPos, string entityID)
    {
        return DoesPositionStackCards(prevPos) && IsCardStillInStack(entityID);
    }

    static bool IsCardStillInStack(string entityID)
    {
        // True when the entity is not registered as a card yet, or when the card is still moved by
        // its owner's mover.
        return !MonoSingleton<MatchManager>.instance.IsCardRegistered(entityID) ||
        MonoSingleton<MatchManager>.instance.GetCard(entityID).IsMovedByOwnerProvidedMover;
    }

    static bool DoesPositionStackCards(PlayerPos pos)
    {
        return PositionsThatStackCards.Contains(pos);
    }

    /// <summary>
    /// Resolves the destination slot from the player and position, then uses the base overload.
    /// </summary>
    protected override void MoveCard(PlayerController player, Card3D card, PlayerPos toPos)
    {
        ICardOwner endSlot = player.GetSlot(toPos);

        MoveCard(card, endSlot, false);
    }

    void CollateMovementInfoByBoardPos(List<MatchLogic.SwapCardsModification.SwapCardDelta> deltas, out Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> modsGroupedByPrevPos, out Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>> modsGroupedByToPos)
    {
        modsGroupedByPrevPos = new Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>>();
        modsGroupedByToPos = new Dictionary<MatchLogic.BoardPos, List<KeyValuePair<int, string>>>();

        foreach (var delta in deltas)
        {
            // Deltas attaching to or leaving a parent card, or with a negative index, are not
            // grouped; the same rule applies to the destination side. For example, two bench
            // deltas at indices 0 and 2 give one key with both pairs.
            if (string.IsNullOrEmpty(delta.fromCardAddress.parentEntityID) && 
                delta.fromCardAddress.index >= 0 &&
                MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(delta.fromCardAddress.pos) is IRequiresRemovalPreparation)
            {
                if (!modsGroupedByPrevPos.ContainsKey(delta.fromCardAddress.pos))
                {
                    modsGroupedByPrevPos.Add(delta.fromCardAddress.pos, new List<KeyValuePair<int, string>>() {
                        new KeyValuePair<int, string>(delta.fromCardAddress.index, delta.fromCardAddress.entityID)
                    });
                }
                else
                {
                    modsGroupedByPrevPos[delta.fromCardAddress.pos].Add(
                        new KeyValuePair<int, string>(delta.fromCardAddress.index, delta.fromCardAddress.entityID));
                }
            }

            if (string.IsNullOrEmpty(delta.toCardAddress.parentEntityID) && 
                delta.toCardAddress.index >= 0 &&
                MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(delta.toCardAddress.pos) is IRequiresInsertPreparation)
            {
                if (!modsGroupedByToPos.ContainsKey(delta.toCardAddress.pos))
                {
                    modsGroupedByToPos.Add(delta.toCardAddress.pos, new List<KeyValuePair<int, string>>() {
                        new KeyValuePair<int, string>(delta.toCardAddress.index, delta.toCardAddress.entityID)
                    });
                }
                else
                {
                    modsGroupedByToPos[delta.toCardAddress.pos].Add(
                        new KeyValuePair<int, string>(delta.toCardAddress.index, delta.toCardAddress.entityID));
                }
            }
        }
    }

    protected override float TimeoutDuration_s
    {
        get
        {
            // Seconds before timeout: 10 plus one per delta, so a two-card swap gets 12.
            return 10 + this.mod.swapCardDeltas.Count;
        }            
    }

    protected override void AppendOperationSpecificTimeoutData(IInsightsEvent evt)
    {            
        evt.Add("SwapAtch", this.mod.swapAttachments ? "Y" : "N");
        evt.Add("SwapHidden", this.mod.keepCardsHidden ? "Y" : "N");
        
        StringBuilder swapCardsDetails = new StringBuilder();
        foreach(var delta in mod.swapCardDeltas)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(delta.fromCardAddress.entityID, out string cardId);
            // Each delta adds one line in the form "cardId : entityID@index -> pos@index".
            swapCardsDetails.AppendLine(
                $"{cardId} : " +
                $"{delta.fromCardAddress.entityID}@{delta.fromCardAddress.index} -> " +
                $"{delta.toCardAddress.pos}@{delta.toCardAddress.index}");
        }
        evt.Add("SwapCardsDetails", swapCardsDetails.ToString());    
    }

    protected override void CleanupAfterOperationFailure()
    {
        // Move coroutines still running are stopped first, so they do not fight the forced
        // placement below.
        foreach (var entry in movedCards)
        {
            if (entry.Value.coroutine != null)
            {
                LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StopCoroutine(
                    entry.Value.coroutine);
            }
        }

        // The maps are null if the failure came before RunOperation built them.
        if (cardPrevPosInfo == null || cardNextPosInfo == null)
        {
            CollateMovementInfoByBoardPos(mod.swapCardDeltas, out cardPrevPosInfo, out cardNextPosInfo);
        }
        
        if (!removalPrepared)
        {
            // The returned waiters are ignored here; cleanup never waits.
            PrepareRemovalForPrevBoardPositions(cardPrevPosInfo);
        }

        if (!prizeIndicesSwapped)
        {
            if (mod.swapCardDeltas.Any(x => MatchLogic.MatchUtils.IsPrize(x.fromCardAddress.pos)))
            {
                PlayerID activePlayerID = Board.GetPlayerI(mod.swapCardDeltas[0].fromCardAddress.pos);
                PlayerController activePlayer = MonoSingleton<MatchManager>.instance.board.GetPlayer(activePlayerID);

                UpdatePrizeSwapIndices(activePlayer);
            }
        }

        // Extractions are placed immediately; their completion counters are not awaited.
        if (!mod.keepCardsHidden && !hiddenCardsExtracted)
        {
            foreach (var delta in mod.swapCardDeltas)
            {
                if (DoesCardNeedExtractionToFocus(
                    delta.fromCardAddress.entityID,
                    Board.GetPlayerPos(delta.fromCardAddress.pos),
                    Board.GetPlayerPos(delta.toCardAddress.pos)))
                {
                    SendCardToFocusSpot(delta, OnMoveToFocusComplete, true);
                }
            }

            hiddenCardsExtracted = true;
        }

        var targetedCard3Ds = GetCardsTargetedBySwap(mod);

        if (!cardsExtractedToTempOwner) 
        {
            ExtractCardsToTempOwner(targetedCard3Ds);
        }
        
        if (!insertPrepared)
        {
            PrepareInsertionForNextBoardPositions();
        }

        // A set, so each parent snaps its attachments once even when several cards attach to it.
        var attachingToCards = new HashSet<Card3D>();

        foreach (var card3Ds in targetedCard3Ds)
        {
            Card3D card = card3Ds.Key;
            MatchLogic.SwapCardsModification.SwapCardDelta delta = card3Ds.Value;

            if (!string.IsNullOrEmpty(delta.toCardAddress.parentEntityID))
            {
                //we are attaching to another card
                var parentCard = MonoSingleton<MatchManager>.instance.GetCard(delta.toCardAddress.parentEntityID);
                attachingToCards.Add(parentCard);
                card.SetOwnership(parentCard);
                // Ownership moves to the parent and running animations stop, leaving the snap
                // below to place the card.
                card.positioner.StopAllAnimations();
            }
            else
            {
                //we are not attaching to another card 
                
                if (card.cardInfo == null)
                {
                    MonoSingleton<MatchManager>.instance.MovePrivateCard(card, delta.fromCardAddress.pos, delta.toCardAddress.pos);
                }
                
                MoveCard(MonoSingleton<MatchManager>.instance.board.GetPlayer(card.playerID), card, Board.GetPlayerPos(delta.toCardAddress.pos));
                // Puts the card at its new mover's spot at once instead of animating.
                card.positioner.CurrentMover.ForceMovedCardIntoPosition(card.positioner);

                // Only allow opponent to see cards that move to hand if we are certain card is not private and does not have private card slot as owner
                if (card.playerID == PlayerID.OPPONENT 
                    && MatchLogic.MatchUtils.IsHand(delta.toCardAddress.pos)
                    && card.entityID != "PRIVATE")
                {
                    card.Privatize(delta.toCardAddress.pos);
                }
            }
        }

        foreach (var attachingCard in attachingToCards)
        {
            attachingCard.SnapAllAttachmentsIntoPlace();
        }

        //The match info sidebar needs to be made visible again ... When operation is interrupted.
        if (MonoSingleton<MatchManager>.instance.IsMyTurn)
        {
            MonoSingleton<MatchManager>.instance.MatchInfoSidebar.SetVisibility(true);
        }
    }
}
