/*
 * Guides the player through one card action: moving a card from one board location to another,
 * optionally inside a selection overlay. The coroutine waits for animations to stop, then, when
 * waitForSelection is set, waits for the overlay to open and forces a selection in it. It then
 * blocks inspection and every card except the from and to cards, and waits until the player
 * commits, which clears focusedCard. Afterwards it waits for the overlay to close and for
 * animations to finish, advances, and lifts the inspection block.
 */
using System.Collections;
using MatchLogic;
using RainierClientSDK;
using TMPro;
using LANNOLIX.Coroutines.Api;
using UnityEngine;

public class FTUECardIndicator : RainierMatchIndicator
{
    [SerializeField]
    private PlayerPos fromLocation;
    
    [SerializeField]
    private string fromID;

    [SerializeField]
    private PlayerPos toLocation;
    
    [DrawIf("toLocation", PlayerPos.ACTIVE, PlayerPos.BENCH)]
    [SerializeField]
    private string toID;

    [SerializeField]
    [DrawIf("waitForSelection", true, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private VariableSelectionSettings.SelectionMethod overlayType = VariableSelectionSettings.SelectionMethod.NONE;

    [SerializeField]
    private bool waitForSelection;

    protected override IEnumerator WaitForAction()
    {
        // Wait while we are in a selection
        MatchInfo match = NetworkMatchController.currentMatchInfo;
        // Exits once animations stop or once the match reaches the prize-choosing state, whichever
        // comes first; the match object is captured once and its state is re-read on every frame.
        while (MatchNetworkParser.PerformingAnimations()
               && match.matchState != MatchInfo.MatchState.CHOOSE_PRIZES_STATE)
        {
            yield return null;
        }

        // Find the overlay if needed
        EntitySelectionOverlay overlay = null;
        if (waitForSelection)
        {
            // If no overlay is returned for overlayType, all the overlay waits in this method are
            // skipped.
            overlay = MonoSingleton<SelectionOverlayOpener>.instance.GetSelectionOverlay(overlayType);
            if (overlay)
            {
                // Menu focus stays allowed while the overlay is in use and is switched off again
                // after the player commits.
                FTUEMatchManager.Instance.SetAllowMenuFocus(true);
                while (!overlay.isOpen)
                {
                    yield return null;
                }

                overlay.FTUE_SetForceSelection(true);
            }
        }

        FTUEMatchManager.Instance.SetBlockInspection(true);
        FTUEMatchManager.Instance.BlockOtherCards(fromID, fromLocation, toID, toLocation);
        
        // Wait for the cards to be aggregated
        while (!FTUEMatchManager.Instance.ftueCardsSet)
        {
            // Re-applied on every tenth-second poll until the manager reports that the tutorial
            // cards are set.
            FTUEMatchManager.Instance.BlockOtherCards(fromID, fromLocation, toID, toLocation);
            yield return waitTenth;
        }
        
        // Wait for the player to make a choice by committing the action
        while (FTUEMatchManager.Instance.focusedCard != null)
        {
            yield return null;
        }
        
        // The overlay is checked again because the later waits only apply when one was found.
        if (waitForSelection && overlay)
        {
            FTUEMatchManager.Instance.SetAllowMenuFocus(false);
            while (overlay.isOpen)
            {
                yield return null;
            }
            
            overlay.FTUE_SetForceSelection(false);
            
            while (MatchNetworkParser.PerformingAnimations())
            {
                yield return null;
            }
        }

        // Advances before inspection is unblocked, so the next state starts while inspection is
        // still blocked.
        NextState();
        FTUEMatchManager.Instance.SetBlockInspection(false);
    }
}
