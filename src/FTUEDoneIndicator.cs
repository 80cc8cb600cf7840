/*
 * Focuses the Done button, waits until the message bar loses focus, and then advances.
 */
using System.Collections;
using UnityEngine;

public class FTUEDoneIndicator : RainierMatchIndicator
{
    public FTUEDoneIndicator()
    {
        // The pointer portrait is scaled to 1.25 for this indicator.
        portraitSettings.scale = FTUEMatchPointers.oneAndAQuarterScale;
    }
    
    protected override IEnumerator WaitForAction()
    {
        FTUEMatchManager.Instance.FocusDoneButton();
        while (MonoSingleton<MatchManager>.instance.MessageBarScreenSpace.focused)
        {
            yield return null;
        }
        NextState();
    }
}
