/*
 * Lets a coroutine wait on a Task by yielding each frame until it is done. A fault's
 * AggregateException goes to onException if one is given, and a cancelled task ends silently.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

namespace _Rainier.Scripts.Utils
{
    public static class TaskExtensions
    {
        public static IEnumerator AsIEnumerator(this Task task, Action<Exception> onException)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.IsFaulted)
            {
                onException?.Invoke(task.Exception);
            }
        }
    }
}
