/*
 * Makes the offline bot use the attack named actionName once board animations have stopped, waits
 * one second and a frame, then triggers the next state.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAIAttack : RainierStateMachineBehaviour {
	[SerializeField] private string actionName;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().ActiveAttack(actionName);
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
