/*
 * True only when a move goes from the active position to the bench or from the bench to the active
 * position.
 */
using MatchLogic;
using CardDatabase.DataAccess;

public static class ClientMatchUtils
{
    public static bool IsMotionBetweenActiveAndBench(BoardPos fromBoardPos, BoardPos toBoardPos)
    {
        PlayerPos fromBoardPlayerPos = Board.GetPlayerPos(fromBoardPos);
        PlayerPos toBoardPlayerPos = Board.GetPlayerPos(toBoardPos);

        return fromBoardPlayerPos == PlayerPos.ACTIVE && toBoardPlayerPos == PlayerPos.BENCH
            || fromBoardPlayerPos == PlayerPos.BENCH && toBoardPlayerPos == PlayerPos.ACTIVE;
    }
}
