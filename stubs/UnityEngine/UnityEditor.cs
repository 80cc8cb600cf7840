// Stand-in for the Unity editor: the UnityEditor namespace that two src files import outside editor-only blocks (nothing in it is used).
namespace UnityEditor
{
    public static class EditorApplication
    {
    }
}
