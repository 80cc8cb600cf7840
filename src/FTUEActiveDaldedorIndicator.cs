/*
 * After animations end, this calls BlockAll(true) and points the arrow at the buff or debuff badge
 * of the given player's active card, keeping the returned badge. If the active slot is not a
 * BaseActiveController or holds no card, the coroutine ends without pointing. It never calls
 * NextState itself.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using UnityEngine;

public class FTUEActiveDaldedorIndicator : RainierMatchIndicator {
	public enum CardElement { Buff, Debuff }
	[SerializeField] private PlayerID player;
	[SerializeField] private CardElement cardElement;
	private Card3DBadge badge;

	protected override IEnumerator WaitForAction() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		FTUEMatchManager.Instance.BlockAll(true);
		var playerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(player);
		Card3D activeCard = null;
		if (playerController.active is BaseActiveController controller) {
			activeCard = controller.ActiveCard;
		}

		if(activeCard == null)
			yield break;

		switch (cardElement) {
			case CardElement.Buff:
				badge = activeCard.view.badges.PointAtAndReturnBadge(Card3DBadges.BadgeType.BUFF);
				break;

			case CardElement.Debuff:
				badge = activeCard.view.badges.PointAtAndReturnBadge(Card3DBadges.BadgeType.DEBUFF);
				break;
		}
	}
}
