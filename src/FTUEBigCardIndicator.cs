/*
 * Points the player at part of the big card view. Unlike the attack overlay indicator it can
 * target an opponent card, never blocks inspection, and stops the focused card from being dragged.
 * After blocking other cards until the tutorial cards are set, it waits for the big card menu to
 * open plus one frame, then handles the chosen element.
 */
using LANNOLIX.Coroutines;
using System;
using System.Collections;
using UnityEngine;

public class FTUEBigCardIndicator : RainierMatchIndicator {
	public enum CardElement { Card, Close, HP, Type }
	public string cardID;
	public PlayerPos cardLocation;
	public bool opponentCard;
	[Header("Card and Close are the only options with their own exit conditions.")]
	public CardElement cardElement;

	/// <summary>
	/// Pointers for this indicator are drawn at double scale in both orientations.
	/// </summary>
	public FTUEBigCardIndicator() {
		portraitSettings.scale = FTUEMatchPointers.doubleScale;
		landscapeSettings.scale = FTUEMatchPointers.doubleScale;
	}

	protected override IEnumerator WaitForAction() {
		while (MatchNetworkParser.PerformingAnimations()) {
			yield return null;
		}

		FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, "", PlayerPos.NONE, opponentCard);
		while (!FTUEMatchManager.Instance.ftueCardsSet) {
			FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, "", PlayerPos.NONE, opponentCard);
			yield return waitTenth;
		}

		FTUEMatchManager.Instance.focusedCard.FocusBlockDrag(true);
		BigCardMenu overlay = MonoSingleton<MatchManager>.instance.bigCardOverlay;

		while (!overlay.isOpen)
			yield return null;

		yield return null;

		switch (cardElement) {
			case CardElement.Close:
				FTUEMatchManager.Instance.SetAllowMenuFocus(true);
				FTUEMatchManager.Instance.SetPauseClose(false, true);
				overlay.FocusCloseButtonElement();
				// Close also calls PointArrowAtHealth with -1 after focusing the close button.
				// Only Close and Card advance the state themselves.
				overlay.PointArrowAtHealth(-1);
				while (overlay.isOpen) {
					yield return null;
				}
				yield return FTUEMatchManager.Instance.WaitForClearIndicators();
				FTUEMatchManager.Instance.SetPauseClose(false, false);
				FTUEMatchManager.Instance.SetAllowMenuFocus(false);
				NextState();
				break;

			case CardElement.Card:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				FTUEMatchManager.Instance.DisablePointers();
				NextState();
				break;

			// HP and Type pass 0 and 1 to PointArrowAtHealth and leave advancing to another exit
			// condition.
			case CardElement.HP:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.PointArrowAtHealth(0);
				break;

			case CardElement.Type:
				FTUEMatchManager.Instance.SetPauseClose(true, false);
				overlay.PointArrowAtHealth(1);
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}
}
