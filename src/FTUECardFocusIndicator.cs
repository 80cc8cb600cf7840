/*
 * Searches the local player's card pool for the card whose source ID matches the serialized
 * cardId. The search runs once when the indicator starts, and the coroutine finishes on its first
 * step; a matching card ends the loop early, and nothing else is done with it.
 */
using LANNOLIX.Coroutines.Api;
using System;
using MatchLogic;
using System.Collections;
using System.Collections.Generic;
using RainierClientSDK;
using SharedLogicUtils.DataAccessServices.CardServices;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine.UI;
using UnityEngine;
using RainierCompendium;

public class FTUECardFocusIndicator : RainierMatchIndicator
{
    [SerializeField]
    private string cardId;
    
    protected override IEnumerator WaitForAction()
    {
        HighlightTargetCard(cardId);
        yield break;
    }

    private void HighlightTargetCard(string targetId)
    {
        // Iterates over a copy of the pool, so any change to the live pool during the loop does
        // not affect it.
        List<Transform> pool = new List<Transform>(ManagerSingleton<ResourceManager>.instance._PlayerCardPool);
        foreach (Transform card in pool)
        {
            if (card == null)
            {
                continue;
            }

            Card3D target = card.GetComponent<Card3D>();
            if (target == null)
            {
                continue;
            }
            
            if (target.cardInfo == null)
            {
                continue;
            }
            
            // The comparison ignores case, so an ID of "abc" matches a card whose source ID is
            // "ABC".
            if (target.cardSourceID.Equals(targetId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
        }
    }
}
