/*
 * Points the player at the status-effects button in the match sidebar, for either the local player
 * or the opponent. The coroutine waits for animations to stop and blocks all actions. It then
 * either enables that button and advances once the status effects overlay opens, or only places an
 * arrow on it and ends without advancing.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Coroutines.Api;
using UnityEngine;

public class FTUEMatchSidebar : RainierMatchIndicator
{
    public enum UIElement
    {
        PlayerStatusEffects,
        OpponentStatusEffects,
    }

    [SerializeField]
    private UIElement uiElement;

    [HeaderAttribute("If canClick is disabled, you must have another exit condition on this node")]
    [SerializeField]
    private bool canClick;
    
    protected override IEnumerator WaitForAction()
    {
        while (MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }
        
        // Everything is blocked first, so the single button enabled below is the only thing the
        // player can use.
        FTUEMatchManager.Instance.BlockAll(true);
        
        // Any value other than PlayerStatusEffects selects the opponent's indicator.
        BIO_BoardStatusIndicator battleStatusButton = (uiElement == UIElement.PlayerStatusEffects)
            ? MonoSingleton<MatchManager>.instance.MatchInfoSidebar.Local.BoardStatusIndicator
            : MonoSingleton<MatchManager>.instance.MatchInfoSidebar.Oppo.BoardStatusIndicator;

        // When canClick is true the button is enabled for the player and the step advances once the
        // menu is open; otherwise it never advances by itself.
        if (canClick)
        {
            FTUEMatchManager.Instance.SetFocusPosOnUI(battleStatusButton.StatusButtonTransform);
            battleStatusButton.ToggleButton(true);
            var statusEffectsMenu = MonoSingleton<MatchManager>.instance.StatusEffectsOverlay;
            while (!statusEffectsMenu.isOpen)
            {
                yield return null;
            }

            NextState();
        }
        else
        {
            // Only the arrow is shown; the button is not enabled and the coroutine ends here.
            FTUEMatchManager.Instance.SetArrowPosOnUI(battleStatusButton.StatusButtonTransform);
        }
    }
}
