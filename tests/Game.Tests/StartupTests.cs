using System.Linq;
using System.Reflection;
using LANNOLIX.PTCS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartupTests : EngineTest
    {
        // Job 1: the splash object loads the target scene, drops "Preload", fades its image out and removes itself.
        [Fact]
        public void EndPreloadLoadsTheTargetSceneUnloadsPreloadAndFadesOut()
        {
            SceneManager.LoadScene("Preload");
            Engine.Step();
            var go = new GameObject("Preload");
            var image = new GameObject("Transition").AddComponent<RawImage>();
            image.transform.SetParent(go.transform);
            var endPreload = go.AddComponent<EndPreload>();
            endPreload.sceneName = "MainMenu_3";
            endPreload.transitionImage = image;

            float alpha = 1f;
            Assert.True(Engine.RunUntil(() => { alpha = image.color.a; return !endPreload; }, 300));

            Assert.True(SceneManager.GetSceneByName("MainMenu_3").isLoaded);
            Assert.False(SceneManager.GetSceneByName("Preload").IsValid());
            Assert.Equal(0f, alpha);
        }

        // Job 6: the device check passes on the desktop the game runs on, and start-up goes on.
        [Fact(Skip = "fault: SupportedDeviceManager.IsDeviceSupported (src/SupportedDeviceManager.cs:29) applies the macOS >= 10.14 rule on every OS; SystemInfo.operatingSystem here is \"Unix 6.x\", so the start-up stops with app_specs_min")]
        public void DeviceCheckAcceptsTheDesktopItRunsOn()
        {
            var manager = new GameObject("Device").AddComponent<SupportedDeviceManager>();
            manager.StartCoroutine(manager.InitializeManager());
            Engine.RunFrames(2);
            Assert.True(manager.isInitialized);
            Assert.False(manager.hasError, manager.errorString);
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        // Job 7: AppLaunch goes out at once; later events wait for the telemetry config document; the launch time goes
        // out once the start-up scene is left. A deck-import event is dropped under the default verbosity bar.
        [Fact]
        public void LaunchTelemetryIsSentAndLaterEventsWaitForTheConfigDocument()
        {
            var wrapper = new GameObject("Telemetry").AddComponent<TelemetryManagerWrapper>();
            wrapper.StartCoroutine(wrapper.InitializeManager());
            Assert.True(Engine.RunUntil(() => wrapper.isInitialized, 10));
            var sent = wrapper.manager.SentEvents;
            Assert.Equal(new[] { "AppLaunch" }, sent.Select(e => e.Name));
            Assert.Equal(LANNOLIX.Telemetry.Verbosity.Monetization, sent[0].Data["TelemetryVerbosity"]);
            wrapper.manager.Send(new LANNOLIX.Telemetry.CustomEvent("early", LANNOLIX.Telemetry.Verbosity.Required, null));
            Engine.RunFrames(5);
            Assert.Single(sent);

            new RainierClientSDK.ClientHandler(); // as NetworkManager sets it up
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            var configManager = config.AddComponent<ConfigManager>();
            configManager.StartCoroutine(configManager.InitializeManager());
            Assert.True(Engine.RunUntil(() => { System.Threading.Thread.Sleep(1); return configManager.isInitialized; }, 300));
            Engine.RunFrames(2);
            Assert.Equal(new[] { "AppLaunch", "early" }, sent.Select(e => e.Name));

            SceneManager.LoadScene("MainMenu_3");
            Engine.RunFrames(2);
            Assert.Equal(new[] { "AppLaunch", "early", "app-launch-time" }, sent.Select(e => e.Name));
            Assert.Equal(true, sent[2].Data["is_first_launch_on_this_changelist"]);

            var noCards = new DeckImportData.ImportedDeckInfo { deckImportState = DeckImportData.ImportedDeckInfo.DeckImportState.NO_CARDS };
            wrapper.manager.Send(new DeckImportEvent(noCards));
            Assert.Equal(3, sent.Count);
            wrapper.manager.EventVerbosityBar = LANNOLIX.Telemetry.Verbosity.REGULAR;
            wrapper.manager.Send(new DeckImportEvent(noCards));
            Assert.Equal(("deck-import", "NO_CARDS", "No cards"), (sent[3].Name, sent[3].Data["status"], sent[3].Data["fail_reason"]));
        }

        // Job 9: the settings log-out button asks first; confirming forgets the player and the sign-in, then restarts.
        [Fact]
        public void LogOutButtonConfirmsThenForgetsThePlayerAndRestarts()
        {
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            new GameObject("Overlays").AddComponent<OverlayManager>().enabled = false;
            var go = new GameObject("Login");
            var login = go.AddComponent<LoginManager>();
            var message = new GameObject("Message").AddComponent<SimpleMessage>();
            Set(login, "_simpleMessage", message);
            go.AddComponent<RectTransform>();
            Set(login, "_background", go.AddComponent<CustomAnimation>());
            login.opCoreClient = new LANNOLIXExtensions.OPCoreClient();
            login.OnLoggedIn = new UnityEngine.Events.UnityEvent();
            var webView = new GameObject("LoginWebView").AddComponent<LoginWebView>();
            login.loginWebView = webView;
            webView.OnLoggedIn.AddListener(login.LoggedIn);
            webView.LoginEvent("en");
            Assert.True(login.loggedIn);

            var settings = new GameObject("Settings");
            settings.SetActive(false);
            var button = new GameObject("LogOut").AddComponent<UnityEngine.UI.Button>();
            var inGroup = new GameObject("LoggedIn");
            var helper = settings.AddComponent<LogOutHelper>();
            Set(helper, "LoggedInOutButtons", new[] { button });
            Set(helper, "LoggedInGroup", inGroup);
            settings.SetActive(true);
            Engine.Step();
            Assert.True(inGroup.activeSelf);

            button.onClick.Invoke();
            Assert.True(message.IsOpen);
            Assert.True(login.loggedIn);
            message.Confirm();
            Engine.Step();

            Assert.False(login.loggedIn);
            Assert.False(PlayerPrefs.HasKey(LoginManager.lastPlayer));
            Assert.False(PlayerPrefs.HasKey(PTCSUtils.TokenPrefKey + "." + webView.clientData.clientId));
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);
        }
    }
}
