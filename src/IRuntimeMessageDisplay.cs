/// <summary>
/// Displays one runtime message string.
/// </summary>
public interface IRuntimeMessageDisplay
{
    public void DisplayMessage(string message);
}
