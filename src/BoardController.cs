using System.Collections.Generic;
using UnityEngine;

public class BoardController : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private PlayerController[] players = new PlayerController[2];

    public CardMover cardFocusLocal;
    public CardMover cardFocusOpponent;
    public CardMover cardFocusModal;

    /// <summary>
    /// Any ID other than LOCAL, including UNKNOWN, yields the opponent's focus.
    /// </summary>
    public CardMover GetCardFocus(PlayerID playerId)
    {
        switch(playerId)
        {
            case PlayerID.LOCAL:
                return cardFocusLocal;
            default:
                return cardFocusOpponent;
        }
    }

    /// <summary>
    /// Relies on LOCAL and the opponent ID casting to 0 and 1; UNKNOWN returns null before
    /// indexing.
    /// </summary>
    public PlayerController GetPlayer(PlayerID playerID)
    {
        if(playerID == PlayerID.UNKNOWN)
        {
            return null;
        }
        else
        {
            return players[(int)playerID];
        }
    }

    /// <summary>
    /// Gets all PlayerCardOwners on both sides of the board.
    /// *NOTE* - This may need to change based on the board setup if its changed with complex slot layout changes
    /// </summary>
    /// <returns></returns>
    public List<PlayerCardOwner> GetAllBoardCardOwners()
    {
        List<PlayerCardOwner> cardOwners = players[0].GetAllPlayerSlots();
        cardOwners.AddRange(players[1].GetAllPlayerSlots());
        return cardOwners;
    }
}
