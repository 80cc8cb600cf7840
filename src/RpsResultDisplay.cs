/*
 * Drives the rock-paper-scissors result panel. It first shows the local choice against a hidden
 * opponent, then feeds both choices and the outcome, seen from the local player's side, into an
 * Animator. UpdateResultText later writes the win, loss or draw text and hides the losing side's
 * icon. Close resets visibility and the animator parameters so the next round starts hidden.
 */
using System;
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class RpsResultDisplay : MonoBehaviour
{
	[SerializeField] private CentralMessageBar messageBarBg = null;
	[SerializeField] private AnimatedSetActive visibilityController = null;
	[SerializeField] private Animator resultsAnimator = null;
	[SerializeField] private AnimatedSetActive playerChoiceVisibilityController = null;
	[SerializeField] private AnimatedSetActive opponentChoiceVisibilityController = null;

	/// <summary>
	/// Indexed by RpsChoice values, so the array needs NUM_CHOICES slots, with the unknown-choice
	/// icon at index 3.
	/// </summary>
	[SerializeField] private Texture[] rpsIcons = new Texture[(int)RpsChoice.NUM_CHOICES];
	[SerializeField] private RawImage playerChoiceIcon = null;
	[SerializeField] private RawImage opponentChoiceIcon = null;
	
	/// <summary>
	/// Set by SetupWithBothKnownSelections and read by UpdateResultText, so that call must come
	/// first for the text to match the round.
	/// </summary>
	private RPSResult lastResult = RPSResult.DRAW;

	public void SetupWithUnknownOpponentSelection(string localPlayerSelection)
	{
		visibilityController.Show();

		RpsChoice myChoice = ConvertRpsStringToChoiceEnum(localPlayerSelection);

		SetChoiceIcons(myChoice, RpsChoice.UNKNOWN);
		
		resultsAnimator.SetBool(VisibleAnimHash, true);
		playerChoiceVisibilityController.Show();
		opponentChoiceVisibilityController.Hide();
		messageBarBg.Setup("VS");
	}

	private void SetChoiceIcons(RpsChoice myChoice, RpsChoice oppoChoice)
	{
		playerChoiceIcon.texture = rpsIcons[(int)myChoice];
		opponentChoiceIcon.texture = rpsIcons[(int)oppoChoice];
	}

	public void SetupWithBothKnownSelections(string localSelection, string opponentSelection, MatchLogic.RPSPlayerResult playerResult)
	{
		RPSResult outcome = RPSResult.DRAW;
		// Converts the player-slot result to the local player's view. Example: PLAYER2_WON while
		// the local player is player 1 gives LOSS; any other result stays DRAW.
		if (playerResult == RPSPlayerResult.PLAYER1_WON && NetworkMatchController.isPlayer1 ||
			playerResult == RPSPlayerResult.PLAYER2_WON && !NetworkMatchController.isPlayer1)
		{
			outcome = RPSResult.WIN;
		}
		else if (playerResult == RPSPlayerResult.PLAYER1_WON && !NetworkMatchController.isPlayer1 ||
			playerResult == RPSPlayerResult.PLAYER2_WON && NetworkMatchController.isPlayer1)
		{
			outcome = RPSResult.LOSS;
		}

		lastResult = outcome;
		visibilityController.Show();
		
		RpsChoice myChoice = ConvertRpsStringToChoiceEnum(localSelection);
		RpsChoice oppoChoice = ConvertRpsStringToChoiceEnum(opponentSelection);

		SetChoiceIcons(myChoice, oppoChoice);
		
		resultsAnimator.SetBool(VisibleAnimHash, true);
		playerChoiceVisibilityController.Show();
		opponentChoiceVisibilityController.Show();
		resultsAnimator.SetInteger(ResultAnimHash, ConvertRPSResultToAnimStateInteger(outcome));
		resultsAnimator.SetBool(ResultReadyAnimHash, true);
	}

	public void UpdateResultText()
	{
		messageBarBg.Setup(GetRpsResultString(lastResult));

		// A win hides the opponent's icon and a loss the player's own; a draw keeps both.
		if (lastResult == RPSResult.WIN)
		{
			opponentChoiceVisibilityController.Hide();
		}
		else if (lastResult == RPSResult.LOSS)
		{
			playerChoiceVisibilityController.Hide();
		}
	}

	public void Close()
	{
		visibilityController.Hide();
		playerChoiceVisibilityController.Hide();
		opponentChoiceVisibilityController.Hide();

		resultsAnimator.SetInteger(ResultAnimHash, 0);
		resultsAnimator.SetBool(VisibleAnimHash, false);
		resultsAnimator.SetBool(ResultReadyAnimHash, false);
	}

	/// <summary>
	/// Matches exactly and case-sensitively; any other string maps to UNKNOWN.
	/// </summary>
	public static RpsChoice ConvertRpsStringToChoiceEnum(string choiceString)
	{
		if (choiceString.Equals("option_rock"))
		{
			return RpsChoice.ROCK;
		}
		else if (choiceString.Equals("option_paper"))
		{
			return RpsChoice.PAPER;
		}
		else if (choiceString.Equals("option_scissors"))
		{
			return RpsChoice.SCISSORS;
		}
		else
		{
			return RpsChoice.UNKNOWN;
		}
	}

	public static string GetRpsResultString(RPSResult result)
	{
		switch (result)
		{
			case RPSResult.WIN:
				return LocalizationManager.Instance.GetString("battle_you_win");
			case RPSResult.LOSS:
				return LocalizationManager.Instance.GetString("battle_you_lost");
			case RPSResult.DRAW:
				return LocalizationManager.Instance.GetString("battle_draw");
				default:
				return "Unknown";
		}
	}

	/// <summary>
	/// 1 for a win, -1 for a loss, 0 otherwise; Close also writes 0 to reset the parameter.
	/// </summary>
	private int ConvertRPSResultToAnimStateInteger(RPSResult outcome)
	{
		switch (outcome)
		{
			case RPSResult.WIN:
				return 1;
			case RPSResult.LOSS:
				return -1;
			default:
				return 0;
		}
	}

	private static readonly int VisibleAnimHash = Animator.StringToHash("Visible");
	private static readonly int ResultAnimHash = Animator.StringToHash("Result");
	private static readonly int ResultReadyAnimHash = Animator.StringToHash("ResultReady");

	public enum RpsChoice
	{
		ROCK = 0,
		PAPER = 1,
		SCISSORS = 2,
		UNKNOWN = 3,
		NUM_CHOICES = 4
	};
}
