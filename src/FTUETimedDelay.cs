/*
 * Blocks input for delayInSeconds of real time, which time scale does not affect. It then unblocks
 * input and advances the state machine.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using UnityEngine;

public class FTUETimedDelay : RainierStateMachineBehaviour {
	[SerializeField] private float delayInSeconds;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(Delay());
	}

	private IEnumerator Delay() {
		ManagerSingleton<OverlayManager>.instance.BlockInput(true);
		yield return new WaitForSecondsRealtime(delayInSeconds);
		ManagerSingleton<OverlayManager>.instance.BlockInput(false);
		NextState();
	}
}
