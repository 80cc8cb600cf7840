/*
 * Holds the state machine until match animations stop and then one more waitEnd yield passes. It
 * runs on the shared unmanaged coroutine runner, and then advances.
 */
using System.Collections;
using System.Collections.Generic;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class FTUEMatchAnimationDelay : RainierStateMachineBehaviour
{
    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        while (MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }
        yield return waitEnd;
        NextState();
    }
}
