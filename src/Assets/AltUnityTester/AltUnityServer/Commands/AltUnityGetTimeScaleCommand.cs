/*
 * Logs the request and returns Unity's current Time.timeScale serialized as JSON by Newtonsoft, so
 * a normal scale of 1 comes back as the text "1.0".
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.AltUnityTester.AltUnityServer.Commands
{
    class AltUnityGetTimeScaleCommand : AltUnityCommand
    {
        public override string Execute()
        {
            AltUnityRunner._altUnityRunner.LogMessage("GetTimeScale");
            var errorCouldNotPerformOperation = AltUnityRunner._altUnityRunner.errorCouldNotPerformOperationMessage;
            return JsonConvert.SerializeObject(Time.timeScale);
        }
    }
}
