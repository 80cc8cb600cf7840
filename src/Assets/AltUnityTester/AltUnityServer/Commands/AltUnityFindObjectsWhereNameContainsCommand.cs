/*
 * Returns a JSON array of the game objects whose names contain a requested substring, each
 * converted to an AltUnityObject with an optional camera looked up by name. The constructor only
 * stores the raw parameter string. Execute splits that string on the runner's request separator,
 * resolves the camera, scans the objects Unity returns from FindObjectsOfType and serializes the
 * matches.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.AltUnityTester.AltUnityServer.Commands
{
    class AltUnityFindObjectsWhereNameContainsCommand : AltUnityCommand
    {
        private string methodParameters;

        public AltUnityFindObjectsWhereNameContainsCommand(string methodParameters)
        {
            this.methodParameters = methodParameters;
        }
        public override string Execute()
        {
            // The parameters must hold the name first and the camera name second; a string with no
            // separator gives one part, and reading the second part then throws.
            var paramsFromMethod = methodParameters.Split(new string[] { AltUnityRunner._altUnityRunner.requestSeparatorString }, System.StringSplitOptions.None);
            var name = paramsFromMethod[0];
            AltUnityRunner._altUnityRunner.LogMessage("find objects where name contains:" + name);
            var cameraName = paramsFromMethod[1];
            var errorNotFound = AltUnityRunner._altUnityRunner.errorNotFoundMessage;
            Camera camera = null;
            if (cameraName != null)
            {
                // Find needs an exact name match and returns null when no camera has that name, so
                // null is what gets passed on for every object.
                camera = Camera.allCameras.ToList().Find(c => c.name.Equals(cameraName));
            }
            var altUnityObjectsFromScene = new List<AltUnityObject>();

            var allGameObjects = Object.FindObjectsOfType<GameObject>();
            foreach (GameObject go in allGameObjects)
            {
                // string.Contains is ordinal and case-sensitive, so "Btn" does not match "button";
                // an empty name matches every object found.
                if (go.name.Contains(name))
                {
                    altUnityObjectsFromScene.Add(AltUnityRunner._altUnityRunner.GameObjectToAltUnityObject(go, camera));
                }
            }
            return JsonConvert.SerializeObject(altUnityObjectsFromScene);
        }
    }
}
