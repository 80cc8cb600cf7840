/*
 * Guides the player through placing a damage counter by dragging it in the reparent-damage menu.
 * After animations stop, the coroutine waits for that menu to open, blocks every card except the
 * target, waits for the player to commit, which clears focusedCard, then focuses the Done button
 * and advances. If the battle menu is not a ReparentDamageMenu, the coroutine ends and the state
 * does not advance.
 */
using System.Collections;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;

public class FTUEDragDamage : RainierMatchIndicator
{
    /// <summary>
    /// Side-and-slot choice for the target card, turned into a BoardPos by DaldedorBoardPos.
    /// </summary>
    public enum DaldedorPos
    {
        OpponentActive,
        OpponentBench,
        PlayerActive,
        PlayerBench,
    }
    
    [SerializeField]
    private int counterPos;
    
    [SerializeField]
    private DaldedorPos toLocation;
    
    [SerializeField]
    private string toID;

    protected override IEnumerator WaitForAction()
    {
        // Wait while we are in a selection
        while (MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }

        BattleMenu menu = MonoSingleton<SelectionOverlayOpener>.instance.GetBattleMenu(VariableSelectionSettings.SelectionMethod.REPARENT_BATTLE_MENU);
        // The pattern match also fails when the menu is null, and in that case the whole block is
        // skipped.
        if (menu is ReparentDamageMenu damageMenu)
        {
            while (!damageMenu.isOpen)
            {
                yield return null;
            }

            FTUEMatchManager.Instance.DragDamageBlockCards(toID, DaldedorBoardPos(toLocation), counterPos);

            while (FTUEMatchManager.Instance.focusedCard != null)
            {
                yield return null;
            }
        
            // Focus done button programmatically
            if (damageMenu)
            {
                damageMenu.GetMessageBar().FocusDoneButton(true);
            }

            NextState();
        }
    }

    private BoardPos DaldedorBoardPos(DaldedorPos pokePos)
    {
       switch (pokePos)
       {
           case DaldedorPos.OpponentActive:
               return BoardPos.REMOTE_ACTIVESPOT;
           case DaldedorPos.OpponentBench:
               return BoardPos.REMOTE_BENCH;
           case DaldedorPos.PlayerActive:
               return BoardPos.LOCAL_ACTIVESPOT;
           case DaldedorPos.PlayerBench:
               return BoardPos.LOCAL_BENCH;
       }
       // Values outside the four listed cases fall back to the opponent's active spot.
       return BoardPos.REMOTE_ACTIVESPOT;
    }
}
