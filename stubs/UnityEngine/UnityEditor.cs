// Stand-in for the Unity editor: the UnityEditor namespace that two src files import outside editor-only blocks, and the event tools the player's scene builders wire prefabs with.
namespace UnityEditor
{
    public static class EditorApplication
    {
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        /// <summary>Wires a persistent listener with no argument, as the inspector does: the call's target object and method.</summary>
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name);
    }
}
