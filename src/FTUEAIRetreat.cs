/*
 * Waits for board animations to finish and tells the offline bot to retreat. It advances the state
 * machine after one second and a frame.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;

public class FTUEAIRetreat : RainierStateMachineBehaviour {
	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().Retreat();
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
