/*
 * Waits for board animations to end and makes the offline bot end its turn. After one second and a
 * frame it advances the state machine.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;

public class FTUEAIEndTurn : RainierStateMachineBehaviour {
	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().EndTurn();
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
