/*
 * Waits for the mulligan overlay to open, blocks all actions, and lets the player close it. The
 * coroutine then waits for the overlay to close before restoring the pause and close flags and
 * advancing.
 */
using System;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEMulliganIndicator : RainierMatchIndicator
{
    public enum MulliganElement
    {
        Close,
    }

    [SerializeField]
    private MulliganElement element;

    protected override IEnumerator WaitForAction()
    {
        while (!MonoSingleton<MatchManager>.instance.mulliganOverlay.isOpen)
        {
            yield return null;
        }
        
        FTUEMatchManager.Instance.BlockAll(true);

        if (element == MulliganElement.Close)
        {
            // This setting lasts only while the overlay is open and is reset to (false, false)
            // once it closes.
            FTUEMatchManager.Instance.SetPauseClose(false, true);
            while (MonoSingleton<MatchManager>.instance.mulliganOverlay.isOpen)
            {
                yield return null;
            }
            FTUEMatchManager.Instance.SetPauseClose(false, false);
            NextState();
        }
        else
        {
            // Close is the enum's only member, so only a value cast from outside the enum reaches
            // this throw.
            throw new ArgumentOutOfRangeException();
        }
    }
}
