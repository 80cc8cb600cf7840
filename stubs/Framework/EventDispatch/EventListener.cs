// Replacement for the maker's event dispatch library: typed events and listener commands subscribed to them.
using LANNOLIX.Commands;

namespace LANNOLIX.EventDispatch
{
    public enum LocalizationEvent
    {
        LOCALE_CHANGE
    }

    public class CommandEvent<T>
    {
        public CommandEvent(T type, object data = null)
        {
            this.type = type;
            this.data = data;
        }

        public T type { get; }
        public object data { get; }
    }

    public static class EventListener<T>
    {
        /// <summary>A listener stays subscribed until its owner recycles it.</summary>
        public static IParamCommand<CommandEvent<T>> Obtain<TSelf>(TSelf self, ParamCommandDelegate<TSelf, CommandEvent<T>> action)
        {
            return PooledParamCommand<TSelf, CommandEvent<T>>.Get(self, action, false);
        }
    }
}
