using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANNOLIX.PTCS;
using UnityEngine;

public class ApplyDCOperation : MatchOperation
{
    MatchLogic.MoveDCModification mod;

    protected override float TimeoutDuration_s => 4;

    public ApplyDCOperation(MatchLogic.MatchOperationResult operation, MatchLogic.MoveDCModification mod) : base(operation, mod)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        int numPopups = 0;
        foreach (MatchLogic.MoveDCModification.ModifiedDCEntity entity in mod.modifiedDCEntities)
        {
            // Looks the card up by entity ID in local play with index -1. If the entity is an
            // attachment, the damage counters belong to the card it is attached to.
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(entity.cardAddress.entityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
            ApplyDamageOperation.TryReplaceReferenceWithAttachmentParent(ref card);

            if (card)
            {
                // Counters are whole units and the health total is ten times that. Going from 2 to
                // 5 counters means change = 3, which adds 30 damage.
                int currentDC = card.health.GetCurrentDamageCounters();
                int change = entity.newDC - currentDC;
                if (change != 0)
                {
                    // Only a nonzero change shows a popup. The wait at the end runs only if at
                    // least one popup appeared.
                    numPopups++;
                }

                // A change of zero still calls ModifyDamageTotal with 0 and a false flag, so
                // nothing is shown.
                if (change >= 0)
                {
                    card.health.ModifyDamageTotal((entity.newDC - currentDC) * 10, entity.newDC - currentDC > 0);
                }
                else
                {
                    // Removing counters sends a negative amount with the flag forced true. Going
                    // from 5 to 2 counters passes -30.
                    card.health.ModifyDamageTotal((currentDC - entity.newDC) * -10, true);
                }
                
            }
        }

        // only wait for the damage to show if it's showing.  Otherwise we're pretty much just confirming what's already happening.
        if (numPopups > 0)
        {
            yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.postOp_generousYieldTime);
        }

        operationCompletedNormally = true;
    }

    /// <summary>When a timeout occurs this operation will supply additional data to the event describing the failure</summary>
    /// <param name="evt">The event being logged for the timeout that we can append details to</param>
    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt); // Append common stuff from the base classes first

        // Append operation-specific details from the situation at hand
        var builder = new StringBuilder();
        foreach (var entity in mod.modifiedDCEntities)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(entity.cardAddress.entityID, out var cardId);
            // Substring(0, 4) expects every entity ID to have at least four characters, or the
            // timeout report itself throws.
            builder.AppendLine($"{cardId} : ({entity.cardAddress.entityID.Substring(0, 4)}), {entity.previousDC} to {entity.newDC} |");
        }
        evt.Add("ApplyDcDetails", builder.ToString());
    }

    protected override void CleanupAfterOperationFailure()
    {
        foreach (MatchLogic.MoveDCModification.ModifiedDCEntity entity in mod.modifiedDCEntities)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(entity.cardAddress.entityID, MatchLogic.BoardPos.LOCAL_PLAY, -1, true);
            ApplyDamageOperation.TryReplaceReferenceWithAttachmentParent(ref card);

            // Immediately set the DC numbers and stop visual effects
            if (card)
            {
                // The failure path ignores the current counters and writes the final total
                // directly (newDC * 10), so the board ends in the server's state whatever the
                // animation reached.
                card.health.UpdateDamageDisplayImmediate(entity.newDC * 10);
            }
        }
    }



}
