/// <summary>
/// Listener with two parameterless notifications, one for entering full-screen mode and one for
/// entering windowed mode.
/// </summary>
public interface IFullScreenChangeListener
{
    public void OnEnteredFullScreenMode();
    public void OnEnteredWindowedMode();
}
