/*
 * Plays the knockout attack effect and blocks the local hand while it runs. The source action is
 * looked up, and missing or private origin cards or missing targets are written to the problem log
 * without stopping the run. Targets get attack entries only when the action is an ACTION. The hand
 * is hidden and locked, the attack effect is spawned with a completion callback, and the coroutine
 * polls a flag each frame until that callback clears it, then pads and restores the hand. Failure
 * cleanup restores the hand in the same way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using MatchLogic;
using LANNOLIXCardShaders.Binding;
using UnityEngine;

public class KOActionOperation : MatchOperation
{
    /// <summary>
    /// Passed as the attack amount for every knockout target entry.
    /// </summary>
    public static readonly int KODamageIndicator = 10000;
    private KnockOutModification koMod;

    private MatchAction action;
    /// <summary>
    /// Set just before the effect is spawned and cleared only by the completion callback; it is
    /// also reported in timeout data.
    /// </summary>
    private bool awaitingFX = false;

    private List<Card3DAttackInfo> attackList = new List<Card3DAttackInfo>();

    public KOActionOperation (MatchOperationResult operation, KnockOutModification mod) : base(operation, mod)
    {
        koMod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        action = NetworkMatchController.currentMatchInfo.GetAction(operation.playerOperation.actionGuid);

        // For a missing action or any other action type, the list stays empty and the effect is
        // still spawned with no targets.
        bool isActiveEffect = action != null && action.actionType == ActionType.ACTION;
        
        Card3D originCard = MonoSingleton<MatchManager>.instance.GetCard(koMod.actionOriginEntityID, BoardPos.Main, -1, reportErrorIfDoesNotExist: false);
        // Problems are only recorded here; a null origin card is still passed to the effect call.
        if(!originCard)
        {
            notedProblems.AppendLine("KoActionOriginEID " + koMod.actionOriginEntityID + " returned null card.");
        }
        else if(originCard.cardInfo == null)
        {
            notedProblems.AppendLine("KoActionOriginEID " + koMod.actionOriginEntityID + " returned private card.");
        }

        HandFanController hand = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand;
        hand.SetHandState(HandFanController.HandState.HIDDEN);
        // The hand stays hidden and locked until the end of the run or until failure cleanup.
        hand.LockHand();

        foreach (KnockOutModification.KnockOutDelta delta in koMod.knockOutDeltas)
        {
            Card3D card = MonoSingleton<MatchManager>.instance.GetCard(delta.cardAddress.entityID, BoardPos.Main, -1, reportErrorIfDoesNotExist: false);
            if(!card)
            {
                string card_not_existing = "Adding damage to unknown card: " + delta.cardAddress.entityID;

                notedProblems.AppendLine(card_not_existing);
            }
            else if (isActiveEffect)
            {
                attackList.Add(new Card3DAttackInfo(card, KODamageIndicator, HexFXType.Damage, originCard));
            }
        }
        try
        {
            awaitingFX = true;
            ManagerSingleton<FXManager>.instance.SpawnAttackFXEvent(originCard, 0.0f, 4.0f, 5.0f, FXCurveType.Linear, FXBoardType.Main, attackList, FXEventMovementType.Melee, OnAttackFxComplete);
        }
        catch(Exception e)
        {
            notedProblems.AppendLine($"Exception {e.GetType()} caught in SpawnAttackFXEvent");
            UnityEngine.Debug.LogException(e);
        }

        while (awaitingFX) yield return null;
        yield return new WaitForSeconds(MonoSingleton<MatchManager>.instance.paths.postOp_paddingYieldTime);


        hand.UnlockHand();
        hand.SetHandState(HandFanController.HandState.EXPANDED);

        operationCompletedNormally = true;
    }

    void OnAttackFxComplete()
    {
        awaitingFX = false;
    }

    protected override float TimeoutDuration_s => 5.0f;

    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt);

        evt.Add("KoActionAwaitingFX", awaitingFX ? "Yes" : "No");

        MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(koMod.actionOriginEntityID, out string koActionOrigin);
        evt.Add("KoActionOriginCard", koActionOrigin);

        evt.Add("KoSourceAction", action?.actionName ?? "NullAction");

        //Generate Damage details
        StringBuilder desc = new StringBuilder();
        foreach (KnockOutModification.KnockOutDelta delta in koMod.knockOutDeltas)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardIDFromEntityID(delta.cardAddress.entityID, out string actionCardName);
            // Only the first four characters of each entity ID are written beside the card ID.
            desc.AppendLine("KO: " + actionCardName + " (" + delta.cardAddress.entityID.Substring(0, 4) + ") | ");
        }
        evt.Add("KOActionDetails", desc.ToString());
    }

    protected override void CleanupAfterOperationFailure()
    {
        // Mirrors the end of a normal run, so a failed operation does not leave the hand locked
        // and hidden.
        HandFanController hand = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand;
        hand.UnlockHand();
        hand.SetHandState(HandFanController.HandState.EXPANDED);
    }
}
