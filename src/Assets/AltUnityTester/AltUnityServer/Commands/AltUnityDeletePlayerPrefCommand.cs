/*
 * Logs the request, deletes every key stored in Unity's PlayerPrefs and returns "Ok" to the
 * caller.
 */
using UnityEngine;

namespace Assets.AltUnityTester.AltUnityServer.Commands
{
    class AltUnityDeletePlayerPrefCommand : AltUnityCommand
    {
        public override string Execute()
        {
            AltUnityRunner._altUnityRunner.LogMessage("deletePlayerPref");
            var errorNotFound = AltUnityRunner._altUnityRunner.errorNotFoundMessage;
            PlayerPrefs.DeleteAll();
            return "Ok";
        }
    }
}
