/*
 * Steers the player through a modal drawer for the current match orientation. The coroutine waits
 * for the drawer to open, then either disables all its buttons and stops, or focuses the
 * configured choice. In the second case it waits for the drawer to close, re-enables its buttons,
 * and advances.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using TMPro;
using LANNOLIX.Coroutines.Api;
using UnityEngine;

public class FTUESelectionIndicator : RainierMatchIndicator
{
    [HeaderAttribute("If blockActions is true, you will need another behavior with an exit condition")]
    [SerializeField]
    private bool blockActions;

    [HeaderAttribute("To choose the Close button, set this to -1")]
    [SerializeField]
    [DrawIf("blockActions", false, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private int choice;
    
    protected override IEnumerator WaitForAction()
    {
        ModalElementContainer drawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(
            MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
        
        while (drawer.IsClosed)
        {
            yield return null;
        }

        if (blockActions)
        {
            // The buttons stay disabled and the state does not advance from here.
            drawer.ToggleAllButtons(false);
            yield break;
        }

        drawer.FocusOnButton(choice);
        while (!drawer.IsClosed)
        {
            yield return null;
        }

        // Buttons are re-enabled after the drawer closes and before advancing.
        drawer.ToggleAllButtons(true);
        NextState();
    }
}
