using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using LANNOLIX.PTCS;
using UnityEngine;

public class ApplyDamageOperation : MatchOperation
{
    MatchLogic.ApplyDamageModification mod;
    int numExpectedFxCompleteCallbacks;
    int numFxCompleteCallbacksHit;
    /// <summary>
    /// The step counts as waiting until every expected FX callback has fired. Both the per-card
    /// damage FX and the special hit effects add to the expected count.
    /// </summary>
    bool WaitingForDamageApplicationFX => numFxCompleteCallbacksHit < numExpectedFxCompleteCallbacks;

    protected override float TimeoutDuration_s => 6; 

    public ApplyDamageOperation(MatchLogic.MatchOperationResult operation, MatchLogic.ApplyDamageModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        // Damage application has no significance on its own.  Also, this channel is subject to spectator desynch later in a match.  Just let it be logically complete with no visuals.
        if (!mod.isFinal)
        {
            operationCompletedNormally = true;
            yield break;
        }

        List<Card3DAttackInfo> cardsToDamage = new List<Card3DAttackInfo>();

        HandFanController hand = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand;
        // The hand is hidden and locked only on the local turn. The exit paths always unlock and
        // expand it, whatever turn it is.
        if (MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.LocalTurn)
        {
            hand.SetHandState(HandFanController.HandState.HIDDEN);
            hand.LockHand();
        }
        bool hasPlayedSfx = false;
        Card3D actionOriginCard = MonoSingleton<MatchManager>.instance.GetCard(mod.actionOriginEntityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
        bool isAttack = mod.actionType == MatchLogic.ActionType.ATTACK;
        int maxDamageOfHit = 0;
        foreach (var cardDamage in mod.appliedDamageDeltas)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(cardDamage.cardAddress.entityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);

            if (!card)
            {
                notedProblems.AppendLine($"DMG Unknown Card ({cardDamage.cardAddress.entityID})");
                continue;
            }

            // The ID is reported before the card is swapped for its attachment parent. Damage on
            // an attached card then shows on the parent.
            TryReplaceReferenceWithAttachmentParent(ref card);

            if (isAttack)
            {
                // Detect changes in the damage and set the hit-effect variable appropriately. 
                int damageTensDisplayed = card.health.GetCurrentTensDamage();
                // finalDamageAmount is compared with the displayed damage in tens. Shown 20, final
                // 50: the hit is 30 and one FX callback is expected.
                if (damageTensDisplayed < cardDamage.finalDamageAmount)
                {
                    int damageOfRealHit = cardDamage.finalDamageAmount - damageTensDisplayed;
                    maxDamageOfHit = Mathf.Max(maxDamageOfHit, damageOfRealHit);
                    numExpectedFxCompleteCallbacks++;
                    cardsToDamage.Add(new Card3DAttackInfo(card, cardDamage.finalDamageAmount - damageTensDisplayed, HexFXType.Damage, actionOriginCard));
                }
                // Displayed damage above the final amount is not animated. The damage is cleared
                // and the total set directly.
                if (damageTensDisplayed > cardDamage.finalDamageAmount)
                {
                    card.health.ClearDamage();
                    card.health.SetDamageTotal(cardDamage.finalDamageAmount);
                }
            }

            // At this point, it's safe to set typed hit-effects for the card.
            if (cardDamage.specialVisualEffect != MatchLogic.ActionVFX.NONE && ManagerSingleton<FXManager>.instance)
            {
                hasPlayedSfx = true;
                numExpectedFxCompleteCallbacks++;
                // Each special effect adds one expected callback, and MarkDamageFxComplete closes
                // it.
                ManagerSingleton<FXManager>.instance.SpawnAttackResponseFX(cardDamage.specialVisualEffect, card, MarkDamageFxComplete);
            }

            // If the card is being inspected, refresh HP number
            if (MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen())
            {
                if (MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu is StackCardOverlay stackOverlay)
                {
                    if (stackOverlay.IsCardBeingInspected(card))
                    {
                        stackOverlay.RefreshHPDisplay();
                    }
                }
            }
        }

        // Spawn the one shot for the cards being attacked
        try
        {
            // This one attack event is meant to complete every callback expected for
            // cardsToDamage. If it throws, all callbacks are marked done so the wait loop below
            // cannot stall.
            ManagerSingleton<FXManager>.instance.SpawnAttackFXEvent(actionOriginCard, 0, 4, 5, FXCurveType.Linear, FXBoardType.Main, cardsToDamage, FXEventMovementType.Melee, MarkDamageFxComplete);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            numFxCompleteCallbacksHit = numExpectedFxCompleteCallbacks; 
        }

        // actionOriginCard is only dereferenced when it was found. cardTyping.First() needs at least
        // one typing entry.
        if (actionOriginCard)
            MatchAudioCollection.instance?.PlayAttackSfx(actionOriginCard.cardInfo.cardTyping.First(), ManagerSingleton<FXManager>.instance.GetAttackVariationFromDamage(maxDamageOfHit));

        // Wait until the damage numbers have been updated on all cards and then snap them back to the regular spot, restoring controls
        while (WaitingForDamageApplicationFX && (cardsToDamage.Count > 0 || hasPlayedSfx))
        {
            yield return null;
        }

        // Falls back to 0.25 seconds when tunable paths are not available.
        float attackSequenceWaitTime = MonoSingleton<MatchManager>.instance?.paths != null ? MonoSingleton<MatchManager>.instance.paths.attackDamageSequenceDuration : 0.25f;
        yield return new WaitForSeconds(attackSequenceWaitTime);

        hand.UnlockHand();
        hand.SetHandState(HandFanController.HandState.EXPANDED);
        operationCompletedNormally = true;
    }

