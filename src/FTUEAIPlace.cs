/*
 * Scripts an opponent placement. After animations stop, the bot moves the card fromID from fromPos
 * to toPos, with both positions resolved on the opponent's side of the board. It advances after a
 * one-second and one-frame wait.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using RainierClientSDK;
using UnityEngine;

public class FTUEAIPlace : RainierStateMachineBehaviour {
	[SerializeField] private PlayerPos fromPos;
	[SerializeField] private string fromID;
	[SerializeField] private PlayerPos toPos;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(MakeMove());
	}

	private IEnumerator MakeMove() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		OfflineAdapter.GetBot().PlaceCardBySearch(Board.GetBoardPos(fromPos, PlayerID.OPPONENT), fromID, Board.GetBoardPos(toPos, PlayerID.OPPONENT));
		yield return waitTick;
		yield return waitEnd;
		NextState();
	}
}
