/*
 * Plays out the evolve and devolve deltas of an evolve modification on the 3D board, one delta at
 * a time in order. In both directions, the card at the evolved-from address takes the slot, status
 * effects and damage of the card at the evolving address. Evolving keeps the replaced card as an
 * attachment of the newcomer. Devolving moves the listed attachments, and on the bench the
 * replaced card as well, to the match's temp owner. Both paths hold an OpLock entry under one
 * shared key while they run. When the operation fails, CleanupAfterOperationFailure releases that
 * lock and snaps every delta to its end state without animation.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using System.Text;
using MatchLogic;
using LANNOLIX.Audio.API;
using UnityEngine;

public class EvolveOperation : MatchOperation
{
    /// <summary>
    /// Shared by EvolveCard and DevolveCard, so both add and remove the same OpLock entry.
    /// CleanupAfterOperationFailure also removes it by this key.
    /// </summary>
    private static readonly string opLockKey = "evolveOp";
    private MatchLogic.EvolveModification mod;

    public EvolveOperation(MatchOperationResult operation, MatchLogic.EvolveModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        foreach (MatchLogic.EvolveModification.EvolveCardDelta evolveDelta in mod.EvolveCardDeltas)
        {
            if (evolveDelta.devolve)
            {
                yield return DevolveCard(evolveDelta);
            }
            else
            {
                Card3D evolvedCard = MonoSingleton<MatchManager>.instance.GetCard(evolveDelta.evolvingCardAddress.entityID, BoardPos.NONE);
                Card3D prevolveCard = MonoSingleton<MatchManager>.instance.GetCard(evolveDelta.evolvedCardFromAddress.entityID, evolveDelta.evolvedCardFromAddress.pos);

                // If the evolving card is already owned by the evolved-from card, the evolve is
                // already in place. The delta is then only marked complete, with no animation or
                // padding wait.
                if (evolvedCard.owner != prevolveCard)
                {
                    // Argument order matters: the evolving-address card goes in as originalCard
                    // and becomes the attachment.
                    yield return EvolveCard(evolvedCard, prevolveCard, evolveOp: this);
                    yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.postOp_paddingYieldTime);
                }
                else
                {
                    operationCompletedNormally = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs the same animated swap for client-side use. With no operation passed, no completion
    /// flag is set, though the OpLock is still taken and released.
    /// </summary>
    public static IEnumerator PlayClientSideEvolveSequence(Card3D originalCard, Card3D newCard)
    {
        yield return EvolveCard(originalCard, newCard);
    }

    private static IEnumerator EvolveCard(Card3D originalCard, Card3D newCard, EvolveOperation evolveOp = null)
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.evolveCard);

        ManagerSingleton<RainierAudio>.instance.SetAmbientEvolveParamTimer(RainierAudioParam.EvolveOrTimerParam.Evolve);

        ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();
        MonoSingleton<MatchManager>.instance.OpLock.AddLock(opLockKey);

        // When an opponent's card evolves into a card in hand, the new card first switches to the
        // reveal mover. It then waits evoOp_revealDuration if that is positive.
        if (originalCard.playerID == PlayerID.OPPONENT && MatchLogic.MatchUtils.IsHand(newCard.CurrentOwnerBoardPos))
        {
            newCard.positioner.SetMover(MonoSingleton<MatchManager>.instance.RevealMover);

            if (MonoSingleton<MatchManager>.instance.paths.evoOp_revealDuration > 0)
            {
                yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.evoOp_revealDuration);
            }
        }

        // Captured before the swap, because ProcessEvolutionSwap changes newCard's owner. It is
        // needed afterwards to clear the tap override set during the swap.
        PlayerCardOwner originalOwner = newCard.owner as PlayerCardOwner;
        ProcessEvolutionSwap(originalCard, newCard);
        yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.evoOp_evoFXduration);

        //escape the enumerator exception :(
        IEnumerable<Card3D> attachmentsToReparent = new List<Card3D>(originalCard.GetOwnedCards());
        // Each former attachment of originalCard has its animations stopped and is re-owned by
        // newCard.
        foreach (Card3D cardToReparent in attachmentsToReparent)
        {
            cardToReparent.positioner.StopAllAnimations();
            cardToReparent.SetOwnership(newCard);
            yield return null; //we could have a lot of cards to reparent. So go ahead and give them a frame to update
        }

        // Damage moves after the reparenting; originalCard is left with its damage cleared.
        TransferDamage(originalCard, newCard);

        newCard.ClearOwnerTapBehaviorOverride(originalOwner);
        newCard.ReturnToOwner();

        // The lock is released before the completion flag is set. If the coroutine stops earlier,
        // the lock stays held until something removes it, as CleanupAfterOperationFailure does.
        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(opLockKey);

        if (evolveOp != null)
        {
            evolveOp.operationCompletedNormally = true;
        }
    }

    /// <summary>
    /// Puts newCard into originalCard's slot and makes originalCard its attachment. newCard's taps
    /// are blocked by a CardInteractionBlock override until EvolveCard clears it.
    /// </summary>
    private static void ProcessEvolutionSwap(Card3D originalCard, Card3D newCard)
    {
        newCard.OverrideOwnerTapBehavior(new CardInteractionBlock());
        PlayerPos currentOwner = Board.GetPlayerPos(originalCard.CurrentOwnerBoardPos);
        PlayerController controller = MonoSingleton<MatchManager>.instance.board.GetPlayer(originalCard.playerID);
        int bench_index = -1;
        CardViewMode prevolveViewMode = originalCard.view.cardViewMode;

        if (currentOwner == PlayerPos.BENCH)
        {
            // Read while originalCard still sits in its bench slot, so newCard can be placed at
            // the same index; for example, slot 2 stays slot 2.
            bench_index = controller.bench.GetSlotIndex(originalCard);
        }

        originalCard.positioner.StopAllAnimations();
        originalCard.SetOwnership(newCard);
        newCard.positioner.StopAllAnimations();

        if (currentOwner == PlayerPos.BENCH)
        {
            controller.bench.TakeOwnershipAtIndex(newCard, bench_index);
        }
        else
        {
            newCard.SetOwnership(controller.GetSlot(currentOwner));
        }

        // Status effects and buff states carry over before originalCard's badges are removed.
        newCard.view.statusEffects.TransferStatusEffects(originalCard.view.statusEffects);
        newCard.ReEvaluateBuffStates();

        originalCard.view.badges.RemoveAllBadges();

        // A failure while spawning the effect is logged and does not stop the swap or the
        // coroutine that called it.
        try
        {
            ManagerSingleton<FXManager>.instance.SpawnEvolveFXEvent(8f, newCard.transform, prevolveViewMode);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void TransferDamage(Card3D originalCard, Card3D newCard)
    {
        // Example: if GetCurrentTensDamage on originalCard returns 3, newCard's damage total is
        // modified by 3. A zero value skips the call, and originalCard's damage is cleared in both
        // cases.
        if (originalCard.health.GetCurrentTensDamage() != 0)
        {
            newCard.health.ModifyDamageTotal(originalCard.health.GetCurrentTensDamage());
        }
        originalCard.health.ClearDamage();
    }

    IEnumerator DevolveCard(MatchLogic.EvolveModification.EvolveCardDelta evolveDelta)
    {
        MonoSingleton<MatchManager>.instance.OpLock.AddLock(opLockKey);

        // Deferred LINQ query over the delta's removed cards. It is enumerated again for each
        // Contains check in BifurcateAttachmentsByOutcome.
        var removedCardIDs = evolveDelta.removedCards.Select(entity => entity.entityID);

        Card3D formerlyEvolvedCard = MonoSingleton<MatchManager>.instance.GetCard(evolveDelta.evolvingCardAddress.entityID, BoardPos.NONE);
        Card3D newlyDevolvedCard = MonoSingleton<MatchManager>.instance.GetCard(evolveDelta.evolvedCardFromAddress.entityID, BoardPos.NONE);

        PlayerController localPlayerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(formerlyEvolvedCard.playerID);

        // The slot kind comes from newlyDevolvedCard's owner position, while the bench index below
        // comes from formerlyEvolvedCard.
        PlayerPos originalCardCurrentOwnerPlayerPos = Board.GetPlayerPos(newlyDevolvedCard.CurrentOwnerBoardPos);

        int originalCardBenchSlotIndex = -1;
        if (originalCardCurrentOwnerPlayerPos == PlayerPos.BENCH)
        {
            originalCardBenchSlotIndex = localPlayerController.bench.GetSlotIndex(formerlyEvolvedCard);
        }

        // The hard cast throws InvalidCastException if formerlyEvolvedCard's owner is not a
        // PlayerCardOwner.
        PlayerCardOwner originalOwner = (PlayerCardOwner)formerlyEvolvedCard.owner;
        PlayerCardOwner tempOwner = MonoSingleton<MatchManager>.instance.TempOwner;

        //update ownership of the card being devolved to
        if (originalCardCurrentOwnerPlayerPos == PlayerPos.BENCH)
        {
            localPlayerController.bench.TakeOwnershipAtIndex(newlyDevolvedCard, originalCardBenchSlotIndex);
        }
        else
        {
            newlyDevolvedCard.SetOwnership(originalOwner);
        }

        // Attachments are split after newlyDevolvedCard has been re-owned. Those listed in the
        // delta go to the temp owner now; the rest move to newlyDevolvedCard later, after the FX
        // spawn.
        BifurcateAttachmentsByOutcome(formerlyEvolvedCard.GetOwnedCards(), removedCardIDs, newlyDevolvedCard,
                                     out List<Card3D> cardsToReparent, out List<Card3D> cardsToRemove);

        foreach (var cardToRemove in cardsToRemove)
        {
            cardToRemove.SetOwnership(tempOwner);
        }

        newlyDevolvedCard.SetOwnership(originalOwner);

        // Mirrors TransferDamage, but passes an extra true argument to ModifyDamageTotal.
        if (formerlyEvolvedCard.health.GetCurrentTensDamage() != 0)
        {
            newlyDevolvedCard.health.ModifyDamageTotal(formerlyEvolvedCard.health.GetCurrentTensDamage(), true);
        }

        formerlyEvolvedCard.health.ClearDamage();

        // Off the bench, the formerly evolved card is not moved here.
        if (originalCardCurrentOwnerPlayerPos == PlayerPos.BENCH)
        {
            //Move the evolved card to the temp owner
            formerlyEvolvedCard.SetOwnership(tempOwner);
        }

        newlyDevolvedCard.view.statusEffects.TransferStatusEffects(formerlyEvolvedCard.view.statusEffects);
        newlyDevolvedCard.ReEvaluateBuffStates();

        try
        {
            ManagerSingleton<FXManager>.instance.SpawnEvolveFXEvent(8f, newlyDevolvedCard.transform, formerlyEvolvedCard.view.cardViewMode);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        foreach (Card3D cardToReparent in cardsToReparent)
        {
            cardToReparent.SetOwnership(newlyDevolvedCard);
        }

        newlyDevolvedCard.view.ResetCardScaleImmediately();

        // The lock is held through the padding wait and released one frame before completion is
        // flagged.
        yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.postOp_paddingYieldTime);

        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(opLockKey);
        yield return null;
        operationCompletedNormally = true;
    }

    /// <summary>
    /// Adds one line per delta to the timeout event, such as "Devolving &lt;card ID&gt; to &lt;card
    /// ID&gt; at pos &lt;pos&gt;: removing 2 attachments". IDs come from TryGetCardIDFromEntityID
    /// and keep their default value when the lookup fails.
    /// </summary>
    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt);

        StringBuilder sb = new StringBuilder();

        foreach (MatchLogic.EvolveModification.EvolveCardDelta evolveDelta in mod.EvolveCardDeltas)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(evolveDelta.evolvingCardAddress.entityID, out var evolvingCardID);
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(evolveDelta.evolvedCardFromAddress.entityID, out var evolvedFromID);
            sb.AppendLine($"{(evolveDelta.devolve ? "Devolving" : "Evolving")} {evolvingCardID} to {evolvedFromID} at pos {evolveDelta.evolvedCardFromAddress.pos}: " +
                $"removing {evolveDelta.removedCards.Count} attachments");
        }

        evt.Add("EvolveOperationDetails", sb.ToString());
    }

    /// <summary>
    /// Overrides the base class timeout length with 6.0.
    /// </summary>
    protected override float TimeoutDuration_s => 6.0f;

    /// <summary>
    /// Releases the lock first, then forces every delta straight to its end state, including deltas
    /// that had already finished.
    /// </summary>
    protected override void CleanupAfterOperationFailure()
    {
        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(opLockKey);

        foreach (MatchLogic.EvolveModification.EvolveCardDelta evolveDelta in mod.EvolveCardDeltas)
        {
            if (evolveDelta.devolve)
            {
                ForceInstantDevolveResult(evolveDelta);
            }
            else
            {
                ForceInstantEvolveResult(evolveDelta);
            }
        }
    }

    /// <summary>
    /// Same slot hand-over as ProcessEvolutionSwap but without FX or waits. The evolving card is
    /// attached to the evolved-from card, which takes its bench index or slot. That card then
    /// receives the evolving card's state and attachments via TransferStateOfReplacedCard and is
    /// snapped into place by its current mover.
    /// </summary>
    private void ForceInstantEvolveResult(MatchLogic.EvolveModification.EvolveCardDelta delta)
    {
        Card3D prevolveCard = MonoSingleton<MatchManager>.instance.GetCard(delta.evolvedCardFromAddress.entityID, delta.evolvedCardFromAddress.pos);
        Card3D evolvedCard = MonoSingleton<MatchManager>.instance.GetCard(delta.evolvingCardAddress.entityID, BoardPos.NONE);
        PlayerPos currentOwner = Board.GetPlayerPos(evolvedCard.CurrentOwnerBoardPos);
        PlayerController controller = MonoSingleton<MatchManager>.instance.board.GetPlayer(evolvedCard.playerID);
        int bench_index = -1;

        if (currentOwner == PlayerPos.BENCH)
        {
            bench_index = controller.bench.GetSlotIndex(evolvedCard);
        }

        evolvedCard.positioner.StopAllAnimations();
        evolvedCard.SetOwnership(prevolveCard);
        evolvedCard.positioner.StopAllAnimations();
        prevolveCard.positioner.StopAllAnimations();

        if (currentOwner == PlayerPos.BENCH)
        {
            controller.bench.TakeOwnershipAtIndex(prevolveCard, bench_index);
        }
        else
        {
            prevolveCard.SetOwnership(controller.GetSlot(currentOwner));
        }

        prevolveCard.positioner.StopAllAnimations();
        prevolveCard.TransferStateOfReplacedCard(evolvedCard, evolvedCard.GetOwnedCards().ToList());
        prevolveCard.positioner.CurrentMover.ForceMovedCardIntoPosition(prevolveCard.positioner);
    }

    /// <summary>
    /// Unlike DevolveCard, this sends the formerly evolved card to the temp owner in every slot
    /// kind. The replacement always takes originalOwner, without a bench index.
    /// </summary>
    private void ForceInstantDevolveResult(MatchLogic.EvolveModification.EvolveCardDelta delta)
    {
        var removedCardIDs = delta.removedCards.Select(entity => entity.entityID);

        Card3D formerlyEvolvedCard = MonoSingleton<MatchManager>.instance.GetCard(delta.evolvingCardAddress.entityID, BoardPos.NONE);
        Card3D devolvedToCard = MonoSingleton<MatchManager>.instance.GetCard(delta.evolvedCardFromAddress.entityID, BoardPos.NONE);

        PlayerCardOwner originalOwner = (PlayerCardOwner)formerlyEvolvedCard.owner;
        formerlyEvolvedCard.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner);

        BifurcateAttachmentsByOutcome(formerlyEvolvedCard.GetOwnedCards(), removedCardIDs, devolvedToCard,
                                     out List<Card3D> cardsToReparent, out List<Card3D> cardsToRemove);

        foreach (var cardToRemove in cardsToRemove)
        {
            cardToRemove.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner);
        }

        devolvedToCard.SetOwnership(originalOwner);

        devolvedToCard.positioner.StopAllAnimations();
        devolvedToCard.TransferStateOfReplacedCard(formerlyEvolvedCard, cardsToReparent);
        devolvedToCard.positioner.CurrentMover.ForceMovedCardIntoPosition(devolvedToCard.positioner);
    }

    /// <summary>
    /// Splits the removed card's children: IDs listed as removed go to cardsToRemove, newCardInSlot
    /// is skipped, and everything else goes to cardsToReparent. Example: children A, B and N, with
    /// B's ID removed and N as newCardInSlot, give remove [B] and reparent [A].
    /// </summary>
    private static void BifurcateAttachmentsByOutcome(IEnumerable<Card3D> childrenOfRemovedCard,
                                                      IEnumerable<string> removedCardIDs,
                                                      Card3D newCardInSlot,
                                                      out List<Card3D> cardsToReparent,
                                                      out List<Card3D> cardsToRemove)
    {
        cardsToRemove = new List<Card3D>();
        cardsToReparent = new List<Card3D>();

        foreach (Card3D attachments in childrenOfRemovedCard)
        {
            if (removedCardIDs.Contains(attachments.entityID))
            {
                cardsToRemove.Add(attachments);
            }
            else if (attachments != newCardInSlot)
            {
                cardsToReparent.Add(attachments);
            }
        }
    }
}
