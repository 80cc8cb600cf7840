using System.Linq;
using System.Reflection;
using LANNOLIX.PTCS;
using Platform.Sdk.Models.Migration;
using SharedLogicUtils.DataTypes.Consent;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class StartupTests : EngineTest
    {
        // The player started with debug arguments; CommandLineOptionsProvider reads them during the start-up and
        // keeps the timer switches in PlayerPrefs for the match code.
        [Fact]
        public void DebugStartArgumentsAreReadAtStartUpAndTurnTheMatchTimersOff()
        {
            Assert.Contains("initializing CommandLineOptionsProvider", RunPlayer("dotnet", PlayerDll, "120", "TurnOffTimers"));

            Assert.Equal(0, PlayerPrefs.GetInt("prefsActionTimer", 5));
            Assert.Equal(1, PlayerPrefs.GetInt("prefsAutoSelect", 5));
            Assert.Equal(-1, PlayerPrefs.GetInt("prefsMatchTimer", 5));
        }

        // A server environment given at launch is saved as the chosen one, as the debug layover's switch saves it.
        [Fact]
        public void AServerEnvironmentArgumentIsSavedAsTheChosenEnvironment()
        {
            RunPlayer("dotnet", PlayerDll, "120", "serverEnvironment=LOCAL");

            Assert.Equal("LOCAL", PlayerPrefs.GetString("LANNOLIX.Build.ActiveServerEnv", ""));
        }

        // The player started on a machine with no network (a namespace whose only interface is a loopback that is
        // down) stops at the settings manager behind the connection popup, which stays past the loader's 60 s time-out
        // (4000 frames); no later manager starts. With the machine's network up the start goes on (GameManagerStartTests).
        [Fact]
        public void AStartWithNoNetworkHaltsBehindTheConnectionPopup()
        {
            var log = RunPlayer("unshare", "-rn", "dotnet", PlayerDll, "4000").Split('\n').Where(l => l.Contains("GameManager: ") || l.Contains("SimpleMessage: ")).ToList();
            Assert.StartsWith("GameManager: initializing GameSettingsEndpoint", log[^2]);
            Assert.Equal("SimpleMessage: Error | Could not connect to the server. [Retry]", log[^1].Trim());
        }

        private static string PlayerDll => System.IO.Path.Combine(System.AppContext.BaseDirectory, "Player.dll");

        // Runs the command (the player, by itself or under a launcher) in this test's data folder; the player's log.
        private string RunPlayer(params string[] command)
        {
            var start = new System.Diagnostics.ProcessStartInfo(command[0]) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argument in command.Skip(1)) start.ArgumentList.Add(argument);
            start.Environment["GAME_PERSISTENT_DATA"] = DataFolder;
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string log = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return log;
            }
        }

        // The program starts at its splash scene, "Preload", whose EndPreload loads the start-up scene over it,
        // unloads "Preload", fades its transition image out and removes itself with the image; the start-up scene's
        // objects stay, and the start goes on in it.
        [Fact]
        public void TheStartGoesFromTheSplashToTheStartupSceneAndRemovesTheSplash()
        {
            Player.SceneContent.StartGame();
            Engine.Step();
            var splash = Object.FindObjectOfType<EndPreload>();
            var image = splash.transitionImage;
            Assert.Equal(("Preload", 1f), (SceneManager.GetActiveScene().name, image.color.a));
            Assert.Null(GameManager.instance);

            float alpha = 1f;
            Assert.True(Engine.RunUntil(() => { alpha = image.color.a; return !splash; }, 300));
            Assert.Equal(0f, alpha);
            Assert.False(image);
            Assert.False(SceneManager.GetSceneByName("Preload").IsValid());
            Assert.Equal(GameManager.StartupSceneName, SceneManager.GetActiveScene().name);
            var screen = Object.FindObjectOfType<StartupScreenText>();
            Assert.Equal(GameManager.StartupSceneName, screen.gameObject.scene.name);
            Assert.True(GameManager.instance.GetManagersInLoadOrder()[0].isInitialized);
        }

        // The device check takes the check of the player it runs on: the Windows player (as this player
        // plays it) is supported, whatever OS version the machine reports ("Unix 6.x" here would fail the macOS
        // check), so the start goes on with no error header raised.
        [Fact]
        public void DeviceCheckOnTheWindowsPlayerTakesTheWindowsCheck()
        {
            Assert.Equal(RuntimePlatform.WindowsPlayer, Application.platform);
            var manager = new GameObject("Device").AddComponent<SupportedDeviceManager>();
            Assert.True(manager.IsDeviceSupported());
            manager.StartCoroutine(manager.InitializeManager());
            Engine.RunFrames(2);
            Assert.True(manager.isInitialized);
            Assert.False(manager.hasError);
        }

        // AppLaunch goes out at once; later events wait for the telemetry config document; the launch time goes
        // out once the start-up scene is left. A deck-import event, under the default verbosity bar, goes out as the server's
        // telemetry settings ask.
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
            var configManager = StartConfigManager();
            Assert.True(Engine.RunUntil(() => configManager.isInitialized, 300));
            Engine.RunFrames(2);
            Assert.Equal(new[] { "AppLaunch", "early" }, sent.Select(e => e.Name));

            SceneManager.LoadScene("MainMenu_3");
            Engine.RunFrames(2);
            Assert.Equal(new[] { "AppLaunch", "early", "app-launch-time" }, sent.Select(e => e.Name));
            Assert.Equal(true, sent[2].Data["is_first_launch_on_this_changelist"]);

            var noCards = new DeckImportData.ImportedDeckInfo { deckImportState = DeckImportData.ImportedDeckInfo.DeckImportState.NO_CARDS };
            wrapper.manager.Send(new DeckImportEvent(noCards));
            Assert.Equal(("deck-import", "NO_CARDS", "No cards"), (sent[3].Name, sent[3].Data["status"], sent[3].Data["fail_reason"]));
        }

        // From the hub's settings page (opened from the overflow menu), which shows the signed-in player's name: its
        // log-out button asks first, in the start-up's message box kept across scenes; cancel keeps the player signed in,
        // confirm forgets the player and the sign-in, then restarts, and the new start asks the language again and signs the
        // player back in.
        [Fact]
        public void LogOutFromTheHubConfirmsThenRestartsAndSignsInAgain()
        {
            HubNewsRead();
            LocalServer.Instance.Currencies[SharedLogicUtils.source.DataTypes.CurrencyType.Soft] = 4321;
            var login = LoginManager.instance;
            string tokenKey = PTCSUtils.TokenPrefKey + "." + login.loginWebView.clientData.clientId;
            var settings = OpenSettingsPage();
            Assert.Equal(login.loginData.UserData.screen_name, settings.transform.Find("Account/LoggedIn/PlayerName").GetComponent<TMPro.TMP_Text>().text);
            foreach (string answer in new[] { "cancelButton", "confirmButton" })
            {
                Click(ButtonOf(settings, "Account/LoggedIn/LogOut"));
                Assert.True(login.loggedIn);
                Click(Player.SceneContent.MessageButton(OpenMessage(), answer));
                Engine.Step();
            }

            Assert.False(login.loggedIn);
            Assert.False(PlayerPrefs.HasKey(LoginManager.lastPlayer) || PlayerPrefs.HasKey(tokenKey));
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);
            SignInAgain();
            Assert.Equal(("local-player", 4321), (LocalServer.Instance.AccountId, LocalServer.Instance.Currencies[SharedLogicUtils.source.DataTypes.CurrencyType.Soft]));
        }

        // From the hub's settings page: its delete-account button asks in the page's popup; cancel deletes nothing,
        // confirm deletes the account on the server with all it holds; its notice, confirmed, logs out and restarts, and the
        // new start signs in a new account.
        [Fact]
        public void DeletedAccountNoticeRestartsAndSignsInANewAccount()
        {
            HubNewsRead();
            var server = LocalServer.Instance;
            server.Decks["d1"] = new SharedSDKUtils.DeckInfo { id = "d1" };
            server.Currencies[SharedLogicUtils.source.DataTypes.CurrencyType.Soft] = 4321;
            var settings = OpenSettingsPage();
            var popup = settings.GetComponentInChildren<ModalDrawerBuilder>().Drawer;
            foreach (int answer in new[] { 0, 1 })
            {
                Click(ButtonOf(settings, "DeleteAccount/Button"));
                Engine.RunFrames(20);
                Assert.True(popup.IsOpen);
                Assert.Equal("local-player", LocalServer.Instance.AccountId);
                Click(popup.BottomButtons[answer]);
                Engine.RunFrames(20);
                Assert.True(popup.IsClosed);
            }
            Assert.NotEqual("local-player", LocalServer.Instance.AccountId);
            Click(Player.SceneContent.MessageButton(OpenMessage(), "confirmButton"));
            Engine.Step();
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);

            SignInAgain();
            Assert.NotEqual("local-player", LocalServer.Instance.AccountId);
            Assert.False(LocalServer.Instance.Decks.ContainsKey("d1"));
            Assert.Equal(1000, LocalServer.Instance.Currencies[SharedLogicUtils.source.DataTypes.CurrencyType.Soft]);
        }

        private static SimpleMessage OpenMessage() => Assert.Single(UnityEngine.Object.FindObjectsOfType<SimpleMessage>(), m => m.IsOpen);

        // After a restart: the start asks the language (no player is remembered), signs in and reaches the hub.
        private static void SignInAgain()
        {
            int step = 0;
            Assert.True(Engine.RunUntil(() =>
            {
                if (step < 2 && Player.SceneContent.AnswerLanguagePrompt(step)) step++;
                return GameManager.instance && GameManager.instance.finishedLoading;
            }, 5000));
            Assert.Equal(2, step);
            Assert.True(LoginManager.instance.loggedIn);
        }

        // From the start (as GameManagerStartTests runs it, to the hub): in the main menu, a global message pushed by
        // the server reaches NetworkManager through the client handler; a "ReconnectRequest" is published on the game
        // manager's message bus and the main menu scene's restart prompt (its SimpleMessageEventSubscriber's message box)
        // opens; another message type is ignored; confirming the prompt restarts.
        [Fact]
        public void PushedReconnectRequestShowsTheRestartPromptInTheMainMenu()
        {
            StartProgram();
            int step = 0;
            Assert.True(Engine.RunUntil(() =>
            {
                if (step < 2 && Player.SceneContent.AnswerLanguagePrompt(step)) step++;
                return GameManager.instance.finishedLoading;
            }, 5000));
            Engine.Step();
            Assert.Equal(GameManager.GetFallbackMainMenuSceneName(), SceneManager.GetActiveScene().name);
            var prompt = UnityEngine.Object.FindObjectOfType<_Rainier.Scripts.Managers.StartUp.SimpleMessageEventSubscriber>().GetComponentInChildren<SimpleMessage>(true);

            LocalServer.Instance.SendGlobalMessage("MaintenanceNotice");
            Engine.RunFrames(2);
            Assert.False(prompt.IsOpen);
            LocalServer.Instance.SendGlobalMessage("ReconnectRequest");
            Engine.RunFrames(2);
            Assert.True(prompt.IsOpen);

            prompt.Confirm();
            Engine.Step();
            Assert.Equal(GameManager.RestartSceneName, SceneManager.GetActiveScene().name);
        }

        // A signed-in player connected to the server stand-in, as LoginManager and NetworkManager leave the start.
        private static void SignInAndConnect(string consentAge)
        {
            var login = new GameObject("Login").AddComponent<LoginManager>();
            login.loginData = new PTCSUtils.LoginData { UserData = { screen_name = "Ash", consent_age = consentAge }, TokenData = { access_token = "token" } };
            login.loggedIn = true;
            login.loginWebView = login.gameObject.AddComponent<LoginWebView>();
            var telemetry = new GameObject("Telemetry").AddComponent<TelemetryManagerWrapper>();
            telemetry.StartCoroutine(telemetry.InitializeManager());
            var network = new GameObject("Network").AddComponent<NetworkManager>();
            Assert.True(Engine.RunUntil(() => telemetry.isInitialized, 10));
            network.StartCoroutine(network.ConnectClient());
            Assert.True(Engine.RunUntil(() => network.client?.PlatformClient != null, 10));
        }

        // A new player signs the terms, then the analytics choice; both reach the server, the stage is kept for a
        // restart, and an account still to migrate gets the migration prompt. A restart at that stage resumes there.
        [Fact]
        public void ConsentFlowSignsTermsAndAnalyticsThenOffersMigration()
        {
            ConsentFlow.consentDone = false;
            Consent.SetConsentAsync(new[] { "privacy_policy", "terms_of_use", "analytics_full", "analytics_partial" }
                .Select(id => new ConsentData { contractId = id }).ToList(), null).Wait();
            LocalServer.Instance.MigrationStatus = TCGOMigrationStatus.MIGRATION_NOT_STARTED;
            SignInAndConnect("over");

            var go = new GameObject("ConsentFlow");
            go.SetActive(false);
            var flow = go.AddComponent<ConsentFlow>();
            var groups = new MenuGroup[4];
            for (int i = 0; i < 4; i++)
            {
                var g = new GameObject("Step" + i);
                g.transform.SetParent(go.transform);
                g.AddComponent<RectTransform>();
                g.AddComponent<CanvasGroup>();
                g.AddComponent<MenuGroupAnimation>();
                groups[i] = g.AddComponent<MenuGroup>();
            }
            var background = new GameObject("Background");
            background.AddComponent<RectTransform>();
            var fade = background.AddComponent<CustomAnimation>();
            fade.animationCurve = new AnimationCurve();
            Set(flow, "background", fade);
            Set(flow, "canvasGroup", go.AddComponent<CanvasGroup>());
            var privacy = new GameObject("Privacy").AddComponent<UnityEngine.UI.Toggle>();
            var tos = new GameObject("Tos").AddComponent<UnityEngine.UI.Toggle>();
            var tosConfirm = new GameObject("TosConfirm").AddComponent<UnityEngine.UI.Button>();
            Set(flow, "privacy", privacy);
            Set(flow, "tos", tos);
            Set(flow, "tosConfirm", tosConfirm);
            foreach (string button in new[] { "acceptAnalytics", "denyAnalytics", "migrate" })
                Set(flow, button, new GameObject(button).AddComponent<UnityEngine.UI.Button>());
            go.SetActive(true);
            Engine.RunFrames(3);
            Assert.Equal(new[] { true, false, false, false }, groups.Select(g => g.IsOpen));

            privacy.isOn = true;
            Assert.False(tosConfirm.interactable);
            tos.isOn = true;
            Assert.True(tosConfirm.interactable);
            flow.AcceptTos();
            Engine.RunFrames(2);
            Assert.Equal(1, PlayerPrefs.GetInt("STARTUP_Ash"));
            Assert.Equal(new[] { false, true, false, false }, groups.Select(g => g.IsOpen));

            flow.AcceptAnalyicsAll();
            Engine.RunFrames(3);
            var signed = Consent.GetConsentAsync(null).Result.Where(c => c.signed).Select(c => c.contractId).OrderBy(id => id);
            Assert.Equal(new[] { "analytics_full", "privacy_policy", "terms_of_use" }, signed);
            Assert.Equal(2, PlayerPrefs.GetInt("STARTUP_Ash"));
            Assert.Equal(new[] { false, false, true, false }, groups.Select(g => g.IsOpen));
            Assert.False(ConsentFlow.consentDone);

            var again = Object.Instantiate(go);
            Engine.RunFrames(3);
            Assert.True(again.GetComponentsInChildren<MenuGroup>(true)[2].IsOpen);
        }
    }
}
