/*
 * Extension method that calls RefreshListener on each IRefreshableListener component on the
 * GameObject itself; a null or destroyed GameObject is skipped through Unity's bool conversion.
 */
using UnityEngine;

public static class RefreshableListenerUtility
{
    public static void RefreshAttachedListeners(this GameObject gameObject)
    {
        if (gameObject)
        {
            var listeners = gameObject.GetComponents<IRefreshableListener>();
            if (listeners != null)
            {
                foreach (var listener in listeners)
                {
                    listener.RefreshListener();
                }
            }
        }
    }
}
