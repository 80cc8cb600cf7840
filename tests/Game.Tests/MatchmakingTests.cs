using System.Linq;
using LANNOLIX.PTCS;
using MatchLogic;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Matchmaking and the legacy lobby front end.
    public class MatchmakingTests : EngineTest
    {
        // Private lobby, by clicks and keys: a player who keeps the legacy settings on (a saved preference) types a
        // lobby code into the settings page's match settings, which keep letters and digits, upper-cased; Play then queues
        // with the code and the server pairs a private match.
        [Fact]
        public void LobbyCodeTypedInTheSettingsQueuesAPrivateMatch()
        {
            PlayerPrefs.SetInt("Rainier::HubOverflowMenuController.ShowLegacySettings", 1);
            var hub = HubNewsRead();
            var menu = OpenOverflowMenu();
            Click(ButtonOf(menu, "Settings"));
            Engine.RunFrames(20);
            var page = OverlayManager.instance.currentOverlay;
            var field = page.GetComponentInChildren<TMP_InputField>();
            Type(field, "ab-1 2é");
            Assert.Equal("AB12", field.text);
            Click(ButtonOf(page, "Back"));
            Click(ButtonOf(menu, "Close"));
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.currentOverlay == null, 60));

            Click(PlayButton(hub));
            var overlay = OverlayManager.instance.matchmakingOverlay;
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.IsCurrentOverlay(overlay), 30));
            Assert.Equal((GameplayType.Private, "AB12"), (NetworkMatchController.gameplayType, NetworkMatchController.lobbyCode));
            Assert.True(Engine.RunUntil(() => StandInServer.LocalServer.Instance.Matches.Lookup.Count > 0, 600));
            Assert.Equal("Private", StandInServer.LocalServer.Instance.Matches.Lookup.Values.Single().matchDetails.gameplayType);
        }

        // Casual, by clicks: the play screen's casual tab switches to casual play and, the first time, opens the
        // casual info popup, which its close button closes; Play then queues a casual match.
        [Fact]
        public void CasualTabQueuesACasualMatchAfterItsPopupCloses()
        {
            var hub = HubNewsRead();
            var modes = Object.FindObjectOfType<HUBGameModeController>();
            Click(modes.GetComponentsInChildren<PageDragTab>().Single(t => t.name == "options_Casual").MyToggle);
            Engine.RunFrames(30);
            var popup = Assert.IsType<CasualModeInfoPopup>(OverlayManager.instance.currentOverlay);
            Assert.Equal("casual_welcome_standard", popup.headerText.GetComponent<TMP_Text>().text);
            Click(popup.transform.Find("Close").GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.currentOverlay == null && !popup.gameObject.activeSelf, 60));

            Click(PlayButton(hub));
            Assert.True(Engine.RunUntil(() => StandInServer.LocalServer.Instance.Matches.Lookup.Count > 0, 600));
            Assert.Equal("Casual", StandInServer.LocalServer.Instance.Matches.Lookup.Values.Single().matchDetails.gameplayType);
        }

        // The legacy name entry restores the saved name and server addresses, shows the address fields only for
        // the custom server choice, and Confirm starts the connecting animation.
        [Fact]
        public void NameEntryRestoresSavedAddressesAndConfirmStartsConnecting()
        {
            PlayerPrefs.SetString("playerName", "Ash");
            PlayerPrefs.SetInt("restDropdown", 1);
            PlayerPrefs.SetString("restAddr", "http://localhost:8080");
            PlayerPrefs.SetString("wsAddr", "ws://localhost:8081");
            new GameObject("FrontEnd").AddComponent<Animator>().gameObject.AddComponent<FrontEndMenuManager>();
            var loading = new GameObject("Loading").AddComponent<Animator>();
            loading.gameObject.AddComponent<FrontEndLoadingAnimManager>();
            var go = new GameObject("NameEntry");
            go.SetActive(false);
            var animator = go.AddComponent<Animator>();
            var entry = go.AddComponent<NameEntryConfirmButtonActions>();
            entry.inputText = new GameObject("Name").AddComponent<TMP_InputField>();
            entry.restDropdown = new GameObject("Rest").AddComponent<TMP_Dropdown>();
            entry.restDropdown.AddOptions(new System.Collections.Generic.List<string> { "Local", "Custom" });
            entry.restAddressText = new GameObject("RestAddr").AddComponent<TMP_InputField>();
            entry.wsAddressText = new GameObject("WsAddr").AddComponent<TMP_InputField>();
            go.SetActive(true);
            Engine.Step();

            Assert.Equal(("Ash", 1, "http://localhost:8080", "ws://localhost:8081"),
                (entry.inputText.text, entry.restDropdown.value, entry.restAddressText.text, entry.wsAddressText.text));
            entry.OnDropDownChange();
            Assert.True(entry.restAddressText.gameObject.activeSelf && entry.wsAddressText.gameObject.activeSelf);
            entry.restDropdown.value = 0;
            entry.OnDropDownChange();
            Assert.False(entry.restAddressText.gameObject.activeSelf || entry.wsAddressText.gameObject.activeSelf);

            entry.Confirm();
            Engine.RunFrames(2);
            Assert.True(animator.GetBool("Disabled"));
            Assert.True(loading.GetBool("LoadStart"));
        }

        // From a returning player's hub, a match found as the hub's Play button asks for it: the versus scene loads
        // over the hub, shows both players' names once the opponent avatar is loaded, and its group's Animator, running
        // its controller, plays the intro into the idle state the screen waits for before it closes the matchmaking
        // overlay; once both avatars' intro poses are done the screen starts the match, which unloads the versus scene,
        // loads the Match scene and starts the game in it.
        [Fact]
        public void VersusScreenShowsBothPlayersThenStartsTheMatchInTheMatchScene()
        {
            StandInServer.LocalServer.Instance.ReadNews.Add("news_1");
            Click(PlayButton(Hub()));
            var overlays = OverlayManager.instance;

            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<VersusScreenController>() != null, 300));
            var versus = Object.FindObjectOfType<VersusScreenController>();
            Assert.Equal("VersusScreenGroup_L", versus.gameObject.scene.name);
            var animator = versus.GetComponent<Animator>();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("CanvasGroupOn"));
            Assert.True(Engine.RunUntil(() => versus.transform.Find("VersusScreen").gameObject.activeSelf, 60));
            var names = versus.GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal(("LocalPlayer", "Bot"), (names[0].text, names[1].text));
            Assert.True(overlays.IsCurrentOverlay(overlays.matchmakingOverlay));
            Assert.True(Engine.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("CanvasGroupOn_Idle"), 120));
            Engine.Step();
            Assert.False(overlays.IsCurrentOverlay(overlays.matchmakingOverlay));

            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Match_Landscape", 120));
            Assert.False(versus);
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("VersusScreenGroup_L").isLoaded);
            // Once the fade is over the scene's MatchManager starts the game: its network parser is on, in the landscape match.
            Assert.True(Engine.RunUntil(() => MatchManager.instance.network.enabled, 60));
            Assert.True(MatchManager.instance.IsLandscapeMatch);

            // The landscape match confirms with the generic popup: the in-match settings' concede asks with both its
            // buttons; "never mind" keeps the match, "I give up" concedes it and the match scene is left.
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            var settings = new GameObject("BattleSettings").AddComponent<BattleSettings>();
            var match = StandInServer.LocalServer.Instance.Matches.Lookup[NetworkMatchController.currentMatchID];
            foreach (int answer in new[] { 0, 1 })
            {
                settings.OnClickConcede();
                Engine.RunFrames(20);
                Assert.True(popup.IsOpen);
                Assert.Equal(new[] { "never_mind", "i_give_up" }, popup.BottomButtons.Select(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
                Assert.Equal("concede_message", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TMP_Text>().text);
                Click(popup.BottomButtons[answer]);
                Engine.RunFrames(20);
                Assert.True(popup.IsClosed);
                Assert.True(answer == 1 || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Match_Landscape");
            }
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Match_Landscape", 600, 0.05f));
            Assert.Equal(RainierClientSDK.MatchInfo.MatchState.Ended, match.matchState);
        }

        // The hub's Play button, as a returning player (the news read) finds it.
        private static UnityEngine.UI.Button PlayButton(MainMenuController hub) =>
            (UnityEngine.UI.Button)typeof(HUBRankedController).GetField("playButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hub.rankedController);

        // From a returning player's hub, by clicks: Play opens the matchmaking overlay, which shows a tip while the
        // player waits in the queue for an opponent; its cancel leaves the queue and the server's answer closes it.
        [Fact]
        public void PlayQueuesWithATipShownAndACancelLeavesTheQueue()
        {
            StandInServer.LocalServer.Instance.ReadNews.Add("news_1");
            var hub = Hub();
            var overlay = OverlayManager.instance.matchmakingOverlay;
            Click(PlayButton(hub));
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.IsCurrentOverlay(overlay) && NetworkMatchController.inMatchQueue, 30));
            Assert.Equal("matchmaking_tip_", overlay.transform.Find("Tip").GetComponent<TMP_Text>().text[..^1]);
            Engine.RunFrames(60);
            Assert.True(NetworkMatchController.inMatchQueue);

            Click(overlay.transform.Find("Cancel").GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => !OverlayManager.instance.IsCurrentOverlay(overlay), 10));
            Assert.False(NetworkMatchController.inMatchQueue);
            Engine.RunFrames(300);
            Assert.Null(NetworkMatchController.currentMatchInfo);
        }

        // Refused: the active deck lacks a card (59 of 60), so Play asks with the popup's two buttons: cancel
        // closes it and nothing is queued; "go to decks" opens the hub's deck list through the top bar.
        [Fact]
        public void PlayWithAnInvalidDeckOffersCancelOrTheDecks()
        {
            var cards = StandInServer.LocalServer.Instance.Decks["starter-deck"].cards;
            cards[cards.Keys.First()]--;
            StandInServer.LocalServer.Instance.ReadNews.Add("news_1");
            var hub = Hub();
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            Click(PlayButton(hub));
            Engine.RunFrames(20);
            Assert.True(popup.IsOpen);
            Assert.Equal(new[] { "global_cancel", "go_to_decks" }, popup.BottomButtons.Select(b => b.gameObject.activeInHierarchy ? b.GetComponentInChildren<TMP_Text>().text : null));
            Assert.Equal("home_deck_nolongervalid_standard", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TMP_Text>().text);
            Click(popup.BottomButtons[0]);
            Engine.RunFrames(20);
            Assert.True(popup.IsClosed);
            Assert.False(NetworkMatchController.inMatchQueue);

            Click(PlayButton(hub));
            Engine.RunFrames(20);
            Assert.True(popup.IsOpen);
            Click(popup.BottomButtons[1]);
            Assert.True(Engine.RunUntil(() => popup.IsClosed && hub.navigation.currentScreen == hub.deckSelectController, 60));
            Assert.False(NetworkMatchController.inMatchQueue);
        }

        // The hub as the start-up leaves it: the player signed in and connected, the configs, card database, inventory
        // and deck rules loaded.
        internal static void StartHub()
        {
            var login = new GameObject("Login").AddComponent<LoginManager>();
            login.loginData = new PTCSUtils.LoginData { UserData = { screen_name = "Ash", consent_age = "over" }, TokenData = { access_token = "token" } };
            login.loggedIn = true;
            login.loginWebView = login.gameObject.AddComponent<LoginWebView>();
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            new GameObject("GameManager").AddComponent<GameManager>().enabled = false;
            void Start(ManagerBase manager)
            {
                manager.StartCoroutine(manager.InitializeManager());
                Assert.True(Engine.RunUntil(() => manager.isInitialized, 3000), manager.GetType().Name);
            }
            Start(new GameObject("Telemetry").AddComponent<TelemetryManagerWrapper>());
            var network = new GameObject("Network").AddComponent<NetworkManager>();
            network.StartCoroutine(network.ConnectClient());
            Assert.True(Engine.RunUntil(() => network.client?.PlatformClient != null, 10));
            var config = new GameObject("Config");
            config.AddComponent<LocalConfigManager>();
            Start(config.AddComponent<ConfigManager>());
            Start(new GameObject("CardDatabase").AddComponent<CardDatabaseManager>());
            new GameObject("CommandLine").AddComponent<LANNOLIX.Rainier.Client3rdParty.Core.CommandLineOptionsProvider>();
            Start(new GameObject("PlayerInventory").AddComponent<PlayerInventoryManager>());
            Start(new GameObject("DeckValidation").AddComponent<DeckValidationManager>());
        }

        public override void Dispose()
        {
            Rainier.Deck.DeckValidation.DeckValidationUtils.ClearCache();
            NetworkMatchController.Clear();
            base.Dispose();
        }

        // Up to NetworkMatchController.StartOfflineMatch (its LoadOfflineMatchScene needs the hub's avatar
        // controllers): the deck panel's test button checks the selected deck, shows the loading blocker, sets the player
        // up for the offline AI with that deck, switches offline and joins a TEST match; OnMatchCreated loads the opponent
        // avatar, then the blocker is hidden.
        [Fact]
        public void TestDeckButtonStartsAnOfflineTestMatchWithTheSelectedDeck()
        {
            StartHub();
            NetworkMatchController.playerDetails = null;
            var music = new GameObject("Music").AddComponent<GlobalAudioCollection>();
            music.globalMusic = music.gameObject.AddComponent<AudioControlHook>();
            new GameObject("Avatars").AddComponent<AvatarManager>();
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.matchmakingOverlay = new GameObject("Matchmaking").AddComponent<MatchmakingOverlay>();
            Set(overlays.matchmakingOverlay, "cancelButton", new GameObject("Cancel"));
            var blocker = new GameObject("ClickBlocker").AddComponent<ClickBlocker>();
            Set(blocker, "_backgroundImage", new GameObject("Background"));
            blocker.gameObject.SetActive(false);
            new GameObject("Rainier").AddComponent<RainierManager>().popupBlocker = blocker;

            var decks = new System.Collections.Generic.Dictionary<string, SharedSDKUtils.DeckInfo>();
            RainierClientSDK.Inventory.InventoryService.deck.GetCachedCollections(ref decks);
            var deck = decks["starter-deck"];
            var screen = new GameObject("DeckSelect").AddComponent<HUBDeckSelectController>();
            var panelObject = new GameObject("DeckPanel");
            panelObject.SetActive(false);
            var panel = panelObject.AddComponent<DeckPanel_L>();
            panel.deckSelectController = screen;
            panel.testDeckButton = new GameObject("TestDeck").AddComponent<UnityEngine.UI.Button>();
            panelObject.SetActive(true);
            Set(screen, "deckPanel", panel);
            panel.UpdatePanelWithDeckInfo(deck);
            Engine.Step();

            Click(panel.testDeckButton);
            Engine.Step();
            Assert.True(blocker.gameObject.activeSelf);
            Assert.Equal(ClickBlocker.Style.PROGRESS_INDETERMINANT, blocker.style);
            var player = StandInServer.LocalServer.Instance.Matches.OfflineSetup.player;
            Assert.Equal((MatchLogic.GameplayType.TEST, "starter-deck", true, false), (player.gameplayType, player.deckInfo.id, player.useAutoSelect, player.useMatchTimer));

            Assert.True(Engine.RunUntil(() => NetworkMatchController.playerDetails != null, 30));
            Assert.True(NetworkManager.instance.offline);
            Assert.True(NetworkManager.instance.client.useOffline);
            var match = StandInServer.LocalServer.Instance.Matches.Lookup[NetworkMatchController.currentMatchID];
            Assert.Equal(("TEST", "starter-deck"), (match.matchDetails.gameplayType, NetworkMatchController.playerDetails[0].deckInfo.id));
            Assert.True(Engine.RunUntil(() => !blocker.gameObject.activeSelf, 30));
        }

    }
}
