/// <summary>
/// Integer codes carried as float values in the Player and Evolve global parameters.
/// </summary>
public class RainierAudioParam
{
    public enum PlayerParam
    {
        Player = 0,
        Opponent = 1
    }

    public enum EvolveOrTimerParam
    {
        Evolve = 0,
        Timer = 1,
        Neither = 2
    }
}
