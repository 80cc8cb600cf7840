/*
 * Releases the tutorial restrictions: it unblocks all cards, clears the pause and close flags, and
 * disables tutorial mode in the offline handler before advancing.
 */
using RainierClientSDK;
using UnityEngine;

public class FTUEMatchUnlockActions : RainierStateMachineBehaviour
{
    protected override void EnterState()
    {
        FTUEMatchManager.Instance.UnblockAllCards();
        FTUEMatchManager.Instance.SetPauseClose(false, false);
        OfflineMessageHandler.DisableTutorial();
        NextState();
    }
}
