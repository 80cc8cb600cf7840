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
        // sign-in and the connection to the server stand-in, then every other manager, and loads the main menu scene,
        // whose hub shows its first screen; a language change restarts into the hub in that language.
        [Fact]
        public void StartSignsInAndConnectsInDependencyOrderAndReachesTheHub()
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

            // The hub comes up at its first screen, the play screen, and the start-up managers are kept.
            Assert.True(Engine.RunUntil(() => RainierManager.instance._mainMenuController is MainMenuController hub && hub.isInitialized, 60));
            var menu = RainierManager.instance._mainMenuController;
            Assert.IsType<MainMenuNavigation_L>(menu.navigation);
            Assert.Same(menu.playScreenController, menu.navigation.currentScreen);
            Assert.Same(first, GameManager.instance);
            // Every hub screen is a part of the scene, which the hub's Start initialized (the league tower among them); the
            // profile's avatar view parts registered with the avatar manager (job 20), so leaving the profile resets its camera.
            var initialized = typeof(HUBGroupController).GetField("_isInitialized", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var screens = menu.GetComponentsInChildren<HUBScreenController>();
            Assert.Contains(menu.leagueTowerController, screens);
            Assert.All(screens, s => Assert.True((bool)initialized.GetValue(s), s.name));
            Assert.NotNull(AvatarManager.instance.GetAvatarViewParts());
            AvatarManager.instance.ResetProfileItemsForClose();

            // Job 61: a language change (as the settings' language list confirms it) restarts the start, which reaches
            // the hub again in the new language, with its own asset manifest and tables.
            SceneBuilding.SettleHub();
            LANNOLIX.Localization.LocalizationManager.Instance.localizationSettings.ChangeLanguage("fr");
            first.RestartProject();
            Assert.True(Engine.RunUntil(() => GameManager.instance is GameManager second && second != first && (second.finishedLoading || second.errorCode != null), 5000));
            Assert.Null(GameManager.instance.errorCode);
            Assert.True(Engine.RunUntil(() => RainierManager.instance._mainMenuController is MainMenuController hub && hub && hub.isInitialized && hub.navigation.currentScreen, 60));
            Assert.Equal("Continuer", LANNOLIX.Localization.LocalizationManager.Instance.GetString("global_continue"));
            Assert.Equal("Réessayer", GameManager.instance.startupScreenText._startupLoc.GetString("global_retry"));
        }

        // Job 3, debug login (CleDebugLogin): a skipped login signs in the player through the sign-in stand-in without
        // the language prompt, and the start reaches the main menu.
        [Fact]
        public void SkippedDebugLoginSignsInWithoutThePromptAndReachesTheMainMenu()
        {
            SceneContent.StartGame();
            Engine.Step();
            var first = GameManager.instance;
            first.GetComponentInChildren<LoginManager>(true).SkipDebug();
            Assert.True(Engine.RunUntil(() => first.finishedLoading || first.errorCode != null, 5000));
            Assert.Null(first.errorCode);
            Assert.Equal("LocalPlayer", LoginManager.instance.loginData.UserData.screen_name);
            Assert.False(SceneContent.AnswerLanguagePrompt(0));
            Engine.Step();
            Assert.Equal(GameManager.GetFallbackMainMenuSceneName(), SceneManager.GetActiveScene().name);
        }

        // An exception logged while loading (RainierLogHandler's 10099) stops the start at the startup screen's error
        // popup, whose retry button reads "Retry" and restarts from the start-up scene.
        [Fact]
        public void AnExceptionWhileLoadingStopsTheStartAndRetryRestartsFromTheStartupScene()
        {
            SceneContent.StartGame();
            Engine.Step();
            var first = GameManager.instance;
            var shown = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (text, stack, type) => shown.Add(text);
            Debug.LogException(new InvalidOperationException("broken asset"));
            Assert.Equal("10099", first.errorCode);
            Assert.Contains(shown, text => text.StartsWith("SimpleMessage: ") && text.EndsWith("[Retry]"));
            var popup = Array.Find(UnityEngine.Object.FindObjectsOfType<SimpleMessage>(), m => m.IsOpen);
            Assert.NotNull(popup);
            Engine.RunFrames(200);
            Assert.False(first.finishedLoading);

            popup.Confirm();
            Assert.True(Engine.RunUntil(() => GameManager.instance != null && GameManager.instance != first, 120));
            Assert.Equal(GameManager.StartupSceneName, SceneManager.GetActiveScene().name);
        }
    }
}
