using System;
using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class GameManagerStartTests : EngineTest
    {
        // Jobs 2, 3, 4 and 8: the start runs through the real managers in dependency order: the language prompt,
        // sign-in and the connection to the server stand-in, then every other manager, and loads the main menu scene.
        [Fact]
        public void StartSignsInAndConnectsInDependencyOrderAndLoadsTheMainMenu()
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
                return first.finishedLoading || first.errorCode != null;
            }, 5000));
            Assert.Null(first.errorCode);
            Assert.Equal(2, step);
            Assert.True(LoginManager.instance.loggedIn);
            Assert.Equal(RainierClientSDK.ClientHandler.ClientStatus.Ready, RainierClientSDK.ClientHandler.instance.status);
            Assert.All(order, m => Assert.True(m.isInitialized, m.GetType().Name));
            Engine.Step();
            Assert.Equal(GameManager.GetFallbackMainMenuSceneName(), SceneManager.GetActiveScene().name);
        }
    }
}
