/*
 * Waits a fixed number of seconds and then advances.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;

public class FTUEMatchTimedDelay : RainierStateMachineBehaviour
{
    public float delayInSeconds;

    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Delay());
    }
    
    private IEnumerator Delay()
    {
        // Realtime seconds are used, so the wait is not affected by the game's time scale.
        yield return new WaitForSecondsRealtime(delayInSeconds);
        NextState();
    }
}
