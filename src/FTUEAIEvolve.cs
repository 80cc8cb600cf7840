/*
 * Once animations settle, the offline bot evolves the card matching fromID into toID. The step
 * then waits one second and one frame before NextState fires.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAIEvolve : RainierStateMachineBehaviour {
	[SerializeField] private string fromID;
	[SerializeField] private string toID;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().EvolveCardBySearch(fromID, toID);
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
