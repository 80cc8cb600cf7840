/*
 * Sends the inspector prize count, 6 by default, to OfflineAdapter and advances at once.
 */
using RainierClientSDK;
using UnityEngine;

public class FTUEMatchRules : RainierStateMachineBehaviour
{
    [SerializeField]
    private int prizeCount = 6;
    
    protected override void EnterState()
    {
        OfflineAdapter.SetPrizeCount(prizeCount);
        NextState();
    }
}
