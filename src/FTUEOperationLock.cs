using UnityEngine;

/// <summary>
/// Adds one operation lock or removes locks.
/// </summary>
public class FTUEOperationLock : RainierStateMachineBehaviour
{
    public enum LockState
    {
        Lock,
        Unlock
    }
    public LockState lockState;
    
    protected override void EnterState()
    {
        if (lockState == LockState.Lock)
        {
            MonoSingleton<MatchManager>.instance.OpLock.AddLock();
        }
        // There is no specific tag that is removed with lock, so we have no choice to remove ALL locks
        else
        {
            MonoSingleton<MatchManager>.instance.OpLock.RemoveLock();
        }
        NextState();
    }
}
