// Replacement for the engine fork of Newtonsoft.Json: its AOT helper, a no-op on .NET where nothing is stripped.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureType<T>()
        {
        }

        public static void EnsureList<T>()
        {
        }
    }
}
