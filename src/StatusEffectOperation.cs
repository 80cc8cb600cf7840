/*
 * Applies or removes status effects on cards as one step of operation processing, and reports what
 * it was doing if it times out. Each constructor stores one modification and sets the applying
 * flag, which picks the branch RunOperation takes; the other modification field stays null. Apply
 * deltas are shown one card at a time with a stagger delay, while remove deltas only yield a frame
 * per card found. AppendOperationSpecificTimeoutData reads whichever modification is set to build
 * a text summary.
 */
using System.Collections;
using UnityEngine;
using System.Text;
using MatchLogic;

public class StatusEffectOperation : MatchOperation
{
    ApplyStatusEffectModification applyMod;
    RemoveStatusEffectModification removeMod;
    /// <summary>
    /// Also passed to SetStatusEffect as the on/off value, so it is true in the apply branch and
    /// false in the remove branch.
    /// </summary>
    private bool applying = true;

    public StatusEffectOperation(MatchOperationResult operation, ApplyStatusEffectModification mod) : base(operation, mod)
    {
        applyMod = mod as ApplyStatusEffectModification;
        applying = true;
    }

    public StatusEffectOperation(MatchOperationResult operation, RemoveStatusEffectModification mod) : base(operation, mod)
    {
        removeMod = mod as RemoveStatusEffectModification;
        applying = false;
    }

    protected override IEnumerator RunOperation()
    {
        
        if (applying)
        {
            // Kept across deltas so the attacker is looked up once and then reused for later
            // deltas.
            Card3D attackingCard = null;
            foreach (ApplyStatusEffectModification.ApplyStatusEffectDelta delta in applyMod.applyStatusEffectDeltas)
            {

                Card3D card = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID);

                //First check if we are going to change an attack when updating stat buffs.
                var action = NetworkMatchController.currentMatchInfo.GetAction(operation.playerOperation.actionGuid);
                // For an attack, a target that is missing or not the local player's card makes the
                // attacker's buffs get re-evaluated first.
                if (action != null && action.actionType == ActionType.ATTACK)
                {
                    if (card == null || !card.cardInfo.isMyCard)
                    {
                        if (attackingCard == null)
                        {
                            attackingCard = MonoSingleton<MatchManager>.instance.GetCard(applyMod.actionOriginEntityID); 
                        }
                        
                        // If the attacker cannot be found, the run ends here marked as completed
                        // normally, and any remaining deltas are skipped.
                        if (attackingCard == null)
                        {
                            operationCompletedNormally = true;
                            yield break;
                        }

                        attackingCard.ReEvaluateBuffStates();
                    }
                }

                if (card)
                {
                    card.view.statusEffects.SetStatusEffect(delta.appliedStatusEffect.statusEffect.statusEffectType, delta.appliedStatusEffect.statusEffect.GetEffectEnumValue(), applying);

                    //Update Stats
                    card.ReEvaluateBuffStates();

                    yield return null;
                }
                
                // This wait runs for every delta, even when its card was not found, so three
                // deltas take at least three stagger times.
                yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.statusOp_staggerTime);
            }
        }
        else
        {
            foreach (RemoveStatusEffectModification.RemoveStatusEffectDelta delta in removeMod.RemoveStatusEffectDeltas)
            {
                Card3D card = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID);

                if (card)
                {
                    // Update Stats
                    card.ReEvaluateBuffStates();

                    // A nonzero enum type only clears a single effect for the
                    // TAGHORIZON_CHECK_LIST class; other classes get only the stat re-evaluation
                    // above.
                    if (delta.statusEffectEnumType != 0)
                    {
                        if (delta.statusEffectClass == StatusEffectKey.TAGHORIZON_CHECK_LIST)
                        {
                            card.view.statusEffects.SetStatusEffect(delta.statusEffectClass, delta.statusEffectEnumType, applying);
                        }
                    }
                    else
                    {
                        // With a zero enum type, only REMOVE_ALL_NEGATIVE clears the card's
                        // effects.
                        if (delta.originActionType == StatusEffectApplicationType.REMOVE_ALL_NEGATIVE)
                        {
                            card.view.statusEffects.CleanUpEffects();
                        }
                    }

                    // The remove branch has no stagger wait, and a missing card yields no frame at
                    // all.
                    yield return null;
                }

            }
        }

        operationCompletedNormally = true;
    }

    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        var action = NetworkMatchController.currentMatchInfo.GetAction(operation.playerOperation.actionGuid);

        base.AppendOperationSpecificTimeoutData(evt);

        if (action != null)
        {
            evt.Add("AppliedFromAction", action.actionName);
        }
        
        // Each delta adds one line ending in " |"; a null applied effect is written as "noName"
        // and "noEffect" so the summary still builds.
        StringBuilder statusEffectDetails = new StringBuilder();

        if (applyMod != null)
        {
            foreach (var applyDel in applyMod.applyStatusEffectDeltas)
            {
                // Any card ID found is written into bengalID, which is used in the text line
                // below.
                MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(applyDel.cardAddress.entityID, out string bengalID); //No local logging here due to call frequency

                statusEffectDetails.AppendLine((applyDel.appliedStatusEffect?.actionName ?? "noName") + " apply " + (applyDel.appliedStatusEffect?.GetLocId() ?? "noEffect") + " to " + bengalID + " |");
            }
        }

        if(removeMod != null)
        {
            foreach(var removeDel in removeMod.RemoveStatusEffectDeltas)
            {
                MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(removeDel.cardAddress.entityID, out string bengalID); //No local logging here due to call frequency

                statusEffectDetails.AppendLine("remove " + removeDel.statusEffectClass.ToString() + " " + removeDel.originActionType.ToString() + " from " + bengalID + " |");
            }
        }

        evt.Add("StatusDetails", statusEffectDetails.ToString());
    }
}
