/*
 * Waits for animations to stop, points the player at the End Turn button, and advances once the
 * match manager reports that end turn was pressed.
 */
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEEndIndicator : RainierMatchIndicator
{
    protected override IEnumerator WaitForAction()
    {
        while (MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }

        FTUEMatchManager.Instance.FocusEndButton();
        
        while (!MonoSingleton<MatchManager>.instance.endTurnPressed)
        {
            yield return null;
        }
        
        NextState();
    }
}