    void MarkDamageFxComplete()
    {
        numFxCompleteCallbacksHit++;
    }

    /// <summary>When a timeout occurs this operation will supply additional data to the event describing the failure</summary>
    /// <param name="evt">The event being logged for the timeout that we can append details to</param>
    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt); // Append common stuff from the base classes first

        // Append operation-specific details from the situation at hand
        var builder = new StringBuilder();
        foreach (var damage in mod.appliedDamageDeltas)
        {
            builder.AppendLine($"({damage.cardAddress.entityID.Substring(0, 4)}), dmg={damage.damageAmount}, final={damage.finalDamageAmount}, fx={damage.applyEffects}, weak={damage.hitWeakness}, res={damage.hitResistance} | ");
        }
        evt.Add("ApplyDamageDetails", builder.ToString());
        evt.Add("NumFXExpected", numExpectedFxCompleteCallbacks);
        evt.Add("NumFXComplete", numFxCompleteCallbacksHit);
    }

    protected override void CleanupAfterOperationFailure()
    {
        // On failure the hand is always restored, even if this step never locked it.
        HandFanController hand = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand;
        hand.UnlockHand();
        hand.SetHandState(HandFanController.HandState.EXPANDED);

        foreach (var cardDamage in mod.appliedDamageDeltas)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(cardDamage.cardAddress.entityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
            TryReplaceReferenceWithAttachmentParent(ref card);

            // Immediately set the DC numbers and stop visual effects
            if (card)
            {
                // finalDamageAmount is written as is here, with no multiplication, unlike the
                // counter step.
                card.health.UpdateDamageDisplayImmediate(cardDamage.finalDamageAmount);
            }
        }
    }
    
    /// <summary>
    /// Swaps the reference for its owner only when that owner is itself a card. Returns false for
    /// null cards and cards with other owners.
    /// </summary>
    public static bool TryReplaceReferenceWithAttachmentParent(ref Card3D card)
    {
        if (card && card.owner is Card3D attachee)
        {
            card = attachee;
            return true;
        }

        return false;
    }
}
