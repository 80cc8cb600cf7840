/*
 * Points the player at one part of the attack overlay for a given card. After animations settle it
 * blocks other cards until the tutorial cards are set and drops focus from the card. It then waits
 * for the overlay to open and disables the overlay's bottom buttons. Only Close, Card, Buffs and
 * Debuffs call NextState themselves; the other elements leave advancing to another exit condition.
 */
using LANNOLIX.Coroutines;
using System;
using System.Collections;
using UnityEngine;

public class FTUEAttackOverlayIndicator : RainierMatchIndicator {
	public enum CardElement { AttackEnergy, AttackName, AttackDamage, Ability, RetreatCost, Close, Card, HP, Type, Buffs, Debuffs }
	public string cardID;
	public PlayerPos cardLocation;
	[Header("Card, Close, Buffs, and Debuffs are the only options with their own exit conditions.")]
	public CardElement cardElement;
	/// <summary>
	/// For the attack cases choice indexes AttackOptions, and for Ability it indexes
	/// AbilityOptions. It must be within that list.
	/// </summary>
	[DrawIf("cardElement", CardElement.AttackDamage, CardElement.AttackEnergy, CardElement.AttackName)]
	public int choice;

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

		FTUEMatchManager.Instance.focusedCard.FocusNone();
		AttackOverlay overlay = MonoSingleton<MatchManager>.instance.attackOverlay;

		while (!overlay.isOpen)
			yield return null;

		overlay.SetBottomButtonStates(false);
		yield return null;

		switch (cardElement) {
			case CardElement.AttackDamage:
			case CardElement.AttackEnergy:
			case CardElement.AttackName:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.AttackOptions[choice].PointArrowAtElement(cardElement);
				break;

			case CardElement.Ability:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.AbilityOptions[choice].PointArrowAtElement(cardElement);
				break;

			case CardElement.RetreatCost:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.RetreatOption.PointArrowAtElement(cardElement);
				break;

			// Close focuses the close button and waits for the overlay to shut and for indicators
			// to clear. It then resets pause-close, re-enables the bottom buttons and turns menu
			// focus off before advancing.
			case CardElement.Close:
				FTUEMatchManager.Instance.SetAllowMenuFocus(true);
				FTUEMatchManager.Instance.SetPauseClose(false, true);
				overlay.FocusCloseButton();
				while (overlay.isOpen) {
					yield return null;
				}
				yield return FTUEMatchManager.Instance.WaitForClearIndicators();
				FTUEMatchManager.Instance.SetPauseClose(false, false);
				overlay.SetBottomButtonStates(true);
				FTUEMatchManager.Instance.SetAllowMenuFocus(false);
				NextState();
				break;

			// Card disables pointers and advances at once, leaving the overlay open.
			case CardElement.Card:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				FTUEMatchManager.Instance.DisablePointers();
				NextState();
				break;

			// HP and Type point at elements 0 and 1 of the current card's health display.
			case CardElement.HP:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.currentCard.health.PointArrowAtElement(0);
				break;

			case CardElement.Type:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.currentCard.health.PointArrowAtElement(1);
				break;

			// Buffs and Debuffs focus their list and wait for the modal drawer of the match
			// orientation to open and for indicators to clear. Then they advance.
			case CardElement.Buffs:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.FocusBuffs();
				ModalElementContainer buffDrawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
				while (buffDrawer.IsClosed) {
					yield return null;
				}
				yield return FTUEMatchManager.Instance.WaitForClearIndicators();
				FTUEMatchManager.Instance.SetPauseClose(false, false);
				NextState();
				break;

			case CardElement.Debuffs:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.FocusDebuffs();
				ModalElementContainer debuffDrawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
				while (debuffDrawer.IsClosed) {
					yield return null;
				}
				yield return FTUEMatchManager.Instance.WaitForClearIndicators();
				FTUEMatchManager.Instance.SetPauseClose(false, false);
				NextState();
				break;

			// Any other enum value throws, so a new CardElement member needs its own case here.
			default:
				throw new ArgumentOutOfRangeException();
		}

		// Inspection stays blocked until the switch finishes, so for Close, Buffs and Debuffs it
		// is released only after their waits.
		FTUEMatchManager.Instance.SetBlockInspection(false);
	}
}
