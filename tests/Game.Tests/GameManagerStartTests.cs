using System;
using System.Collections.Generic;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameManagerStartTests : EngineTest
    {
        // Jobs 2, 3, 4 and 8: the start runs through the real managers: the language prompt, sign-in and the
        // connection to the server stand-in; it then stops on the startup screen's error popup (see README,
        // "The start"), the deepest point it reaches, whose retry restarts from the start-up scene.
        [Fact]
        public void StartSignsInAndConnectsInDependencyOrderAndRetryRestartsFromTheStartupScene()
        {
            SceneContent.StartGame();
            Engine.Step();
            var first = GameManager.instance;
            Assert.NotNull(first);

            var order = first.GetManagersInLoadOrder();
            foreach (var manager in order)
                foreach (var dependency in manager.Dependencies ?? new List<Type>())
                {
                    int at = order.FindIndex(m => dependency.IsInstanceOfType(m));
                    Assert.True(at < order.IndexOf(manager), $"{manager.GetType().Name} before its dependency {dependency.Name}");
                }

            int step = 0;
            Assert.True(Engine.RunUntil(() =>
            {
                if (step < 2 && SceneContent.AnswerLanguagePrompt(step)) step++;
                return first.errorCode != null;
            }, 3000));
            Assert.Equal(2, step);
            Assert.True(LoginManager.instance.loggedIn);
            Assert.Equal(RainierClientSDK.ClientHandler.ClientStatus.Ready, RainierClientSDK.ClientHandler.instance.status);
            Assert.False(first.finishedLoading);
            var popup = Array.Find(UnityEngine.Object.FindObjectsOfType<SimpleMessage>(), m => m.IsOpen);
            Assert.NotNull(popup);

            popup.Confirm();
            Assert.True(Engine.RunUntil(() => GameManager.instance != null && GameManager.instance != first, 120));
            Assert.Equal(GameManager.StartupSceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
