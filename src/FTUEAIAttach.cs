/*
 * Scripts one opponent attach move. Once board animations finish, the offline bot attaches the
 * card found by fromID to the card toID at toPos on the opponent's side. It then waits one second
 * and a frame before triggering the next state.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAIAttach : RainierStateMachineBehaviour {
	[SerializeField] private string fromID;
	[SerializeField] private PlayerPos toPos;
	[SerializeField] private string toID;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().AttachCardBySearch(fromID, Board.GetBoardPos(toPos, PlayerID.OPPONENT), toID);
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
