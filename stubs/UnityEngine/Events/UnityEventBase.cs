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

        // The persistent listeners a scene or prefab wires (the player's builders add them as the editor does): a target object
        // and its method, serialized with the event, so that a copy made by Instantiate calls its own copy of the target.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        }

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public Object GetPersistentTarget(int index) => index < m_PersistentCalls.Count ? m_PersistentCalls[index].target : null;

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index < m_PersistentCalls.Count)
                m_PersistentCalls[index].callState = state;
        }

        internal void AddPersistentCall(Object target, string methodName) => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        // Persistent listeners (with no argument) that are on are called first, each on a target that still exists.
        protected void InvokePersistent()
        {
            foreach (var call in m_PersistentCalls.ToArray())
                if (call.callState != UnityEventCallState.Off && Object.IsAlive(call.target))
                    call.target.GetType().GetMethod(call.methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(call.target, null);
        }

        public void RemoveAllListeners() => calls.Clear();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        protected Delegate[] GetCalls() => calls.ToArray();
    }
}
