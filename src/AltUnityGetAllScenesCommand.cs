/*
 * Replies with a JSON array holding the file name, without extension, of every scene in the build
 * settings, in build-index order.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class AltUnityGetAllScenesCommand : AltUnityCommand
{

    public override string Execute()
    {
        AltUnityRunner._altUnityRunner.LogMessage("getAllScenes");

        var sceneNames = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            var scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            // For example, a path such as Assets/Scenes/Menu.unity becomes Menu.
            var sceneName = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            sceneNames.Add(sceneName);
        }

        return JsonConvert.SerializeObject(sceneNames);
    }

}
