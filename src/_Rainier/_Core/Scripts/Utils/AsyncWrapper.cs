/*
 * Awaits a task inside an async void method so that callers can drop it without awaiting. A fault
 * is rethrown there rather than returned to the caller.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace _Rainier._Core.Scripts.Utils
{
    public static class AsyncWrapper
    {
        public static async void WrapperAsync(Task task, string taskName = "",
            [CallerMemberName] string caller = "caller")
        {
            await task;
        }

        public static async void WrapperAsync<T>(Task<T> task, string taskName = "",
            [CallerMemberName] string caller = "caller")
        {
            await task;
        }
    }
}
