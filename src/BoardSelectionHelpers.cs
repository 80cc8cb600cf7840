/*
 * Clears highlights on every card owned by the board's non-null owners, then marks only the given
 * cards as selectable.
 */
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using static ModalPopup;

public static class BoardSelectionHelpers
{
	public static void SetupHighlightsForSelectableCards(List<Card3D> validCards)
	{
		var matchBoard = MatchManager.instance.board;
		var playerCardOwners = matchBoard.GetAllBoardCardOwners();

		foreach (var possibleOwner in playerCardOwners)
		{
			if (possibleOwner != null)
				possibleOwner.SetHighlightForOwnedCards(HighlightView.HighlightState.OFF);
		}

		// This runs after the clearing pass, so valid cards end up selectable even though that
		// pass just switched them off.
		foreach (var card in validCards)
			card.SetHighlight(HighlightView.HighlightState.SELECTABLE);
	}
}
