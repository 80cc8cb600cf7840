// Stand-in for the game server's client SDK: callbacks the SDK's text helpers are given by the game.
using System;

namespace RainierClientSDK
{
    public interface IDynamicStringLogger
    {
        void Log(string message);
        void LogError(string message);
        void LogWarning(string message);
        void LogException(Exception ex);
        void LogException(string message, Exception ex);
    }

    public interface IGetEffectActionParam
    {
        bool hasAction { get; }
        string actionSourceID { get; }
        string actionType { get; }
        string actionName { get; }
    }
}
