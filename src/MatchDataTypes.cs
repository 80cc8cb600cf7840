/*
 * Enumerates match players and card zones.
 */
#pragma warning disable 1591
/// <summary>
/// Aliases share values (Player1 and PLAYER_ZERO are 0, PLAYER_ONE is 1), so they cannot be
/// separate switch cases.
/// </summary>
public enum PlayerID
{
    UNKNOWN = -1,
    LOCAL = 0,
    OPPONENT = 1,
    PLAYER = LOCAL, Local = LOCAL, Self = LOCAL, ME = LOCAL, Player1 = LOCAL, PLAYER_ZERO = LOCAL,
    Opponent = OPPONENT, PLAYER_ONE = OPPONENT
}

public enum PlayerPos
{
    NONE,
    STADIUM,
    DECK,
    DISCARD,
    HAND,
    BENCH,
    ACTIVE,
    LOSTZONE,
    PRIZE,
    PENDING,
    /// <summary>
    /// COUNT is 10, the number of entries before it.
    /// </summary>
    COUNT
}
#pragma warning restore 1591
