// Stand-in for the Unity editor: the UnityEditor namespace that two src files import outside editor-only blocks; the persistent listeners a scene builder writes.
namespace UnityEditor
{
    public static class EditorApplication
    {
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistentCall(call);

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistentCall(call);

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => unityEvent.AddPersistentCall(call);
    }
}
