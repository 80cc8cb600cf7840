/*
 * Owns cards while they wait on a server result, tracking them in pendingCards as ownership is
 * gained and lost. When a match operation result for the current match arrives, each pending card
 * that the result's modifications do not move is handed, on the main thread, to the board owner
 * for its position or to its parent card. An OpLock is held until that card's animation trigger
 * fires. Private waiting cards can be matched to server addresses by position and index and made
 * public, and RevealAndReset and ResetOwnership return a card to its player's slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;

public class WaitingForServerOwner : BaseCardOwner
{
    [SerializeField]
    protected CardMover baseSlotMover;

    /// <summary>
    /// Kept in gain order; a card gained twice is listed twice, and Remove drops only its first
    /// copy.
    /// </summary>
    private List<Card3D> pendingCards = new List<Card3D>();

    /// <summary>
    /// True if any pending card is private; used as an early exit before address lookups.
    /// </summary>
    public bool HasWaitingPrivateCards => pendingCards.Any(x => x.IsPrivate);

    void Start()
    {
        // Subscribed here and removed in OnDestroy, so the static event does not call back into a
        // destroyed component.
        MatchService.receiveMatchOperationResult += ReceiveMatchOperation;
    }

    void OnDestroy()
    {
        MatchService.receiveMatchOperationResult -= ReceiveMatchOperation;
    }

    public override void OnGainOwnership(OwnerData data, bool gainedFromDrop = false)
    {
        base.OnGainOwnership(data, gainedFromDrop);
        pendingCards.Add(data.card);
    }

    public override void OnLoseOwnership(OwnerData data, bool droppingCard = false, bool reveal = false)
    {
        base.OnLoseOwnership(data, droppingCard, reveal);
        pendingCards.Remove(data.card);
    }

    public IEnumerable<Card3D> GetOwnedCards()
    {
        // Returns the live list, not a copy, so callers see later additions and removals.
        return pendingCards;
    }

    public override CardMover GetMover(Card3D card3D)
    {
        // Every held card uses the same mover, whatever the card.
        return baseSlotMover;
    }

    public void RevealAndReset(Card3D card)
    {
        // Uses the same slot lookup as ResetOwnership, preceded by a reveal and a switch to the
        // MatchManager reveal mover.
        Reveal(card);
        card.positioner.SetMover(MonoSingleton<MatchManager>.instance.RevealMover);
        PlayerController owningPlayer = MonoSingleton<MatchManager>.instance.board.GetPlayer(card.playerID);
        PlayerPos playerPos = Board.GetPlayerPos(card.cardInfo.currentPos);
        ICardOwner cardOwner = owningPlayer.GetSlot(playerPos);
        card.SetOwnership(cardOwner, false, false);
    }

    public void ResetOwnership(Card3D card)
    {
        PlayerController owningPlayer = MonoSingleton<MatchManager>.instance.board.GetPlayer(card.playerID);
        // The slot is found on the card's own player, from the player-relative position of its
        // current board position.
        PlayerPos playerPos = Board.GetPlayerPos(card.cardInfo.currentPos);
        ICardOwner cardOwner = owningPlayer.GetSlot(playerPos);
        card.SetOwnership(cardOwner, false, false);
    }

    public void PublicizeWaitingCards(IEnumerable<CardAddress> cardLocations)
    {
        // Skips the per-address search when no private card is waiting.
        if (!HasWaitingPrivateCards) return;
        foreach (CardAddress location in cardLocations)
        {
            Card3D waitingCard = GetPrivateWaitingCard(location);
            if (waitingCard)
            {
                // Addresses with no matching private card are ignored; a matched card is made
                // public with that address's entity ID and position.
                waitingCard.MakeCardPublic(location.entityID, location.pos);
            }
        }
    }

    public bool TryGetPrivateWaitingCard(CardAddress address, out Card3D waitingCard)
    {
        if (!HasWaitingPrivateCards)
        {
            waitingCard = null;
            return false;
        }
        waitingCard = GetPrivateWaitingCard(address);
        // True only when a private pending card matches the address's position and index.
        return waitingCard != null;
    }

    private Card3D GetPrivateWaitingCard(CardAddress address)
    {
        // The first match wins, so two private cards with the same pos and index resolve to the
        // earlier one in pendingCards.
        return pendingCards.FirstOrDefault(x => x.IsPrivate && IsEquivalentPrivateAddress(x.CardAddress, address));
    }

    private bool IsEquivalentPrivateAddress(CardAddress addressA, CardAddress addressB)
    {
        // Entity IDs are ignored: a card at pos P, index 2 matches any address at P, index 2.
        return addressA.pos == addressB.pos && addressA.index == addressB.index;
    }

    private void ReceiveMatchOperation(string matchID, MatchOperationResult result, List<ActionModification> mods)
    {
        // Results for other matches are dropped before anything is queued.
        if (!NetworkMatchController.currentMatchID.Equals(matchID))
        {
            return;
        }
        // The work is enqueued on the main thread dispatcher because it touches Unity objects and
        // the pending list.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            if (pendingCards.Count == 0)
            {
                return;
            }

            if (mods.Count == 1 && mods[0] is CreateUITriggerModification uiSingleMod && uiSingleMod.uiTriggerDelta.triggerKey == ClientTrigger.CAN_ATTEMPT_RETREAT)
            {
                // this case occurs during a retreat after search, we want to allow the waiting cards to move because they will be move in the search result
                return;
            }

            // we don't want to send move the cards that are about to be moved by following mods
            var movingCards = new List<Card3D>();
            // Cards without cardInfo stay waiting. For example, with A and B pending and a move
            // delta from B's entity, only A is handed back now.
            for (int i = 0; i < pendingCards.Count; i++)
            {
                if (pendingCards[i].cardInfo != null && !IsCardPositionModifiedByAnyUpcomingModification(pendingCards[i].cardInfo.entityID, mods))
                {
                    movingCards.Add(pendingCards[i]);
                }
            }
            foreach (var card in movingCards)
            {
                // One lock per card, each released by the trigger queued below, so the operation
                // lock holds until every returned card's trigger fires.
                MonoSingleton<MatchManager>.instance.OpLock.AddLock(null);
                // A missing or empty parent ID means the card goes to the board owner for its
                // position; otherwise it is reattached to its parent card.
                string parentEntityID = card.cardInfo?.parentEntityID;
                if (string.IsNullOrEmpty(parentEntityID))
                {
                    card.SetOwnership(MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(card.cardInfo.currentPos));
                }
                else
                {
                    Card3D parentCard = MonoSingleton<MatchManager>.instance.GetCard(parentEntityID, BoardPos.INVALID);
                    card.SetOwnership(parentCard);
                }
                // Queued on the positioner, so the lock is released after the animations already
                // queued for this card.
                card.positioner.QueueAnimation(new CardAnimEventTrigger((CardPositioner pos) => MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(), true), null);
            }
        });
    }

    private bool IsCardPositionModifiedByAnyUpcomingModification(string entityID, List<ActionModification> mods)
    {
        // Checks only the source address of move, swap and attach deltas and the pre-evolve
        // address of evolve deltas; any other modification type never counts as moving the card.
        foreach (ActionModification mod in mods)
        {
            MoveCardsModification moveMod = mod as MoveCardsModification;
            if (moveMod != null && moveMod.moveCardDeltas.Find(delta => delta.fromCardAddress.entityID.Equals(entityID)) != null)
                return true;

            SwapCardsModification swapMod = mod as SwapCardsModification;
            if (swapMod != null && swapMod.swapCardDeltas.Find(delta => delta.fromCardAddress.entityID.Equals(entityID)) != null)
                return true;

            AttachCardsModification attachMod = mod as AttachCardsModification;
            if (attachMod != null && attachMod.attachCardDeltas.Find(delta => delta.fromCardAddress.entityID.Equals(entityID)) != null)
                return true;

            EvolveModification evolveMod = mod as EvolveModification;
            if (evolveMod != null && evolveMod.EvolveCardDeltas.Find(delta => delta.evolvedCardFromAddress.entityID.Equals(entityID)) != null)
                return true;
        }
        return false;
    }
}
