// Stand-in for the Unity engine: UnityEventBase, the listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    /// <summary>A listener saved with the scene or prefab: a method of an object of it, copied (pointing at the copy) with the object.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
        // A call saved with a bool or object argument (the editor's Bool or Object mode) passes it instead of the event's arguments.
        public PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        public bool m_BoolArgument;
        public Object m_ObjectArgument;
    }

    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        // The persistent listeners a builder adds as the scene or prefab file holds them (UnityEventTools); they are
        // serialized fields, so Instantiate copies them with their targets remapped to the copy.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].m_Target;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].m_MethodName;

        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_PersistentCalls[index].m_CallState = state;

        public void RemoveAllListeners() => calls.Clear();

        internal void AddPersistentCall(Object target, string method) => m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method });

        internal void AddPersistentCall(Object target, string method, bool argument) =>
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_Mode = PersistentListenerMode.Bool, m_BoolArgument = argument });

        internal void AddPersistentCall(Object target, string method, Object argument) =>
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_Mode = PersistentListenerMode.Object, m_ObjectArgument = argument });

        protected void AddCall(Delegate call)
        {
            if (call != null)
                calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        protected Delegate[] GetCalls() => calls.ToArray();

        /// <summary>The persistent listeners that are on, called before the runtime ones with the event's arguments (or none).</summary>
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.m_CallState == UnityEventCallState.Off || !Object.IsAlive(call.m_Target)) continue;
                var methods = call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == call.m_MethodName);
                var method = call.m_Mode == PersistentListenerMode.Bool
                    ? call.m_Target.GetType().GetMethod(call.m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null)
                    : call.m_Mode == PersistentListenerMode.Object
                        ? methods.First(m => m.GetParameters().Length == 1 && typeof(Object).IsAssignableFrom(m.GetParameters()[0].ParameterType))
                        : methods.OrderByDescending(m => m.GetParameters().Length).First(m => m.GetParameters().Length == 0 || m.GetParameters().Length == args.Length);
                object[] arguments = call.m_Mode == PersistentListenerMode.Bool ? new object[] { call.m_BoolArgument }
                    : call.m_Mode == PersistentListenerMode.Object ? new object[] { call.m_ObjectArgument ? call.m_ObjectArgument : null }
                    : method.GetParameters().Length == 0 ? null : args;
                try { method.Invoke(call.m_Target, arguments); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }
}

namespace UnityEditor.Events
{
    /// <summary>Stand-in for the editor's tool that saves a listener into a scene or prefab (a persistent call).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name);

        public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name);

        /// <summary>A listener that takes none of the event's arguments.</summary>
        public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name);

        public static void AddObjectPersistentListener<T>(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<T> call, T argument) where T : UnityEngine.Object =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name, argument);

        public static void AddBoolPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<bool> call, bool argument) =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name, argument);
    }
}
