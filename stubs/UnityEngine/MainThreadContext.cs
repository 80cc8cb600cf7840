// Stand-in for the Unity engine: the main-thread SynchronizationContext whose posted continuations run in the frame loop.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext Instance = new MainThreadContext();
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        Thread m_MainThread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == m_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        internal static SynchronizationContext Enter()
        {
            var previous = Current;
            if (previous != Instance)
            {
                Instance.m_MainThread ??= Thread.CurrentThread;
                SetSynchronizationContext(Instance);
            }
            return previous;
        }

        internal static void Exit(SynchronizationContext previous)
        {
            if (previous != Instance) SetSynchronizationContext(previous);
        }

        internal void Execute()
        {
            int count = m_Queue.Count;
            for (int i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }
    }
}
