/*
 * Counts nested client locks, so IsLocked stays true until each AddLock is matched by a
 * RemoveLock; a non-empty key counts only once however often it is added.
 */
using System.Collections.Generic;

public class ClientOperationLock
{
    int lockCount = 0;
    HashSet<string> lockKeys = new HashSet<string>();

    public void AddLock(string key = null) {

        if(string.IsNullOrEmpty(key) || !lockKeys.Contains(key))
        {
            lockCount += 1;
            if (!string.IsNullOrEmpty(key))
                lockKeys.Add(key);
        }
    }

    public void RemoveLock(string key = null) {

        // A keyed removal decrements only while that key is held, so repeating it is ignored;
        // ClearLock resets both count and keys.
        if (string.IsNullOrEmpty(key) || lockKeys.Contains(key))
        {
            lockCount -= 1;
            if (!string.IsNullOrEmpty(key) && lockKeys.Contains(key))
                lockKeys.Remove(key);
        }
    }
    public bool IsLocked() => lockCount > 0;

    public void ClearLock() {
        lockKeys.Clear();
        lockCount = 0;
    }
}
