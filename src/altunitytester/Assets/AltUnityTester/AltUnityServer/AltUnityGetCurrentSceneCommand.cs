/*
 * Answers the get-current-scene command by logging it and returning JSON for an AltUnityObject
 * that carries the active scene's name and type "UnityScene".
 */
namespace altunitytester.Assets.AltUnityTester.AltUnityServer
{
    using UnityEngine.SceneManagement;
    using UnityEngine;
    using AltTester.AltUnityTester;
    public class AltUnityGetCurrentSceneCommand : AltUnityCommand
    {
        public override string Execute()
        {
            AltUnityRunner._altUnityRunner.LogMessage("get current scene");
            // Apart from the scene name and the type, every argument is a fixed value.
            AltUnityObject currentScene = new AltUnityObject(SceneManager.GetActiveScene().name, 0, 0, 0, 0, 0, "UnityScene", true, 0, 0, 0, 0, 0, 0, "");
            return JsonUtility.ToJson(currentScene);
        }
    }
}
