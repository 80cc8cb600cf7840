/*
 * Runs AltUnity server commands against the engine. Each test gets a fresh runner object, because
 * xUnit builds a new class instance per test. Send creates one command by type name, asks it to
 * answer, and steps one frame before reading the reply. The tests cover a name search, three error
 * answers, and scene, time-scale and player-pref commands.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // Test-driver commands, answered through the AltUnity runner's response queue.
    public class AltUnityDriverTests : EngineTest
    {
        /// <summary>
        /// GetType with true throws on a name not in the assembly, so a mistyped command name fails
        /// the test at once. The binding flags let a non-public constructor take the args. The null
        /// check before the frame step shows that the reply is written by the runner on its next
        /// frame, not by SendResponse itself.
        /// </summary>
        private static string Send(string typeName, params object[] args)
        {
            var type = typeof(AltUnityCommand).Assembly.GetType(typeName, true);
            var command = (AltUnityCommand)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            var handler = new AltClientSocketHandler();
            command.SendResponse(handler);
            Assert.Null(handler.LastResponse);
            Engine.Step();
            return handler.LastResponse;
        }

        public AltUnityDriverTests()
        {
            new GameObject("AltUnityRunner").AddComponent<AltUnityRunner>();
        }

        [Fact]
        public void FindObjectsWhereNameContainsListsTheActiveMatchesOnTheRunnersNextFrame()
        {
            new GameObject("CardSlot_1");
            new GameObject("CardSlot_2");
            new GameObject("Other");
            // This object is inactive, so the expected list leaves it out. Matches come in no set
            // order, hence the sort before comparing.
            new GameObject("CardSlot_hidden").SetActive(false);

            string json = Send("Assets.AltUnityTester.AltUnityServer.Commands.AltUnityFindObjectsWhereNameContainsCommand", "CardSlot;");

            Assert.Equal(new[] { "CardSlot_1", "CardSlot_2" }, JArray.Parse(json).Select(o => (string)o["name"]).OrderBy(n => n));
        }

        [Fact]
        public void FailuresAreAnsweredWithTheRunnersErrorStrings()
        {
            var runner = AltUnityRunner._altUnityRunner;
            string noSeparator = Send("Assets.AltUnityTester.AltUnityServer.Commands.AltUnityFindObjectsWhereNameContainsCommand", "CardSlot");
            Assert.StartsWith(runner.errorUnknownError + runner.requestSeparatorString, noSeparator);
            Assert.Contains("IndexOutOfRange", noSeparator);

            // The cast makes params take the string array as one argument rather than as the
            // argument list. Likewise, new object[] { null } passes one null argument, not a null
            // list.
            Assert.Equal(runner.errorNotFoundMessage, Send("AutomationCheatCommand", (object)new[] { "cheat", "GiveCoins" }));
            Assert.Equal(runner.errorNullRefferenceMessage, Send("Assets.AltUnityTester.AltUnityServer.Commands.AltUnityFindObjectsWhereNameContainsCommand", new object[] { null }));
        }

        [Fact]
        public void SceneTimeAndPrefCommandsReportAndChangeTheGameState()
        {
            SceneManager.LoadScene("MainMenu_3");
            Engine.Step();
            Time.timeScale = 0.5f;
            PlayerPrefs.SetInt("prefsHoverToggle", 0);

            Assert.Equal("MainMenu_3", (string)JObject.Parse(Send("altunitytester.Assets.AltUnityTester.AltUnityServer.AltUnityGetCurrentSceneCommand"))["name"]);
            Assert.Contains("MainMenu_3", JArray.Parse(Send("AltUnityGetAllScenesCommand")).Select(t => (string)t));
            Assert.Equal("0.5", Send("Assets.AltUnityTester.AltUnityServer.Commands.AltUnityGetTimeScaleCommand"));
            Assert.Equal("Ok", Send("Assets.AltUnityTester.AltUnityServer.Commands.AltUnityDeletePlayerPrefCommand"));
            Assert.False(PlayerPrefs.HasKey("prefsHoverToggle"));
        }
    }
}
