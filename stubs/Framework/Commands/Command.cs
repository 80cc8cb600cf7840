// Replacement for the maker's command library: pooled commands that run a delegate with captured arguments.
using System.Collections.Generic;

namespace LANNOLIX.Commands
{
    public delegate void CommandDelegate();
    public delegate void CommandDelegate<T>(T a);
    public delegate void CommandDelegate<T1, T2>(T1 a, T2 b);
    public delegate void CommandDelegate<T1, T2, T3>(T1 a, T2 b, T3 c);
    public delegate void ParamCommandDelegate<T, TParam>(T self, TParam param);

    public interface ICommand
    {
        bool AutoRecycle { get; set; }
        void Execute();
        void Recycle();
    }

    public interface IParamCommand<T>
    {
        bool AutoRecycle { get; set; }
        void Execute(T param);
        void Recycle();
    }

    public abstract class Command : ICommand
    {
        private bool recycled;

        public bool AutoRecycle { get; set; } = true;

        public void Execute()
        {
            if (recycled)
                return;
            Run();
            if (AutoRecycle)
                Recycle();
        }

        public void Recycle()
        {
            if (recycled)
                return;
            recycled = true;
            Clear();
        }

        protected abstract void Run();
        protected abstract void Clear();

        protected void Reset()
        {
            recycled = false;
            AutoRecycle = true;
        }

        public static ICommand Obtain(CommandDelegate action) => Cmd.Get(action);
        public static ICommand Obtain<T>(T a, CommandDelegate<T> action) => Cmd<T>.Get(a, action);
        public static ICommand Obtain<T1, T2>(T1 a, T2 b, CommandDelegate<T1, T2> action) => Cmd<T1, T2>.Get(a, b, action);
        public static ICommand Obtain<T1, T2, T3>(T1 a, T2 b, T3 c, CommandDelegate<T1, T2, T3> action) => Cmd<T1, T2, T3>.Get(a, b, c, action);

        private sealed class Cmd : Command
        {
            private static readonly Stack<Cmd> pool = new Stack<Cmd>();
            private CommandDelegate action;

            public static Cmd Get(CommandDelegate action)
            {
                Cmd c = pool.Count > 0 ? pool.Pop() : new Cmd();
                c.Reset();
                c.action = action;
                return c;
            }

            protected override void Run() => action?.Invoke();
            protected override void Clear() { action = null; pool.Push(this); }
        }

        private sealed class Cmd<T> : Command
        {
            private static readonly Stack<Cmd<T>> pool = new Stack<Cmd<T>>();
            private CommandDelegate<T> action;
            private T a;

            public static Cmd<T> Get(T a, CommandDelegate<T> action)
            {
                Cmd<T> c = pool.Count > 0 ? pool.Pop() : new Cmd<T>();
                c.Reset();
                c.a = a;
                c.action = action;
                return c;
            }

            protected override void Run() => action?.Invoke(a);
            protected override void Clear() { action = null; a = default; pool.Push(this); }
        }

        private sealed class Cmd<T1, T2> : Command
        {
            private static readonly Stack<Cmd<T1, T2>> pool = new Stack<Cmd<T1, T2>>();
            private CommandDelegate<T1, T2> action;
            private T1 a;
            private T2 b;

            public static Cmd<T1, T2> Get(T1 a, T2 b, CommandDelegate<T1, T2> action)
            {
                Cmd<T1, T2> c = pool.Count > 0 ? pool.Pop() : new Cmd<T1, T2>();
                c.Reset();
                c.a = a;
                c.b = b;
                c.action = action;
                return c;
            }

            protected override void Run() => action?.Invoke(a, b);
            protected override void Clear() { action = null; a = default; b = default; pool.Push(this); }
        }

        private sealed class Cmd<T1, T2, T3> : Command
        {
            private static readonly Stack<Cmd<T1, T2, T3>> pool = new Stack<Cmd<T1, T2, T3>>();
            private CommandDelegate<T1, T2, T3> action;
            private T1 a;
            private T2 b;
            private T3 c;

            public static Cmd<T1, T2, T3> Get(T1 a, T2 b, T3 c, CommandDelegate<T1, T2, T3> action)
            {
                Cmd<T1, T2, T3> cmd = pool.Count > 0 ? pool.Pop() : new Cmd<T1, T2, T3>();
                cmd.Reset();
                cmd.a = a;
                cmd.b = b;
                cmd.c = c;
                cmd.action = action;
                return cmd;
            }

            protected override void Run() => action?.Invoke(a, b, c);
            protected override void Clear() { action = null; a = default; b = default; c = default; pool.Push(this); }
        }
    }
}
