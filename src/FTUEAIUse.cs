/*
 * Once board animations stop, the offline bot uses the action actionName of the card fromID found
 * at fromPos on the opponent's side. After one second and one frame the next state is triggered.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAIUse : RainierStateMachineBehaviour {
	[SerializeField] private PlayerPos fromPos;
	[SerializeField] private string fromID;
	[SerializeField] private string actionName;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().UseCardBySearch(Board.GetBoardPos(fromPos, PlayerID.OPPONENT), fromID, actionName);
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
