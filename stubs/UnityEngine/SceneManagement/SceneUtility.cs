// Stand-in for the Unity engine: SceneUtility, the paths of the scenes in the build list.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            var name = SceneManager.BuildSceneName(buildIndex);
            return name == null ? "" : Scene.ScenePath(name);
        }
    }
}
