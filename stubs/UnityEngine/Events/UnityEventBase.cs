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

        // Persistent listeners are the ones a scene or prefab holds (here written by the scene builders): a target
        // object and its method, copied with the object (pointing at the copy's part) and called before the others.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        }

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;

        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_PersistentCalls[index].callState = state;

        internal void AddPersistentCall(Delegate call) =>
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
                if (call.callState != UnityEventCallState.Off && call.target)
                {
                    // A call that takes the event's arguments gets them; a void call none.
                    var method = System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(call.target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
                        m => m.GetParameters().Length == args.Length ? 0 : 1), m => m.Name == call.methodName && (m.GetParameters().Length == args.Length || m.GetParameters().Length == 0));
                    try { method.Invoke(call.target, method.GetParameters().Length == 0 ? null : args); }
                    catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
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
