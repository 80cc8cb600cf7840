using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameManagerStartTests : EngineTest
    {
        // The start stops before the main menu here: a manager that needs its scene's prefabs throws, and the
        // load error path (RainierLogHandler -> GameManager.HasLoadError) is the deepest point it reaches.
        [Fact]
        public void StartInitializesManagersAfterTheirDependenciesAndRetryRestartsFromTheStartupScene()
        {
            SceneContent.StartGame();
            Engine.Step();
            var first = GameManager.instance;
            Assert.NotNull(first);

            var order = first.GetManagersInLoadOrder();
            foreach (var manager in order)
                foreach (var dependency in manager.Dependencies ?? new System.Collections.Generic.List<Type>())
                {
                    int at = order.FindIndex(m => dependency.IsInstanceOfType(m));
                    Assert.True(at < order.IndexOf(manager), $"{manager.GetType().Name} before its dependency {dependency.Name}");
                }

            Assert.True(Engine.RunUntil(() => first.errorCode != null, 600));
            Assert.Equal("10099", first.errorCode);
            Assert.False(first.finishedLoading);
            var popup = UnityEngine.Object.FindObjectOfType<SimpleMessage>();
            Assert.True(popup.gameObject.activeSelf);

            popup.Confirm();
            Assert.True(Engine.RunUntil(() => GameManager.instance != null && GameManager.instance != first, 120));
            Assert.Equal(GameManager.StartupSceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
