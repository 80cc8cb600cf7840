/*
 * Starts a dialogue sequence once the UI it depends on is ready. On entry a coroutine waits for
 * the chosen waitForUI condition. If an overlay manager exists, it then waits until the overflow
 * menu is no longer the current overlay, and after that waits extraDelay seconds of real time.
 * Finally it hands the dialogues, this state's animator and the exit flag to the dialogue manager.
 * When hasExitCondition is false, leaving the state closes the dialogue.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FTUEDialogue : RainierStateMachineBehaviour {
	/// <summary>
	/// waitForUI selects which UI to wait for; None, and any member without a matching case, skips
	/// waiting.
	/// </summary>
	public enum UIType { None, AttackOverlay, BigCardOverlay, SelectionOverlay, PrizeSelection, ReparentDamage, MulliganOverlay, ModalDrawer, HandOverlay, CoinFlipOpened, CoinFlipClosed, PassWelcomeScreen }

	[SerializeField] private List<DialogueManager.Dialogue> dialogues = new List<DialogueManager.Dialogue>() { new DialogueManager.Dialogue() };
	[SerializeField] private UIType waitForUI;
	[SerializeField] private float extraDelay;
	public bool hasExitCondition = true;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(WaitToRun());
	}

	IEnumerator WaitToRun() {
		// Matching is done on the enum name as a string, so each case label must spell a UIType
		// member exactly. A renamed member silently falls through to default.
		switch (waitForUI.ToString()) {
			case "AttackOverlay":
				AttackOverlay attack = MonoSingleton<MatchManager>.instance.attackOverlay;
				// AttackOverlay waits first for the overlay to open, then for its animation to
				// end.
				while (!attack.isOpen) {
					yield return null;
				}
				while (attack.isAnimating) {
					yield return null;
				}
				break;
			case "BigCardOverlay":
				BigCardMenu bigCard = MonoSingleton<MatchManager>.instance.bigCardOverlay;
				while (!bigCard.isOpen) {
					yield return null;
				}
				break;
			case "SelectionOverlay":
				EntitySelectionOverlay selection = MonoSingleton<SelectionOverlayOpener>.instance.GetSelectionOverlay(MatchLogic.VariableSelectionSettings.SelectionMethod.FROM_ALL_BATTLEFIELD);
				while (!selection.isOpen) {
					yield return null;
				}
				break;
			case "HandOverlay":
				EntitySelectionOverlay hand = MonoSingleton<SelectionOverlayOpener>.instance.GetSelectionOverlay(MatchLogic.VariableSelectionSettings.SelectionMethod.FROM_HAND);
				while (!hand.isOpen) {
					yield return null;
				}
				break;
			case "PrizeSelection":
				PrizeController prizeController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).prize;
				while (!prizeController.prizeDisplayMenu.IsOpen) {
					yield return null;
				}
				break;
			case "ReparentDamage":
				BattleMenu damageMenu = MonoSingleton<SelectionOverlayOpener>.instance.GetBattleMenu(MatchLogic.VariableSelectionSettings.SelectionMethod.DAMAGE_COUNTERS);
				while (!damageMenu.isOpen) {
					yield return null;
				}
				break;
			case "MulliganOverlay":
				MulliganDisplayOverlay mulligan = MonoSingleton<MatchManager>.instance.mulliganOverlay;
				while (!mulligan.isOpen) {
					yield return null;
				}
				break;
			case "ModalDrawer":
				ModalElementContainer drawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
				while (drawer.IsClosed) {
					yield return null;
				}
				break;
			case "CoinFlipOpened":
				CoinFlipOverlay coinFlipOpenOverlay = MonoSingleton<MatchManager>.instance.coinFlip;
				while (coinFlipOpenOverlay.currentState != CoinFlipOverlay.CoinOverlayState.Opened) {
					yield return null;
				}
				break;
			case "CoinFlipClosed":
				CoinFlipOverlay coinFlipClosedOverlay = MonoSingleton<MatchManager>.instance.coinFlip;
				// CoinFlipClosed needs a full cycle: it waits for the coin flip to reach Opened
				// and then to leave it. A flip that already finished before entry keeps this step
				// waiting.
				while (coinFlipClosedOverlay.currentState != CoinFlipOverlay.CoinOverlayState.Opened) {
					yield return null;
				}

				while (coinFlipClosedOverlay.currentState == CoinFlipOverlay.CoinOverlayState.Opened) {
					yield return null;
				}
				break;
			case "PassWelcomeScreen":
				HUBExpansionChallengeScreenController challengeScreen = ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen;
				while (!challengeScreen.welcomeScreenDone) {
					yield return null;
				}
				break;
			default:
				break;
		}

		// The overflow-menu wait is skipped when no overlay manager exists.
		if (ManagerSingleton<OverlayManager>.instance) {
			HUBOverflowMenuController overflowMenu = ManagerSingleton<OverlayManager>.instance.overflowMenu;
			while (ManagerSingleton<OverlayManager>.instance.IsCurrentOverlay(overflowMenu.MyOverlayScreenGroup)) {
				yield return null;
			}
		}

		// The wait uses real time, so it is unaffected by Time.timeScale.
		yield return new WaitForSecondsRealtime(extraDelay);
		ManagerSingleton<DialogueManager>.instance.StartDialogue(dialogues, fsm, hasExitCondition);
	}

	protected override void ExitState() {
		// A dialogue without an exit condition is closed here, when the state is left.
		if (!hasExitCondition) {
			ManagerSingleton<DialogueManager>.instance.CloseDialogue(false);
		}
	}
}
