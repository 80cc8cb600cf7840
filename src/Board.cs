/*
 * GetBoardPos joins a zone and a player side into one board position, while GetPlayerI and
 * GetPlayerPos split a board position back into side and zone. For every P1/P2 position the round
 * trip gives the same position back. For example, GetBoardPos(HAND, OPPONENT) is P2Hand, and
 * P2Hand maps back to OPPONENT and HAND. STADIUM, PRIZE and PRIZES have no owner (UNKNOWN), and
 * the shared STADIUM comes back unchanged. PRIZE and PRIZES come back as P1Prize, because
 * GetBoardPos puts UNKNOWN on the local side.
 */
using MatchLogic;

/// <summary>
/// Maps between a board position and its owner (PlayerID) and zone (PlayerPos).
/// </summary>
public static class Board
{
    public const int BOARD_INDEX_NOT_APPLICABLE = -1;

    public static BoardPos GetBoardPos(PlayerPos pos, PlayerID player)
    {
        // Any player other than OPPONENT, UNKNOWN included, gets the P1 (local) side.
        bool local = player != PlayerID.OPPONENT;
        switch (pos)
        {
            case PlayerPos.STADIUM: return BoardPos.STADIUM;
            case PlayerPos.DECK: return local ? BoardPos.P1Deck : BoardPos.P2Deck;
            case PlayerPos.DISCARD: return local ? BoardPos.P1Discard : BoardPos.P2Discard;
            case PlayerPos.HAND: return local ? BoardPos.P1Hand : BoardPos.P2Hand;
            case PlayerPos.BENCH: return local ? BoardPos.P1Bench : BoardPos.P2Bench;
            case PlayerPos.ACTIVE: return local ? BoardPos.P1FocusA : BoardPos.P2FocusA;
            case PlayerPos.LOSTZONE: return local ? BoardPos.P1LostZone : BoardPos.P2LostZone;
            case PlayerPos.PRIZE: return local ? BoardPos.P1Prize : BoardPos.P2Prize;
            case PlayerPos.PENDING: return local ? BoardPos.PENDING_LOCAL : BoardPos.PENDING_OPPONENT;
            // A zone with no board position, such as NONE, gives BoardPos.NONE.
            default: return BoardPos.NONE;
        }
    }

    public static PlayerID GetPlayerI(BoardPos pos)
    {
        switch (pos)
        {
            case BoardPos.P1Deck:
            case BoardPos.P1Discard:
            case BoardPos.P1Hand:
            case BoardPos.P1Bench:
            case BoardPos.P1FocusA:
            case BoardPos.P1LostZone:
            case BoardPos.P1Prize:
            case BoardPos.PENDING_LOCAL:
                return PlayerID.LOCAL;
            case BoardPos.P2Deck:
            case BoardPos.P2Discard:
            case BoardPos.P2Hand:
            case BoardPos.P2Bench:
            case BoardPos.P2FocusA:
            case BoardPos.P2LostZone:
            case BoardPos.P2Prize:
            case BoardPos.PENDING_OPPONENT:
                return PlayerID.OPPONENT;
            default:
                // STADIUM, PRIZE, PRIZES and NONE have no owner.
                return PlayerID.UNKNOWN;
        }
    }

    public static PlayerPos GetPlayerPos(BoardPos pos)
    {
        switch (pos)
        {
            case BoardPos.STADIUM: return PlayerPos.STADIUM;
            case BoardPos.P1Deck: case BoardPos.P2Deck: return PlayerPos.DECK;
            case BoardPos.P1Discard: case BoardPos.P2Discard: return PlayerPos.DISCARD;
            case BoardPos.P1Hand: case BoardPos.P2Hand: return PlayerPos.HAND;
            case BoardPos.P1Bench: case BoardPos.P2Bench: return PlayerPos.BENCH;
            case BoardPos.P1FocusA: case BoardPos.P2FocusA: return PlayerPos.ACTIVE;
            case BoardPos.P1LostZone: case BoardPos.P2LostZone: return PlayerPos.LOSTZONE;
            // Prize positions without a side still count as the prize zone.
            case BoardPos.P1Prize: case BoardPos.P2Prize: case BoardPos.PRIZE: case BoardPos.PRIZES: return PlayerPos.PRIZE;
            case BoardPos.PENDING_LOCAL: case BoardPos.PENDING_OPPONENT: return PlayerPos.PENDING;
            default: return PlayerPos.NONE;
        }
    }
}
