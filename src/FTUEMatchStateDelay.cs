/*
 * Waits until the current match reaches the configured match state, then waits one more waitEnd
 * yield and advances.
 */
using System.Collections;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class FTUEMatchStateDelay : RainierStateMachineBehaviour
{
    [SerializeField]
    private MatchInfo.MatchState waitForState;
    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        // Captured once at the start; the loop re-reads this object's state each frame, so a match
        // info assigned later is not seen.
        MatchInfo match = NetworkMatchController.currentMatchInfo;
        while (match.matchState != waitForState)
        {
            yield return null;
        }
        yield return waitEnd;
        NextState();
    }
}
