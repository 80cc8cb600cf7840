/*
 * Plays the healing effect for each healed card on the main board. Entity IDs from the heal deltas
 * are resolved to cards, and only cards showing current damage get a heal entry. If spawning the
 * effect throws, the heal is applied directly instead. After a fixed wait the operation is marked
 * complete. On failure, each card's damage is reset to the final value carried in its delta, and
 * on timeout the deltas are written to the timeout event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MatchLogic;
using LANNOLIXCardShaders.Binding;
using UnityEngine;

public class HealOperation : MatchOperation
{
    /// <summary>
    /// Same object as the modification handed to the base constructor, kept under its specific type
    /// to reach the heal deltas.
    /// </summary>
    private HealModification healMod;

    protected override float TimeoutDuration_s => 4.0f;

    public HealOperation(MatchOperationResult operation, HealModification mod) : base(operation, mod)
    {
        healMod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        List<Card3DAttackInfo> HealingList = new List<Card3DAttackInfo>();

        //Play FX
        MatchAction sourceAction = NetworkMatchController.currentMatchInfo.GetAction(operation.playerOperation.actionGuid);

        Card3D originCard = MonoSingleton<MatchManager>.instance.GetCard(healMod.actionOriginEntityID, BoardPos.Main, positionIndex: -1, reportErrorIfDoesNotExist: false);

        foreach (var delta in healMod.appliedHealDeltas)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID, BoardPos.Main, positionIndex: -1, reportErrorIfDoesNotExist: false);
            // Runs before the damage check, so the check and the heal entry use whatever card this
            // leaves in the reference.
            ApplyDamageOperation.TryReplaceReferenceWithAttachmentParent(ref card);
            // Cards that are missing or show no current tens damage get no entry, so they are
            // neither animated nor healed by the fallback path.
            if (card && card.health.GetCurrentTensDamage() > 0)
            {
                // The heal is stored as a negative attack amount: a heal of 20 becomes -20.
                HealingList.Add(new Card3DAttackInfo(card, -delta.healAmount, HexFXType.Heal));
            }
        }


        try
        {
            ManagerSingleton<FXManager>.instance.SpawnHealFXEvent(0.0f, 4.0f, 5.0f, FXCurveType.Linear, FXBoardType.Main, HealingList);
        }
        catch (System.Exception e)
        {
            //Fallback. Prevents getting stuck in UPDATING UI
            notedProblems.AppendLine($"SpawnHealFXEvent threw exception {e.GetType()}");

            UnityEngine.Debug.LogException(e);

            // When the effect fails to spawn, the heal is applied directly instead. Applying the
            // stored negative amount as is yields a damage change of minus the heal amount.
            foreach (Card3DAttackInfo info in HealingList)
            {
                info._card.health.ModifyDamageTotal(info._attackAmount);
            }
        }

        yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.postOp_generousYieldTime);
        // Set only after the wait, so a run that stops earlier leaves this false.
        operationCompletedNormally = true;
    }

    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt);

        StringBuilder desc = new StringBuilder();
        // One line per delta, including deltas that were skipped for the effect.
        foreach (HealModification.HealDelta delta in healMod.appliedHealDeltas)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(delta.cardAddress.entityID, out string cardID);
            desc.AppendLine($"Healing {cardID} by {delta.healAmount}. Final dc {delta.resultingDC}");
        }

        evt.Add("HealDescription", desc.ToString());
    }

    protected override void CleanupAfterOperationFailure()
    {
        base.CleanupAfterOperationFailure();

        foreach (HealModification.HealDelta delta in healMod.appliedHealDeltas)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID, BoardPos.Main, positionIndex: -1, reportErrorIfDoesNotExist: false);
            ApplyDamageOperation.TryReplaceReferenceWithAttachmentParent(ref card);
            if (card)
            {
                // Damage is cleared first, then the final value from the delta is applied as an
                // absolute total rather than a change.
                card.health.ClearDamage();
                // The final value is in tens, so a resulting value of 3 sets a damage total of 30.
                card.health.SetDamageTotal(delta.resultingDC * 10);
            }
        }
    }
}
