/*
 * Makes the local player take particular prize cards. After the prize display menu opens, the
 * coroutine blocks every card except the slotted prizes whose indexes are in choices. It waits for
 * the menu to close, unfocuses those cards, unblocks all cards, and advances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class FTUEPrizeSelector : RainierStateMachineBehaviour
{
    /// <summary>
    /// These are zero-based slot indexes into the slotted prizes.
    /// </summary>
    [SerializeField]
    private List<int> choices;
    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForSelection());
    }

    private IEnumerator WaitForSelection()
    {
        PrizeController prizeController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).prize;
        while (!prizeController.prizeDisplayMenu.IsOpen)
        {
            yield return null;
        }

        List<Card3D> slotted = prizeController.SlottedPrizes;
        List<Card3D> cards = new List<Card3D>();
        // For example, choices {0, 2} with four slotted prizes keeps slots 0 and 2. Indexes at or
        // beyond the slot count are never reached, and a repeated index adds its card only once.
        for (int i = 0; i < slotted.Count; i++)
        {
            if (choices.Contains(i))
            {
                cards.Add(slotted[i]);
            }
        }
        FTUEMatchManager.Instance.BlockOtherCards(cards);

        while (prizeController.prizeDisplayMenu.IsOpen)
        {
            yield return null;
        }

        foreach (Card3D card in cards)
        {
            card.UnfocusCard();
        }
        
        FTUEMatchManager.Instance.UnblockAllCards();

        Unblock();
    }
    
    private void Unblock()
    {
        // This is the only place the coroutine advances the state.
        NextState();
    }
}
