/// <summary>
/// Listener that is handed a MatchManager in one call so it can register its callbacks on it.
/// </summary>
public interface IMatchManagerCallbackListener
{
    public void RegisterCallbacks(MatchManager matchManager);
}
