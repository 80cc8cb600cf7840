/*
 * Waits for board animations to end and has the offline bot concede. It then pauses one second
 * plus a frame before advancing.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;

public class FTUEAIConcede : RainierStateMachineBehaviour {
	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().Concede();
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
