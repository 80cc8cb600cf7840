/*
 * Guides the player through one card action. After animations settle it blocks every card but the
 * target, retrying every tenth of a second until the tutorial cards are set. It then disables the
 * overlay's bottom buttons and focuses the chosen attack, ability or retreat on the focused card.
 * Only once the focused card is cleared does it restore the buttons and menu focus and advance.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using UnityEngine;

public class FTUEActionIndicator : RainierMatchIndicator {
	public enum ActionType { Attack, Ability, Retreat, }
	public ActionType actionType;
	public PlayerPos cardLocation;
	public string cardID;
	/// <summary>
	/// choice only appears in the inspector for attacks, where it picks which attack FocusAttack
	/// targets.
	/// </summary>
	[DrawIf("actionType", ActionType.Attack)]
	public int choice;

	public FTUEActionIndicator() {
		portraitSettings.scale = FTUEMatchPointers.halfScale;
		landscapeSettings.scale = FTUEMatchPointers.halfScale;
	}

	protected override IEnumerator WaitForAction() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		FTUEMatchManager.Instance.SetBlockInspection(true);
		FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, "");
		while (!FTUEMatchManager.Instance.ftueCardsSet) {
			FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, "");
			yield return waitTenth;
		}

		AttackOverlay overlay = MonoSingleton<MatchManager>.instance.attackOverlay;
		if (overlay.isOpen) {
			overlay.RefreshActionUsability();
		}
		overlay.SetBottomButtonStates(false);
		FTUEMatchManager.Instance.SetAllowMenuFocus(true);
		FTUEMatchManager.Instance.SetPauseClose(true, false);

		switch (actionType) {
			case ActionType.Attack:
				FTUEMatchManager.Instance.focusedCard.FocusAttack(choice);
				break;
			case ActionType.Ability:
				FTUEMatchManager.Instance.focusedCard.FocusAbility();
				break;
			case ActionType.Retreat:
				Card3D retreatCard = FTUEMatchManager.Instance.focusedCard;
				retreatCard.FocusRetreat();

				// A retreat only counts as done once the card's owner has become a
				// BenchController, polled every tenth of a second.
				while (!(retreatCard.owner is BenchController)) {
					yield return waitTenth;
				}
				break;
		}

		while (FTUEMatchManager.Instance.focusedCard != null) {
			yield return null;
		}
		overlay.SetBottomButtonStates(true);
		FTUEMatchManager.Instance.SetAllowMenuFocus(false);

		NextState();
		FTUEMatchManager.Instance.SetBlockInspection(false);
	}
}
