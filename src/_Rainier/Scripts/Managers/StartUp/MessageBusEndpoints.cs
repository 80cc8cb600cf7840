/*
 * Holds the restart message endpoint as a compile-time constant string.
 */
namespace _Rainier.Scripts.Managers.StartUp
{
    public static class MessageBusEndpoints
    {
        public const string MessageRestartMessage = "message/restartMessage";
    }
}
