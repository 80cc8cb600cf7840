/// <summary>
/// Blocks all match actions through FTUEMatchManager and then advances at once.
/// </summary>
public class FTUEMatchLockActions : RainierStateMachineBehaviour
{
    protected override void EnterState()
    {
        FTUEMatchManager.Instance.BlockAll(true);
        NextState();
    }
}
