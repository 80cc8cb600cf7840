/*
 * Shows the local player a message while the opponent is making a selection, and raises a static
 * flag for that wait. RunOperation does nothing when the selection settings say to ignore opponent
 * messaging. Otherwise it picks a localization key from the selection method; for a pile selection
 * with one position, the key also depends on which side of the board that pile belongs to. It
 * shows the key in the shared screen-space message bar if that bar is not already open, then sets
 * IsAwaitingOpponentInput and fires the opponent selection-state callback. The flag stays true
 * until something calls StopAwaitingOpponentInput, which this operation never does itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;
using UnityEngine.UI;
using BoardPos = MatchLogic.BoardPos;

/// <summary>
/// A MatchOperation that allows iterating the request for opponent action.
/// </summary>
public class OpInputRequestOperation : MatchOperation
{
	/// <summary>
	/// Captured at construction and read when the operation runs; it carries the selection method,
	/// the valid board positions and the settings that can suppress messaging.
	/// </summary>
	private MatchLogic.OpponentSelectionInfo _opponentSelectionInfo;

	/// <summary>
	/// Passes nulls to the base constructor, so this operation has no match operation result or
	/// modification of its own; everything it needs comes from the selection info.
	/// </summary>
	public OpInputRequestOperation(MatchLogic.OpponentSelectionInfo opponentSelectionInfo) : base(null, null)
	{
		_opponentSelectionInfo = opponentSelectionInfo;
	}
	
	protected override IEnumerator RunOperation()
	{
		// The opponent doesn't alert for this step
		if (_opponentSelectionInfo.variableSelectionSettings.ignoreOpponentMessaging)
		{
			// An ignored step still counts as a normal completion, and it neither shows a message
			// nor raises the awaiting flag.
			operationCompletedNormally = true;
			yield break;
		}
		
		// If the bar is already open, its current text is left in place, but the awaiting flag
		// below is still raised either way.
		if (!MonoSingleton<MatchManager>.instance.MessageBarScreenSpace.IsOpen)
		{
			//it doesn't make sense for this message to ever show at the same time as the "animation playing" message bar at the bottom of the screen, so we're using the same message bar
			Tuple<string, string[]> displayText = GetOpponentInputDisplayText(_opponentSelectionInfo);
			// The key and its extra format arguments from GetOpponentInputDisplayText go in as a
			// specialized localization pair; the remaining arguments are the same for every
			// opponent prompt.
			MonoSingleton<MatchManager>.instance.MessageBarScreenSpace.SetupForSpecializedLoc(displayText.Item1, displayText.Item2, null, 1f, true, false, false, true);
		}

		// The operation does not wait for the opponent's answer: it raises the flag, fires the
		// callback and completes at once, so the flag stays set after this operation has finished.
		StartAwaitingOpponentInput();

		operationCompletedNormally = true;
		yield break;
	}
	
	//this is static so that the card and functional button renderers can reference it and restrict interactions while it's true
	public static bool IsAwaitingOpponentInput { get; private set; }
	
	private static void StartAwaitingOpponentInput()
	{
		// Set before the callback, so any handler invoked by it already reads the flag as true.
		IsAwaitingOpponentInput = true;
		MonoSingleton<MatchManager>.instance.InvokeSelectionStateChangedCallback(PlayerID.OPPONENT, true);
	}

	public static void StopAwaitingOpponentInput()
	{
		// Mirrors StartAwaitingOpponentInput: the flag is cleared first, then MatchManager is told
		// the opponent's selection state has ended.
		IsAwaitingOpponentInput = false;
		MonoSingleton<MatchManager>.instance.InvokeSelectionStateChangedCallback(PlayerID.OPPONENT, false);
	}
	
	/// <summary>
	/// Returns the localization key plus an array of extra arguments; the array is empty for every
	/// listed method and holds only the raw enum name for a method without its own case.
	/// </summary>
	private static Tuple<string, string[]> GetOpponentInputDisplayText(MatchLogic.OpponentSelectionInfo oppoSelectionInfo)
	{
		string descriptionLocKey = string.Empty;
		List<string> additionalLocData = new List<string>();
		
		switch (oppoSelectionInfo.selectionMethod)
		{
			case MatchLogic.VariableSelectionSettings.SelectionMethod.AnySelection:
				descriptionLocKey = "opponent_selections_making_a_selection";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.PileSelection:
				// Only a single valid position lets the message name the exact pile; any other
				// count, zero included, falls back to the generic multi-position text.
				if (oppoSelectionInfo.allValidBoardPos.Count == 1)
				{
					descriptionLocKey = GetPileSelectionSourceText(oppoSelectionInfo.allValidBoardPos[0]);
				}
				else
				{
					descriptionLocKey = "opponent_selections_selecting_cards_from_multiple_positions";
				}
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.SelectableHand:
				descriptionLocKey = "opponent_selections_selecting_cards_from_opponent_hand";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.BoardSelection:
				descriptionLocKey = "opponent_selections_selecting_cards_from_the_board";
				//opponent effects never prompt you for poke targeting, so we should simplify this in the base case
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.AttachedSelection:
				descriptionLocKey = "opponent_selections_selecting_attached_cards";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.EnergyTransfer:
				descriptionLocKey = "opponent_selections_moving_attached_cards";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.TextSelection:
				descriptionLocKey = "opponent_selections_selecting_a_text_option";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.CoinFlip:
				descriptionLocKey = "opponent_selections_calling_the_coin_flip";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.DamageAllocation:
				descriptionLocKey = "opponent_selections_moving_damage_around";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.PrizeSelection:
				descriptionLocKey = "opponent_selections_selecting_prize_cards";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.NumberSelection:
				descriptionLocKey = "opponent_selections_picking_a_number";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.OptionalActionSelection:
				descriptionLocKey = "opponent_selections_picking_an_action_to_use";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.AttachedBoardSelection:
				descriptionLocKey = "opponent_selections_selecting_attached_cards_from_the_board";
				break;
			case MatchLogic.VariableSelectionSettings.SelectionMethod.PromoteNewActive:
				descriptionLocKey = "opponent_selections_choosing_new_active";
				break;
			default:
				descriptionLocKey = "opponent_selections_unknown_selection";
				// The enum name goes in as an argument so the unknown-selection text can show
				// which method had no case.
				additionalLocData.Add(oppoSelectionInfo.selectionMethod.ToString());//for debugging - not localized
				break;
		}
		
		return new Tuple<string, string[]>(descriptionLocKey, additionalLocData.ToArray());
	}

	/// <summary>
	/// Maps a pile position to text from the local player's point of view: P1 positions read as
	/// "player" when this client is player 1 and as "opponent" otherwise, and P2 positions the
	/// reverse. For example, P2Deck on player 2's client makes p1isLocalPlayer false and yields the
	/// player-deck key.
	/// </summary>
	private static string GetPileSelectionSourceText(BoardPos validPosition)
	{
		bool p1isLocalPlayer = NetworkMatchController.isPlayer1;
		switch (validPosition)
		{
			// A bench position with no side gets the same key as a general board selection.
			case BoardPos.Bench:
				return "opponent_selections_selecting_cards_from_the_board";
			case BoardPos.Stadium:
				return "opponent_selections_selecting_cards_from_the_stadium";
			case BoardPos.P1Deck:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_deck" : "opponent_selections_selecting_cards_from_opponent_deck";
			case BoardPos.P2Deck:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_deck" : "opponent_selections_selecting_cards_from_player_deck";
			case BoardPos.P1Discard:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_discard" : "opponent_selections_selecting_cards_from_opponent_discard";
			case BoardPos.P2Discard:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_discard" : "opponent_selections_selecting_cards_from_player_discard";
			case BoardPos.P1Hand:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_hand" : "opponent_selections_selecting_cards_from_opponent_hand";
			case BoardPos.P2Hand:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_hand" : "opponent_selections_selecting_cards_from_player_hand";
			case BoardPos.P1Bench:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_bench" : "opponent_selections_selecting_cards_from_opponent_bench";
			case BoardPos.P2Bench:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_bench" : "opponent_selections_selecting_cards_from_player_bench";
			case BoardPos.P1FocusA:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_active" : "opponent_selections_selecting_cards_from_opponent_active";
			case BoardPos.P2FocusA:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_active" : "opponent_selections_selecting_cards_from_player_active";
			case BoardPos.P1LostZone:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_lostzone" : "opponent_selections_selecting_cards_from_opponent_lostzone";
			case BoardPos.P2LostZone:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_lostzone" : "opponent_selections_selecting_cards_from_player_lostzone";
			case BoardPos.P1Prize:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_player_prizes" : "opponent_selections_selecting_cards_from_opponent_prizes";
			case BoardPos.P2Prize:
				return p1isLocalPlayer ? "opponent_selections_selecting_cards_from_opponent_prizes" : "opponent_selections_selecting_cards_from_player_prizes";
			//these should never happen but are here to cover every enum value
			case BoardPos.InvalidPosition:
			case BoardPos.None:
			case BoardPos.Weakness:
			case BoardPos.Resistance:
			case BoardPos.Limbo:
			case BoardPos.Opponent:
			case BoardPos.Player:
				// Positions that are not a pile get a neutral unknown-source key instead of an
				// exception.
				return "opponent_selections_selecting_cards_from_unknown";// Shouldn't hit here
			default:
				// Reached only by values outside every enum member listed above.
				throw new ArgumentOutOfRangeException();
		}
	}
}
