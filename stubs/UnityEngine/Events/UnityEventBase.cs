// Stand-in for the Unity engine: UnityEventBase, the listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        // The persistent listeners a scene or prefab holds (a target object and its method's name), copied with the
        // object that holds the event, their target remapped into the copy; the player's builders make them.
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        }

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;

        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_PersistentCalls[index].callState = state;

        internal void AddPersistentCall(Delegate call) =>
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        /// <summary>The listener type of this event's calls (a persistent call is bound as one).</summary>
        protected virtual Type ListenerType => null;

        public void RemoveAllListeners() => calls.Clear();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        protected Delegate[] GetCalls()
        {
            var all = new List<Delegate>();
            foreach (var call in m_PersistentCalls)
                if (call.callState != UnityEventCallState.Off && call.target && ListenerType != null)
                    all.Add(Delegate.CreateDelegate(ListenerType, call.target, call.methodName));
            all.AddRange(calls);
            return all.ToArray();
        }
    }
}
