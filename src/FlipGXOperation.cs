/*
 * Sets the GX attack token's single-use sidebar action to unavailable for the player who owns the
 * operation's origin card. It then completes at once, with no waiting.
 */
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public class FlipGXOperation : MatchOperation
{
    public FlipGXOperation(MatchOperationResult operation) : base(operation, null) { }

    protected override System.Collections.IEnumerator RunOperation()
    {
        Card3D card = MonoSingleton<MatchManager>.instance.GetCard(operation.playerOperation.originEntityID);
        MonoSingleton<MatchManager>.instance.UpdateSingleUseActionAvailability(card.playerID, SidebarConfigHelper.GXAttackTokenKey, false);
        operationCompletedNormally = true;
        yield break;
    }
}
