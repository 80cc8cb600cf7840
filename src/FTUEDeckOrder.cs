/*
 * Stores an ordered list of card source IDs and pushes it as one player's deck order when the
 * state is entered. The LoadDeck context-menu command fills the list from the current working
 * board, which gives a scripted order to edit.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.Serialization;

public class FTUEDeckOrder : RainierStateMachineBehaviour
{
    [SerializeField]
    private PlayerID player;

    [SerializeField]
    private List<string> cardIDs;

    [ContextMenu("Load Deck")]
    private void LoadDeck()
    {
        // Cleared first, so loading the deck again replaces the list instead of appending to it.
        cardIDs.Clear();
        List<CardEntity> deck = Board.GetBoardPos(PlayerPos.DECK, player) == BoardPos.LOCAL_DECK ? 
            OfflineMessageHandler.gameState.CurrentOperation.workingBoard.p1Deck : OfflineMessageHandler.gameState.CurrentOperation.workingBoard.p2Deck;
        
        foreach (CardEntity card in deck)
        {
            cardIDs.Add(card.cardSourceID);
        }
    }

    protected override void EnterState()
    {
        // The player is resolved against the current match seat: for example, LOCAL when the match
        // says isPlayer1 is false gives isLocal false.
        bool isLocal = player == PlayerID.LOCAL ? NetworkMatchController.currentMatchInfo.isPlayer1 : 
            !NetworkMatchController.currentMatchInfo.isPlayer1;
        OfflineMessageHandler.SetDeckState(cardIDs, isLocal);
        NextState();
    }
}
