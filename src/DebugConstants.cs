/// <summary>Switches for extra debug logging; all off unless turned on while debugging.</summary>
public static class DebugConstants
{
    public static bool LogModalDrawerShifting;
}
