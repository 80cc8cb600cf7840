/*
 * Submits the configured choice indices to the offline bot at once, with no wait for animations.
 * It advances after one second and a frame.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAISelectInput : RainierStateMachineBehaviour {
	[SerializeField] private int[] choices = new int[1];

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		OfflineAdapter.GetBot().SelectInput(choices);

		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
