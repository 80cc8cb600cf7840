/*
 * Message bar backgrounds: OpponentRed is 0 and PlayerBlue is 1, and NumStates is 2.
 */
#pragma warning disable 1591
public enum MessageBarBgState
{
    OpponentRed = 0,
    PlayerBlue = 1,
    NumStates
}
