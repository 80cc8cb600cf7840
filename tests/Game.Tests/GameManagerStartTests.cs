using System;
using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class GameManagerStartTests : EngineTest
    {
        // The start runs through the real managers in dependency order: the language prompt (English
        // picked, its confirmation cancelled once, then picked again and continued, each with a click), sign-in and the
        // connection to the server stand-in, then every other manager, and loads the main menu scene, whose hub shows its
        // first screen.
        [Fact]
        public void StartSignsInAndConnectsInDependencyOrderAndReachesTheHub()
        {
            var first = StartProgram();

            var order = first.GetManagersInLoadOrder();
            foreach (var manager in order)
                foreach (var dependency in manager.Dependencies ?? new List<Type>())
                {
                    int at = order.FindIndex(m => dependency.IsInstanceOfType(m));
                    Assert.True(at < order.IndexOf(manager), $"{manager.GetType().Name} before its dependency {dependency.Name}");
                }

            Assert.True(Engine.RunUntil(() => GameObject.Find(SceneContent.LanguageButtonName), 600));
            var english = GameObject.Find(SceneContent.LanguageButtonName).GetComponent<UnityEngine.UI.Button>();
            Click(english);
            var prompt = OpenMessage();
            var (confirm, cancel) = (SceneContent.MessageButton(prompt, "confirmButton"), SceneContent.MessageButton(prompt, "cancelButton"));
            Assert.Equal("Continue", confirm.GetComponentInChildren<TMPro.TMP_Text>().text);
            Click(cancel);
            Engine.RunFrames(30);
            Assert.False(prompt.IsOpen || LoginManager.instance.hasPlayerSelectedLanguage || LoginManager.instance.loggedIn);
            Click(english);
            Click(confirm);
            Assert.True(Engine.RunUntil(() => first.finishedLoading || first.errorCode != null, 5000));
            Assert.Null(first.errorCode);
            Assert.Equal("en", LANNOLIX.Localization.LocalizationManager.Instance.GetCurrentLanguage());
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
            // profile's avatar view parts registered with the avatar manager, so leaving the profile resets its camera.
            var initialized = typeof(HUBGroupController).GetField("_isInitialized", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var screens = menu.GetComponentsInChildren<HUBScreenController>();
            Assert.Contains(menu.leagueTowerController, screens);
            Assert.All(screens, s => Assert.True((bool)initialized.GetValue(s), s.name));
            Assert.NotNull(AvatarManager.instance.GetAvatarViewParts());
            AvatarManager.instance.ResetProfileItemsForClose();
        }

        // Debug login (CleDebugLogin): a skipped login signs in the player through the sign-in stand-in without
        // the language prompt, and the start reaches the main menu.
        [Fact]
        public void SkippedDebugLoginSignsInWithoutThePromptAndReachesTheMainMenu()
        {
            var first = StartProgram();
            first.GetComponentInChildren<LoginManager>(true).SkipDebug();
            Assert.True(Engine.RunUntil(() => first.finishedLoading || first.errorCode != null, 5000));
            Assert.Null(first.errorCode);
            Assert.Equal("LocalPlayer", LoginManager.instance.loginData.UserData.screen_name);
            Assert.False(SceneContent.AnswerLanguagePrompt(0));
            Engine.Step();
            Assert.Equal(GameManager.GetFallbackMainMenuSceneName(), SceneManager.GetActiveScene().name);
        }

        // A start whose settings address answers nothing stops at the startup screen's error popup, whose one
        // button reads "Retry"; the start goes no further. Once the settings are there, Retry (clicked) restarts from the
        // start-up scene, and the new start gets past the settings to the language prompt.
        [Fact]
        public void AStartStoppedByABadSettingsAddressShowsRetryWhichRestartsIt()
        {
            var settings = GameSettingsEndpointSettings.instance;
            string host = System.IO.Path.Combine(DataFolder, "settings-host");
            settings.configPathOverride = new Uri(host).AbsoluteUri + "/";
            try
            {
                var first = StartProgram();
                Assert.True(Engine.RunUntil(() => first.errorCode != null, 600));
                Assert.Equal(nameof(GameSettingsEndpoint), first.errorCode);
                var popup = OpenMessage();
                var retry = SceneContent.MessageButton(popup, "confirmButton");
                Assert.Equal("Retry", retry.GetComponentInChildren<TMPro.TMP_Text>().text);
                Assert.False(SceneContent.MessageButton(popup, "cancelButton").IsActive());
                Engine.RunFrames(200);
                Assert.False(first.finishedLoading || SceneContent.AnswerLanguagePrompt(0));

                string version = LANNOLIX.Build.GameVersionInfo.instance.appDisplayVersion;
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(host, version));
                System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets/content/rainier/GameSettings", version, "GameSettings.json"), System.IO.Path.Combine(host, version, "GameSettings.json"));
                Click(retry);
                Assert.True(Engine.RunUntil(() => GameManager.instance && GameManager.instance != first, 120));
                Assert.Equal(GameManager.StartupSceneName, SceneManager.GetActiveScene().name);
                Assert.True(Engine.RunUntil(() => SceneContent.AnswerLanguagePrompt(0), 600));
                Assert.Null(GameManager.instance.errorCode);
            }
            finally
            {
                settings.configPathOverride = "";
            }
        }

        // A forced update (the settings' "forceupdate", with a store link) stops the start at its prompt, which waits
        // for the player past the loader's 60 s time-out; its Update button (clicked) opens the store link and the prompt
        // stays, the start going no further.
        [Fact]
        public void AForcedUpdatePromptWaitsForThePlayerAndOpensTheStoreLink()
        {
            var settings = GameSettingsEndpointSettings.instance;
            string version = LANNOLIX.Build.GameVersionInfo.instance.appDisplayVersion, host = System.IO.Path.Combine(DataFolder, "settings-host");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(host, version));
            string shipped = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets/content/rainier/GameSettings", version, "GameSettings.json"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(host, version, "GameSettings.json"), shipped.Replace("\"forceupdate\": \"false\"", "\"forceupdate\": \"true\", \"storelink\": \"https://store.example/game\""));
            settings.configPathOverride = new Uri(host).AbsoluteUri + "/";
            var opened = new HashSet<string>();
            Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Application.OpenURL: ")) opened.Add(text); };
            try
            {
                var first = StartProgram();
                Assert.True(Engine.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<SimpleMessage>(), m => m.IsOpen), 600));
                Engine.RunFrames(3700);
                var prompt = OpenMessage();
                var update = SceneContent.MessageButton(prompt, "confirmButton");
                Assert.Equal(("Update", null), (update.GetComponentInChildren<TMPro.TMP_Text>().text, first.errorCode));
                Assert.Empty(opened);
                Click(update);
                Engine.RunFrames(200);
                Assert.Equal(new[] { "Application.OpenURL: https://store.example/game" }, opened);
                Assert.True(prompt.IsOpen);
                Assert.False(first.finishedLoading || first.errorCode != null || SceneContent.AnswerLanguagePrompt(0));
            }
            finally
            {
                settings.configPathOverride = "";
            }
        }

        private static SimpleMessage OpenMessage() => Assert.Single(UnityEngine.Object.FindObjectsOfType<SimpleMessage>(), m => m.IsOpen);
    }
}
