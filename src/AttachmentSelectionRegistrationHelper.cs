/*
 * Removes selection registration from target cards that are no longer valid. For each TargetDetail
 * whose id is not in validTargetIds, it looks up the player-side card, unregisters it when its
 * owner is a PlayerCardOwner, and returns how many were unregistered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MatchLogic;

public class AttachmentSelectionRegistrationHelper
{
    public int UnregisterInvalidSelectionTargets(List<string> validTargetIds, List<AttachCardFromPileMenu.TargetDetail> allTargets, ICardProvider cardProvider)
    {
        IEnumerable<AttachCardFromPileMenu.TargetDetail> invalidTargets = allTargets.Where(detail => !validTargetIds.Contains(detail.id));
        int count = 0;
        foreach (var detail in invalidTargets)
        {
            Card3D card = cardProvider.GetCard(detail.id, BoardPos.PLAYER);
            PlayerCardOwner owner = card.owner as PlayerCardOwner;
            if (owner != null)
            {
                owner.UnregisterCardForSelection(card);
                count++;
            }
        }
        return count;
    }
}
