/// <summary>
/// Single parameterless call asking a display to refresh the usability of its actions.
/// </summary>
public interface IRefreshableActionDisplay
{
    public void RefreshActionUsability();
}
