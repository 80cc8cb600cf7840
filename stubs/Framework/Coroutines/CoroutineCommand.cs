// Replacement for the maker's coroutine library: a running routine that can be stopped, waited on and followed by commands.
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;

namespace LANNOLIX.Coroutines
{
    public delegate IEnumerator YieldCommandDelegate();
    public delegate IEnumerator YieldCommandDelegate<T>(T a);
    public delegate IEnumerator YieldCommandDelegate<T1, T2>(T1 a, T2 b);

    public interface ICoroutineCommand
    {
        bool isExecuting { get; }
        void Stop();
    }

    public class CoroutineCommand : CustomYieldInstruction, ICoroutineCommand
    {
        private MonoBehaviour host;
        private Coroutine coroutine;
        private readonly List<ICommand> followUps = new List<ICommand>();

        public bool isExecuting { get; private set; }

        public override bool keepWaiting => isExecuting;

        internal static CoroutineCommand Start(MonoBehaviour host, IEnumerator routine)
        {
            var cmd = new CoroutineCommand { host = host, isExecuting = true };
            Coroutine started = host.StartCoroutine(cmd.Wrap(routine));
            if (cmd.isExecuting)
                cmd.coroutine = started;
            return cmd;
        }

        private IEnumerator Wrap(IEnumerator routine)
        {
            if (routine != null)
                yield return routine;
            isExecuting = false;
            coroutine = null;
            RunFollowUps();
        }

        /// <summary>The command runs when the wait ends (at once if it already has).</summary>
        public CoroutineCommand ThenExecute(ICommand command)
        {
            if (command == null)
                return this;
            followUps.Add(command);
            if (!isExecuting && !stopped)
                RunFollowUps();
            return this;
        }

        private bool stopped;

        private void RunFollowUps()
        {
            ICommand[] now = followUps.ToArray();
            followUps.Clear();
            foreach (ICommand c in now)
                c.Execute();
        }

        public void Stop()
        {
            if (!isExecuting)
                return;
            stopped = true;
            isExecuting = false;
            if (coroutine != null && host)
                host.StopCoroutine(coroutine);
            coroutine = null;
            followUps.Clear();
        }
    }

    /// <summary>A routine factory with its arguments captured, started by AnywhereCoroutine.Run.</summary>
    public class YieldCommand
    {
        private System.Func<IEnumerator> factory;

        public IEnumerator Create() => factory?.Invoke();

        public static YieldCommand Obtain(YieldCommandDelegate routine)
        {
            return new YieldCommand { factory = () => routine?.Invoke() };
        }

        public static YieldCommand Obtain<T>(T a, YieldCommandDelegate<T> routine)
        {
            return new YieldCommand { factory = () => routine?.Invoke(a) };
        }

        public static YieldCommand Obtain<T1, T2>(T1 a, T2 b, YieldCommandDelegate<T1, T2> routine)
        {
            return new YieldCommand { factory = () => routine?.Invoke(a, b) };
        }
    }

    /// <summary>Runs routines one after another on the AnywhereCoroutine host.</summary>
    public class CommandSequenceBuilder
    {
        private readonly List<YieldCommandDelegate> steps = new List<YieldCommandDelegate>();

        public CommandSequenceBuilder ThenYield(YieldCommandDelegate step)
        {
            steps.Add(step);
            return this;
        }

        public ICoroutineCommand BuildAndRun()
        {
            var run = steps.ToArray();
            steps.Clear();
            return AnywhereCoroutine.Instance.Run(() => Sequence(run), true);
        }

        private static IEnumerator Sequence(YieldCommandDelegate[] run)
        {
            foreach (YieldCommandDelegate step in run)
            {
                IEnumerator routine = step?.Invoke();
                if (routine != null)
                    yield return routine;
            }
        }
    }
}
