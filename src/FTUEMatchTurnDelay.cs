/*
 * Waits until it is the configured player's turn and no animations are running, then waits one
 * more waitEnd yield and advances. On the local player's turn it can lock all actions before
 * waiting, and on the opponent's turn it can unblock all cards once the wait ends.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;

public class FTUEMatchTurnDelay : RainierStateMachineBehaviour
{
    [SerializeField]
    private PlayerID player;
    
    [SerializeField]
    private bool lockOnPlayerTurn = true;
    
    [SerializeField]
    private bool unlockOnOpponentsTurn;

    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        // This records which player is configured, not whose turn it currently is.
        bool myTurn = player == PlayerID.LOCAL;
        if (lockOnPlayerTurn && myTurn)
        {
            FTUEMatchManager.Instance.BlockAll(true);
        }

        // Keeps waiting while it is not that player's turn, or while animations are still playing
        // even after the turn has come.
        while (!IsMyTurn() || MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }
        
        if (unlockOnOpponentsTurn && !myTurn)
        {
            FTUEMatchManager.Instance.UnblockAllCards();
        }
        
        yield return waitEnd;
        NextState();
    }

    private bool IsMyTurn()
    {
        if (player == PlayerID.LOCAL)
        {
            return MonoSingleton<MatchManager>.instance.IsMyTurn;
        }
        // For the opponent, the turn is judged by the manager being in the OpponentTurn state.
        return MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.OpponentTurn;
    }
}
