/*
 * Drives a rock-paper-scissors result display from number keys using the inspector choices. Key 1
 * shows the player's pick with the opponent unknown. Key 2 shows both picks with a computed result
 * and closes after a delay. Key 3 does both setups in the same frame before the delayed close. The
 * result is expressed as which player slot won, based on the network match's player-1 flag.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public class RpsTestHarness : MonoBehaviour
{
    [SerializeField]
    private RpsResultDisplay results;

    [SerializeField]
    private RpsResultDisplay.RpsChoice playerChoice;

    [SerializeField]
    private RpsResultDisplay.RpsChoice opponentChoice;

    [SerializeField]
    private float autoCloseDelay = 2.0f;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            results.SetupWithUnknownOpponentSelection(GetStringForChoice(playerChoice));
            // Returning here means only one key is handled per frame, with 1 taking priority over
            // 2 and 3.
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            results.SetupWithBothKnownSelections(
                GetStringForChoice(playerChoice),
                GetStringForChoice(opponentChoice),
                GetResultFromChoices(playerChoice, opponentChoice));

            // Each press starts its own close coroutine, so repeated presses each call Close after
            // their delay.
            StartCoroutine(CloseAfterTime(autoCloseDelay));
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            results.SetupWithUnknownOpponentSelection(GetStringForChoice(playerChoice));
            results.SetupWithBothKnownSelections(
                GetStringForChoice(playerChoice),
                GetStringForChoice(opponentChoice),
                GetResultFromChoices(playerChoice, opponentChoice));

            StartCoroutine(CloseAfterTime(autoCloseDelay));
        }
    }

    private IEnumerator CloseAfterTime(float time)
    {
        yield return new WaitForSeconds(time);

        results.Close();
    }

    private RPSPlayerResult GetResultFromChoices(RpsResultDisplay.RpsChoice playerchoice, RpsResultDisplay.RpsChoice oppochoice)
    {
        // Results are given as the winner's player slot, as a match reports them; a choice outside
        // rock, paper and scissors that is not a tie counts as a loss.
        if (playerchoice == oppochoice)
        {
            return RPSPlayerResult.TIE;
        }

        // Rock beats Scissors
        if ((playerchoice == RpsResultDisplay.RpsChoice.ROCK && oppochoice == RpsResultDisplay.RpsChoice.SCISSORS)
            // Scissors beats Paper
            || (playerchoice == RpsResultDisplay.RpsChoice.SCISSORS && oppochoice == RpsResultDisplay.RpsChoice.PAPER)
            // Paper beats Rock
            || (playerchoice == RpsResultDisplay.RpsChoice.PAPER && oppochoice == RpsResultDisplay.RpsChoice.ROCK))
        {
            // ROCK against SCISSORS returns PLAYER1_WON when the local side is player 1 and
            // PLAYER2_WON otherwise.
            return NetworkMatchController.isPlayer1 ? RPSPlayerResult.PLAYER1_WON : RPSPlayerResult.PLAYER2_WON;
        }

        // For example, ROCK against PAPER as player 1 gives PLAYER2_WON.
        return NetworkMatchController.isPlayer1 ? RPSPlayerResult.PLAYER2_WON : RPSPlayerResult.PLAYER1_WON;
    }

    string GetStringForChoice(RpsResultDisplay.RpsChoice choice)
    {
        switch (choice)
        {
            case RpsResultDisplay.RpsChoice.ROCK:
                return "option_rock";
            case RpsResultDisplay.RpsChoice.PAPER:
                return "option_paper";
            case RpsResultDisplay.RpsChoice.SCISSORS:
                return "option_scissors";
            default:
                // Choices other than the three picks map to the fallback key "idk".
                return "idk";
        }
    }
}
