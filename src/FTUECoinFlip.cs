/*
 * Forces the result of the next coin flip and then advances.
 */
using MatchLogic;
using RainierClientSDK;
using SharedLogicUtils.DataAccessServices.CardServices;
using LANNOLIX.Coroutines.Api;
using UnityEngine;

public class FTUECoinFlip : RainierStateMachineBehaviour
{
    [SerializeField]
    private CoinFlipOutcome result = CoinFlipOutcome.FirstHeads;
    
    protected override void EnterState()
    {
        // Tails maps to -1, FirstHeads to 0 and SecondHeads to 1; any value outside these three
        // cases keeps the -1 default.
        int outcome = -1;
        switch (result)
        {
            case CoinFlipOutcome.Tails:
                outcome = -1;
                break;
            case CoinFlipOutcome.FirstHeads:
                outcome = 0;
                break;
            case CoinFlipOutcome.SecondHeads:
                outcome = 1;
                break;
        }
        OfflineMessageHandler.SetCoinState(outcome);
        NextState();
    }
}
