// Replacement for the maker's command library: pooled commands that take a parameter when executed, and joined command lists.
using System.Collections.Generic;

namespace LANNOLIX.Commands
{
    public class ParamCommand<T> : IParamCommand<T>, ICommand
    {
        private ParamCommandDelegate<T, T> action;
        private T self;
        private bool recycled;

        public ParamCommand(ParamCommandDelegate<T, T> action, T self = default)
        {
            this.action = action;
            this.self = self;
        }

        public bool AutoRecycle { get; set; } = true;

        public void Execute(T param)
        {
            if (recycled)
                return;
            action?.Invoke(self, param);
            if (AutoRecycle)
                Recycle();
        }

        public void Execute() => Execute(default);

        public void Recycle()
        {
            recycled = true;
            action = null;
            self = default;
        }
    }

    internal sealed class PooledParamCommand<TSelf, TParam> : IParamCommand<TParam>
    {
        private static readonly Stack<PooledParamCommand<TSelf, TParam>> pool = new Stack<PooledParamCommand<TSelf, TParam>>();
        private ParamCommandDelegate<TSelf, TParam> action;
        private TSelf self;
        private bool recycled;

        public bool AutoRecycle { get; set; }

        public static PooledParamCommand<TSelf, TParam> Get(TSelf self, ParamCommandDelegate<TSelf, TParam> action, bool autoRecycle)
        {
            var c = pool.Count > 0 ? pool.Pop() : new PooledParamCommand<TSelf, TParam>();
            c.recycled = false;
            c.self = self;
            c.action = action;
            c.AutoRecycle = autoRecycle;
            return c;
        }

        public void Execute(TParam param)
        {
            if (recycled)
                return;
            action?.Invoke(self, param);
            if (AutoRecycle)
                Recycle();
        }

        public void Recycle()
        {
            if (recycled)
                return;
            recycled = true;
            action = null;
            self = default;
            pool.Push(this);
        }
    }

    /// <summary>Runs its commands in order: parameter commands get the parameter, plain ones are executed.</summary>
    public class JoinCommandName<T> : IParamCommand<T>, ICommand
    {
        private readonly List<ICommand> commands;

        public JoinCommandName(ICommand[] commands)
        {
            this.commands = new List<ICommand>(commands ?? new ICommand[0]);
        }

        public bool AutoRecycle { get; set; } = true;

        public void Execute(T param)
        {
            foreach (ICommand c in commands.ToArray())
            {
                if (c is IParamCommand<T> p)
                    p.Execute(param);
                else
                    c?.Execute();
            }
            if (AutoRecycle)
                Recycle();
        }

        public void Execute() => Execute(default);

        public void Recycle()
        {
            foreach (ICommand c in commands)
                c?.Recycle();
            commands.Clear();
        }
    }

    /// <summary>A command that only marks itself complete.</summary>
    public class JoinCompleteLocal : ICommand
    {
        public bool IsComplete { get; private set; }
        public bool AutoRecycle { get; set; } = true;
        public void Execute() => IsComplete = true;
        public void Recycle() { }
    }
}

namespace LANNOLIX
{
    using LANNOLIX.Commands;

    public static class ParamCommand
    {
        public static IParamCommand<TParam> Obtain<TSelf, TParam>(TSelf self, ParamCommandDelegate<TSelf, TParam> action)
        {
            return PooledParamCommand<TSelf, TParam>.Get(self, action, true);
        }
    }
}
