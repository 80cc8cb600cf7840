using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using LANNOLIX.Localization;
using LANNOLIX.PTCS;
using LANNOLIX.UI.Screens.ShopScreen;
using MatchLogic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using Platform.Sdk.Models.Inbox;
using SharedLogicUtils.source.DataTypes.Inbox;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.PlayerStats;
using SharedLogicUtils.source.DataTypes.Analytics;
using RainierClientSDK.Inventory;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.Quest.Responses;
using StandInServer;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    public class HubTests : EngineTest
    {
        // From a returning player's hub, by clicks: the top bar's nav buttons open the decks, social (the profile
        // in landscape), shop and league tower screens, each screen's OnActivate run (the deck list shows the server's
        // decks); a click while a switch still runs is dropped; the nav bar shows its back arrow from two screens deep,
        // which goes back a screen, and home (the play button) returns to the play screen. Nothing is logged as an error.
        [Fact]
        public void TopBarOpensTheHubScreensAndBackAndHomeWalkTheTrail()
        {
            var server = LocalServer.Instance;
            server.ReadNews.Add("news_1");
            server.Decks["fire"] = new SharedSDKUtils.DeckInfo { id = "fire", collectionID = "fire", deckName = "Fire Deck", cards = server.Decks["starter-deck"].cards, valid = true };
            var hub = Hub();
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
            var nav = hub.navigation;
            var buttons = hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().ToDictionary(b => b.navDestination, b => b.navButton);
            var activated = new List<HUBScreenController>();
            foreach (var screen in buttons.Keys.OfType<HUBScreenController>()) screen.OnActivateEvent.AddListener(() => activated.Add(screen));
            void Open(HUBScreenController screen)
            {
                Click(buttons[screen]);
                Assert.True(Engine.RunUntil(() => nav.currentScreen == screen && !hub.navBusy, 60));
            }

            Open(hub.deckSelectController);
            Assert.Equal(server.Decks.Values.Select(d => d.deckName).OrderBy(n => n), hub.deckSelectController.GetComponentsInChildren<DeckSelectEntry>().Select(e => e.DeckName).OrderBy(n => n));
            var bar = hub.globalObjects.navBar;
            Assert.True(bar.GetComponent<Canvas>().enabled);
            Assert.False(bar.backBtnHolder.activeSelf);
            Click(buttons[hub.profileScreenController]);
            Click(buttons[hub.shopScreenController]);
            Assert.True(Engine.RunUntil(() => !hub.navBusy, 60));
            Assert.Same(hub.profileScreenController, nav.currentScreen);
            Open(hub.shopScreenController);
            Open(hub.leagueTowerController);
            Assert.Equal(new HUBScreenController[] { hub.deckSelectController, hub.profileScreenController, hub.shopScreenController, hub.leagueTowerController }, activated);
            Assert.True(bar.backBtnHolder.activeSelf);

            Click(bar.backBtnHolder.GetComponentInChildren<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => !hub.navBusy, 60));
            Assert.Same(hub.shopScreenController, nav.currentScreen);
            Open(hub.playScreenController);
            Assert.Empty(errors);
        }

        // On the decks screen (the nav bar shown), a temporary hide of the bar and then a lasting one: refreshed, it stays hidden.
        [Fact]
        public void NavBarHiddenForGoodAfterATemporaryHideStaysHiddenOnRefresh()
        {
            var hub = HubNewsRead();
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == hub.deckSelectController).navButton);
            Assert.True(Engine.RunUntil(() => hub.navigation.currentScreen == hub.deckSelectController && !hub.navBusy, 60));
            var bar = hub.globalObjects.navBar;
            bar.Hide(true);
            bar.Hide();
            bar.Refresh();
            Assert.False(bar.GetComponent<Canvas>().enabled);
        }

        // From the hub of a returning player: the hub's invokers claim the match currency the server holds and
        // work its match experience through the shipped level table ("prestige-level-data", 100 per level from level 1):
        // 250 on a fresh player reaches level 3 with 50 over, the level-up overlay shows level 3, and the finalized claim
        // has the server apply the level and grant its reward; the level's rewards screen then shows the reward's coins, and
        // its Collect goes on to the granting overlay and the currency effect. The hub's start logs no error.
        [Fact]
        public void HubGrantsPendingCurrencyAndExperienceAndShowsTheLevelUp()
        {
            var server = LocalServer.Instance;
            server.PendingMatchSoftCurrency = 240;
            server.Prestige.PendingMatchExperience = 250;
            server.LevelRewardItemSets[3] = new List<string> { "level_3_reward" };
            server.ShopOfferings["level_3_reward"] = new RainierShopOffering { Entry = { currencies = { [CurrencyType.Soft] = 75 } } };
            // The reward's item set as the client reads it: its coins.
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var sets = JObject.Parse(File.ReadAllText(Path.Combine(folder, "item-set-database_0.0.json")));
            sets["values"][0]["content"]["level_3_reward"] = JObject.FromObject(new { itemSetId = "level_3_reward", itemSet = new[] { new { itemType = "SoftCurrency", clientId = "soft", amount = 75 } } });
            File.WriteAllText(Path.Combine(folder, "item-set-database_0.0.json"), sets.ToString());
            server.ConfigLoader = new LocalConfigLoader(folder, false);
            long soft = server.Currencies[CurrencyType.Soft];
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
            var hub = HubNewsRead();
            var levelUp = Object.FindObjectOfType<PlayerExperienceGrantInvoker>().GetComponentInChildren<LevelUpTransitionOverlay>(true);
            bool shown = false;
            Assert.True(Engine.RunUntil(() => (shown |= levelUp.isActiveAndEnabled) && server.Prestige.PendingMatchExperience == 0, 600));
            Assert.Equal("level_x_achieved", levelUp.GetComponentsInChildren<LocText>(true).Single(t => t.name == "levelUpMessage").resourceId);
            Assert.Equal((0, 3, 50), (server.PendingMatchSoftCurrency, server.Prestige.CurrentLevel, server.Prestige.CurrentLevelExperience));
            Assert.Equal(soft + 240 + 75, server.Currencies[CurrencyType.Soft]);
            // Two currency effects: the granting overlay's as it closes, and the level-up's own.
            var rewards = hub.overlays.rewardsOverlay;
            Assert.True(Engine.RunUntil(() => rewards.activeCustomView is LevelUpCustomView && hub.overlays.currentOverlay == rewards.activeOverlay, 600));
            Click(ButtonOf(rewards, "Generic/DefaultButton"));
            Assert.True(Engine.RunUntil(() => hub.overlays.currentOverlay == hub.overlays.contentItemGrantingOverlay, 120));
            CloseOverlays();
            Assert.True(Engine.RunUntil(() => hub.globalObjects.currencyEffect.GetComponentsInChildren<MoveToWithCurveAnim>().Length == 2, 120));
            Assert.Empty(errors);
        }

        // Refused: match experience short of the next level fills the bar only; no level-up shows, no level or reward.
        [Fact]
        public void HubExperienceShortOfTheNextLevelRaisesNoLevel()
        {
            var server = LocalServer.Instance;
            server.Prestige.PendingMatchExperience = 30;
            long soft = server.Currencies[CurrencyType.Soft];
            Hub();
            Assert.True(Engine.RunUntil(() => server.Prestige.PendingMatchExperience == 0, 600));
            var levelUp = Object.FindObjectOfType<PlayerExperienceGrantInvoker>().GetComponentInChildren<LevelUpTransitionOverlay>(true);
            Assert.Null(levelUp.GetComponentsInChildren<LocText>(true).Single(t => t.name == "levelUpMessage").resourceId);
            Assert.Equal((1, 30, soft), (server.Prestige.CurrentLevel, server.Prestige.CurrentLevelExperience, server.Currencies[CurrencyType.Soft]));
        }

        // A prestige: experience past the tier's level cap (50) starts the next prestige tier at level 1; the
        // prestige-up overlay then goes on, as a level-up does, to the level's rewards screen.
        [Fact]
        public void HubExperiencePastTheLevelCapPrestigesAndShowsTheRewards()
        {
            var server = LocalServer.Instance;
            server.Prestige.CurrentLevel = 50;
            server.Prestige.PendingMatchExperience = 400;
            var hub = HubNewsRead();
            Assert.True(Engine.RunUntil(() => server.Prestige.PendingMatchExperience == 0, 600));
            var levelUp = Object.FindObjectOfType<PlayerExperienceGrantInvoker>().GetComponentInChildren<LevelUpTransitionOverlay>(true);
            Assert.Equal("prestige_x_achieved", levelUp.GetComponentsInChildren<LocText>(true).Single(t => t.name == "levelUpMessage").resourceId);
            Assert.Equal((1, 1), (server.Prestige.CurrentLevel, server.Prestige.CurrentPrestigeTier));
            var rewards = hub.overlays.rewardsOverlay;
            Assert.True(Engine.RunUntil(() => rewards.activeCustomView is LevelUpCustomView && hub.overlays.currentOverlay == rewards.activeOverlay, 600));
        }

        // Opened addresses, each once (a log handler left by an earlier test may pass a message on twice).
        private static HashSet<string> OpenedUrls()
        {
            var urls = new HashSet<string>();
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (text.StartsWith("Application.OpenURL: ")) urls.Add(text.Substring("Application.OpenURL: ".Length));
            };
            return urls;
        }

        // From the hub: the overflow button opens the menu, whose links open their addresses (support and forums for
        // a player of age, as the sign-in has it), whose terms and privacy buttons open their pages (each closed by its back
        // button), and whose quit asks first: no keeps the game running, yes quits; close shuts the menu; its recent news
        // button opens the news. Nothing of it throws.
        [Fact]
        public void OverflowMenuOpensItsLinksAndPagesAndQuitsOnlyWhenConfirmed()
        {
            var urls = OpenedUrls();
            HubNewsRead();
            var thrown = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception || text.StartsWith("Cannot parent")) thrown.Add(text + stack); };
            var overlays = OverlayManager.instance;
            var menu = OpenOverflowMenu();
            foreach (string link in new[] { "News", "Support", "Forums", "Login" }) Click(ButtonOf(menu, link));
            Assert.Equal(new[] { "https://www.news.example/us/news/", "https://support.example/hc/en-us/categories/card-game-live",
                "http://www.customer-service.example/us/customer-service/", "https://sso.login.example/sso/login" }, urls);
            foreach (var (button, page) in new[] { ("Terms", "TermsOfUse"), ("Privacy", "PrivacyPolicy") })
            {
                Click(ButtonOf(menu, button));
                Engine.RunFrames(20);
                Assert.Equal(page, overlays.currentOverlay.name);
                Click(ButtonOf(overlays.currentOverlay, "Back"));
                Engine.RunFrames(20);
                Assert.Same(menu.MyOverlayScreenGroup, overlays.currentOverlay);
            }
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            foreach (int answer in new[] { 0, 1 })
            {
                Click(ButtonOf(menu, "Quit"));
                Engine.RunFrames(20);
                Assert.True(popup.IsOpen);
                Click(popup.BottomButtons[answer]);
                Engine.RunFrames(20);
                Assert.Equal(answer == 1, Engine.QuitRequested);
            }
            Click(ButtonOf(menu, "Close"));
            Engine.RunFrames(20);
            Assert.False(overlays.hasOverlayOpen);
            Assert.False(menu.gameObject.activeSelf);

            // The recent news button, labelled from the news document, opens the news the player has read.
            menu = OpenOverflowMenu();
            Assert.Equal("News", menu.transform.Find("RecentNews/Label").GetComponent<TMP_Text>().text);
            Click(ButtonOf(menu, "RecentNews"));
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == overlays.newsOverlay, 60));
            Assert.Empty(thrown);
        }

        // From the hub: the overflow menu's about button opens the about page, whose publisher button opens the
        // publisher's site; credits and sharing open nothing.
        [Fact]
        public void AboutPageFromTheOverflowMenuOpensThePublishersSite()
        {
            var urls = OpenedUrls();
            HubNewsRead();
            Click(ButtonOf(OpenOverflowMenu(), "About"));
            Engine.RunFrames(20);
            var about = OverlayManager.instance.currentOverlay;
            Assert.NotNull(about.GetComponent<HUBOverflowAboutController>());
            foreach (string button in new[] { "Credits", "SharingInfo", "Publisher" }) Click(ButtonOf(about, button));
            Assert.Equal(new[] { "https://www.publisher.example" }, urls);
        }

        // At QuestManager.CompleteQuest (DailyQuestPanelParts needs the quest panel prefabs of the hub scene):
        // a finished quest is claimed once and pays its reward; an unfinished one is refused.
        [Fact]
        public void CompletingAFinishedQuestPaysItsRewardOnceAndAnUnfinishedOneIsRefused()
        {
            var server = LocalServer.Instance;
            server.ShopOfferings["quest_reward"] = new RainierShopOffering { shopOfferingId = "quest_reward", Entry = { currencies = { [CurrencyType.Soft] = 50 } } };
            var done = new BaseQuestData { questEntryId = "q1", questRewardItemSetId = "quest_reward", questGoalConditions = { new QuestGoalCondition { goalAmount = 3, trackedAmountTotal = 3 } } };
            var open = new BaseQuestData { questEntryId = "q2", questRewardItemSetId = "quest_reward", questGoalConditions = { new QuestGoalCondition { goalAmount = 3, trackedAmountTotal = 1 } } };
            server.Quests.Add(done);
            server.Quests.Add(open);
            long before = server.Currencies[CurrencyType.Soft];
            var quests = new GameObject("Quests").AddComponent<QuestManager>();
            int updates = 0;
            quests.OnQuestsUpdated += () => updates++;

            var responses = new[] { new CompleteQuestResponse(), new CompleteQuestResponse(), new CompleteQuestResponse() };
            quests.StartCoroutine(quests.CompleteQuest(done, responses[0]));
            quests.StartCoroutine(quests.CompleteQuest(done, responses[1]));
            quests.StartCoroutine(quests.CompleteQuest(open, responses[2]));
            Engine.RunFrames(20);

            Assert.Equal(new[] { CompleteQuestResponse.Status.OK, CompleteQuestResponse.Status.UNKNOWN_STATUS_CODE, CompleteQuestResponse.Status.UNKNOWN_STATUS_CODE },
                responses.Select(r => r.status));
            Assert.Equal(1, updates);
            Assert.True(done.isClaimed);
            Assert.False(open.isClaimed);
            Assert.Equal(before + 50, server.Currencies[CurrencyType.Soft]);
        }
        // From a returning player's hub with a live challenge (three tiers, two quests): the top bar's challenge
        // button opens the screen, which lists its tiers and opens the pass from its get-pass button; a click on the unfinished
        // quest asks with the popup, whose replace has the server draw a quest from its pool into that slot (the panels show
        // it); a click on the finished quest claims it and pays its reward, and its come-back countdown counts whole days in
        // its hours. Nothing is logged as an exception.
        [Fact]
        public void ChallengeScreenShowsTiersAndPassRerollsAQuestAndCollectsAFinishedOne()
        {
            var server = LocalServer.Instance;
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            JObject Doc(string key, JObject content) => new JObject { ["values"] = new JArray(new JObject { ["keyName"] = key, ["content"] = content }) };
            JObject Tier() => new JObject { ["freeTierRewardIds"] = new JArray("-"), ["paidTierRewardIds"] = new JArray("-") };
            var sets = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(folder, "item-set-database_0.0.json")))["values"][0]["content"];
            sets["pass"] = new JObject { ["itemSetId"] = "pass", ["costs"] = new JObject { ["hard"] = 500 } };
            sets["pass_plus"] = new JObject { ["itemSetId"] = "pass_plus", ["costs"] = new JObject { ["hard"] = 900 } };
            File.WriteAllText(Path.Combine(folder, "item-set-database_0.0.json"), Doc("itemsets", sets).ToString());
            File.WriteAllText(Path.Combine(folder, "challenge-1_0.0.json"), Doc("data", new JObject { ["serverId"] = "challenge-1", ["expansionPassItemId"] = "pass",
                ["expansionPassPlusItemId"] = "pass_plus", ["expansionTiers"] = new JArray(Tier(), Tier(), Tier()) }).ToString());
            server.ConfigLoader = new LocalConfigLoader(folder, false);
            server.ExpansionProfile.currentExpansionChallengeId = "challenge-1_0.0";
            server.ExpansionProfile.xpPerLevel = 100;
            BaseQuestData Quest(string name, int tracked) => new BaseQuestData
            {
                questEntryId = name + "-1", questName = name, questDescription = "quest_" + name, questFrequency = LANNOLIXTypes.Models.Quest.QuestFrequency.CHALLENGE,
                questRewardItemSetId = "quest_reward", updateTime = System.DateTime.UtcNow.AddHours(5), questGoalConditions = { new QuestGoalCondition { goalAmount = 3, trackedAmountTotal = tracked } }
            };
            server.Quests.AddRange(new[] { Quest("win", 3), Quest("play", 1) });
            server.QuestPool.AddRange(new[] { Quest("win", 0), Quest("play", 0), Quest("attack", 0) });
            server.ShopOfferings["quest_reward"] = new RainierShopOffering { Entry = { currencies = { [CurrencyType.Soft] = 50 } } };
            server.ReadNews.Add("news_1");
            long soft = server.Currencies[CurrencyType.Soft];
            var exceptions = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            var hub = Hub();
            var screen = hub.expansionChallengeScreen;
            Click(hub.topController.GetComponentsInChildren<PersistentNavButtonGroup>(true).Single(b => b.navDestination == screen).navButton);
            Engine.RunFrames(60);
            Assert.Same(screen, hub.navigation.currentScreen);
            Assert.Equal(3, screen.tiers.myScroller.GetComponentsInChildren<ExpansionChallengeTierView>().Length);
            Click(screen.header.passLocked.GetComponentInChildren<UnityEngine.UI.Button>());
            Engine.RunFrames(30);
            Assert.True(hub.overlays.IsCurrentOverlay(hub.overlays.challengePassOverlay));
            hub.overlays.CloseOverlay();
            Engine.RunFrames(30);

            string Shown(DailyQuestPanelParts panel) => panel.GetComponentsInChildren<TMP_Text>().Single(t => t.name == "Description").text;
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            Click(screen.quests.questPanelB.GetComponentInChildren<UnityEngine.UI.Button>());
            Engine.RunFrames(20);
            Assert.True(popup.IsOpen);
            Click(popup.BottomButtons[1]);
            Engine.RunFrames(20);
            Assert.Equal(("attack", true), (server.Quests[1].questName, server.Quests[1].isReroll));
            Assert.Equal("quest_attack", Shown(screen.quests.questPanelB));

            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["global_countdown_timer_hm"] = "{0}h {1}m", ["global_countdown_timer_ms"] = "{0}m {1}s" });
            server.Quests[0].updateTime = System.DateTime.UtcNow.AddDays(2).AddMinutes(30);
            Click(screen.quests.questPanelA.GetComponentInChildren<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => server.Quests[0].isClaimed, 60));
            Assert.Equal(soft + 50, server.Currencies[CurrencyType.Soft]);
            Engine.RunFrames(5);
            Assert.StartsWith("48h ", screen.quests.questPanelA.transform.Find("ComeBackLater/Timer").GetComponent<TMP_Text>().text);
            Assert.Empty(exceptions);
        }

        // From the hub the start reaches, whose MainMenuLoadOpenBoosters checks for held boosters, up to the first
        // pack shown by the scene's ContentItemGrantingOverlay (from its booster template; no 3D pack asset): after the 3 s
        // wait each held booster is opened on the server, copies beyond a card's cap come back as dust, and the first pack
        // is shown.
        [Fact]
        public void HeldBoostersAreOpenedOnTheServerDustedAndShownInTheGrantingOverlay()
        {
            var server = LocalServer.Instance;
            server.Boosters["st1_booster"] = 2;
            server.Random = new System.Random(7);
            var overlays = Hub().overlays;
            var granting = overlays.contentItemGrantingOverlay;
            Assert.True(Engine.RunUntil(() => granting.currentItem != null, 3000, 0.1f));

            Assert.Same(granting, overlays.currentOverlay);
            Assert.Empty(server.Boosters);
            var shown = Assert.IsType<ContentItemRewardController_Booster>(granting.currentItem);
            Assert.Equal(6, shown.numberOfCards);
            var granted = (List<GrantedItem>)typeof(ContentItemGrantingOverlay).GetField("allGrantedItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(granting);
            Assert.Equal(new[] { 6, 6 }, granted.Select(g => g.additionalItems.Count));
            // The starter deck already holds 4 of every card but energy, so each such copy is dusted; energy has no cap.
            var cards = granted.SelectMany(g => g.additionalItems).ToList();
            foreach (var card in cards)
            {
                bool energy = server.Cards[card.clientId].category == "Energy";
                Assert.Equal((energy ? 0 : 1, energy ? -1 : 4), (card.dustResult.howManyTurnedToDust, card.dustResult.maximumOwnedItems));
            }
            Assert.Equal(cards.Sum(c => c.dustResult.currencyRewarded), server.Currencies[CurrencyType.Trader]);
            Assert.True(server.Currencies[CurrencyType.Trader] > 0);
        }

        // A held booster shown in the hub's granting overlay is opened by mouse taps on it: the first tap opens the
        // pack on its first card, each later tap reveals the next card (its name in the reward's title), and the tap after
        // the last card sends the pack away.
        [Fact]
        public void MouseTapsRevealAHeldBoostersCardsOneByOne()
        {
            LocalServer.Instance.Boosters["st1_booster"] = 1;
            var granting = Hub().overlays.contentItemGrantingOverlay;
            Assert.True(Engine.RunUntil(() => granting.currentItem is ContentItemRewardController_Booster { canInteract: true }, 3000, 0.1f));
            var pack = (ContentItemRewardController_Booster)granting.currentItem;
            var cards = ((List<GrantedItem>)typeof(ContentItemGrantingOverlay).GetField("allGrantedItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(granting))[0].additionalItems;
            var title = pack.transform.Find("RewardUi/Title").GetComponent<TMP_Text>();
            foreach (var card in cards)
            {
                Tap(new Vector2(960, 540));
                Engine.RunFrames(90);
                Assert.Equal(card.clientId, title.text);
            }
            Assert.Equal(ContentItemRewardController.STATE.IDLE, pack.currentState);
            Tap(new Vector2(960, 540));
            Assert.True(Engine.RunUntil(() => !pack, 120));
        }

        // The server refuses a pack id that names no card set; the granting's pack opening gives that pack's
        // entry no cards (the error is logged) and the pack stays held, while a known pack beside it opens.
        [Fact]
        public void UnknownPackIdOpensNothing()
        {
            var server = LocalServer.Instance;
            server.Boosters["st1_booster"] = 1;
            server.Boosters["zz9_booster"] = 1;
            var entries = new[] { "st1_booster", "zz9_booster" }.Select(id => new GrantedItem { itemData = new ItemData { itemType = ItemData.ItemType.BOOSTER, clientId = id, amount = 1 } }).ToList();
            var total = new _CoreUtils.Ref<int>(0);
            ContentItemGrantingServerUtils.GetBoosterItemsAsync(entries.ToDictionary(e => e.clientId, e => 1), new _CoreUtils.Ref<List<GrantedItem>>(entries), total, ActionGroupType.AUTO_CLAIM_UNOPENED_BOOSTER).Wait();
            Assert.Equal((2, 6, 0), (total.Value, entries[0].additionalItems.Count, entries[1].additionalItems.Count));
            Assert.Equal("zz9_booster", Assert.Single(server.Boosters).Key);
        }

        // Up to the last card's reveal (the results screen's Activate needs the hub's MainMenuController): the pack
        // opens on the first tap, taps within the pause are ignored, each later tap sends one card away, and the last one is
        // turned over.
        [Fact]
        public void PackOpensThenSendsOneCardPerTapAndRevealsTheLast()
        {
            var card = new GameObject("CardBasic");
            card.AddComponent<CardBasicGraphicLoader>();
            card.AddComponent<CardBasic>().graphicLoader = card.GetComponent<CardBasicGraphicLoader>();
            new GameObject("Resources").AddComponent<ResourceManager>()._cardBasicPrefab = card.transform;
            PathologicalGames.PoolManager.Pools.Create("CardBasic");
            new GameObject("Rainier").AddComponent<RainierManager>().cardSpawner = new GameObject("Spawner").AddComponent<CardSpawner>();

            var go = new GameObject("OpenCards");
            var view = go.AddComponent<OpenCardsView>();
            view.packAnim = new GameObject("Pack").AddComponent<Animator>();
            view.bottomAnim = new GameObject("Bottom").AddComponent<Animator>();
            view.rareCardAnim = new GameObject("Rare").AddComponent<Animator>();
            view.cardsHolder = new GameObject("Cards").transform;
            view.rareCardHolder = new GameObject("RareCard").transform;
            view.packEffects = new ParticleSystem[0];
            var screen = go.AddComponent<OpenCardsController>();
            screen.view = view;
            screen.allPacksToggle = new GameObject("AllPacks").AddComponent<UnityEngine.UI.Toggle>();
            screen.packCountTxt = new GameObject("Count").AddComponent<TMPro.TextMeshProUGUI>();
            var pack = new OpenCardsController.PackData();
            foreach (var id in new[] { "st1_1", "st1_2", "st1_3" }) pack.cards.Enqueue(id);

            screen.Open(pack);
            Assert.Equal("(1/1)", screen.packCountTxt.text);
            Assert.Equal((2, 1), (view.cardsHolder.childCount, view.rareCardHolder.childCount));
            Assert.True(view.bottomAnim.GetBool("Showing"));

            screen.OpenNextCard();
            Assert.True(view.packAnim.GetBool("Open"));
            Assert.False(view.bottomAnim.GetBool("Showing"));
            screen.OpenNextCard();
            Engine.RunFrames(60);
            Assert.Equal(2, view.cardsHolder.childCount);

            Engine.RunFrames(70);
            screen.OpenNextCard();
            screen.OpenNextCard();
            Engine.RunFrames(60);
            Assert.Equal(1, view.cardsHolder.childCount);
            screen.OpenNextCard();
            Engine.RunFrames(60);
            Assert.Equal(0, view.cardsHolder.childCount);
            Assert.False(view.rareCardAnim.GetBool("Turn"));
            screen.OpenNextCard();
            Assert.True(view.rareCardAnim.GetBool("Turn"));
            Assert.Equal(1, view.rareCardHolder.childCount);
        }

        private static LocText Label(string locId, GameObject parent)
        {
            var go = new GameObject(locId);
            go.transform.SetParent(parent.transform);
            go.AddComponent<TextMeshProUGUI>();
            var label = go.AddComponent<LocText>();
            label.startResourceId = locId;
            return label;
        }

        // From the hub of a returning player whose server keeps ranked standard stats: the top bar's nav button opens
        // the profile; picking Female switches Male off and the server's look to female (Male again, tapped while on, stays
        // on); the stats tab shows each stat the server keeps with its text (one it lacks as 0). The hub's start (nothing
        // pending) logs no error.
        [Fact]
        public void ProfileGenderTogglesSwitchOneAnotherOffAndTheStatsTabShowsTheServersStats()
        {
            var server = LocalServer.Instance;
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
            server.ReadNews.Add("news_1");
            server.Stats[TrackedStats.GetKey(GameplayType.Ranked, GameMode.Standard)] = new TrackedStats { stats = { [TrackedStatType.GamesPlayed] = 12, [TrackedStatType.Wins] = 7 } };
            var menu = Hub();
            var profile = menu.profileScreenController;
            Click(menu.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(n => n.navDestination == profile).navButton);
            Assert.True(Engine.RunUntil(() => menu.navigation.currentScreen == profile && !menu.navBusy, 120));
            UnityEngine.UI.Toggle Toggle(string name) => profile.GetComponentsInChildren<UnityEngine.UI.Toggle>().Single(t => t.name == name);
            Assert.Equal((true, false), (Toggle("Male").isOn, Toggle("Female").isOn));
            Click(Toggle("Female"));
            Engine.RunFrames(30);
            Assert.Equal((false, true, SharedSDKUtils.AvatarLookType.Female), (Toggle("Male").isOn, Toggle("Female").isOn, server.CurrentLook));
            Click(Toggle("Female"));
            Assert.Equal((false, true), (Toggle("Male").isOn, Toggle("Female").isOn));

            Click(Toggle("StatsTab"));
            Engine.RunFrames(30);
            Assert.Equal(new[] { "Games played: 12", "Wins: 7", "Losses: 0" }, profile.transform.Find("Stats/GameplayStats").GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            Assert.Empty(errors);
        }

        // From the hub: the overflow menu's inbox page lists the server's unseen messages (newest first) and marks them
        // received, the menu's unread dot showing that some are not (it follows the inbox cache's refresh); a message already seen stays hidden and unmarked. Claiming the
        // gift's reward grants its card on the server, which drops the message, and shows it in the granting overlay.
        [Fact]
        public void InboxPageListsUnseenMessagesMarksThemReceivedAndClaimsAReward()
        {
            var server = LocalServer.Instance;
            string Payload(string header, string reward = null) => JsonConvert.SerializeObject(new InboxDataPayload { headerTextId = header, bodyTextId = header + "_body",
                action = reward == null ? null : new InboxDataPayloadAction { action = InboxDataPayloadAction.Action.SINGLE_ITEM, metadata = reward } });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "old", createdOn = 1, data = { ["payload"] = Payload("inbox_old") } });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "seen", createdOn = 3, seenOn = 4, data = { ["payload"] = Payload("inbox_seen") } });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "gift", createdOn = 2, data = { ["payload"] = Payload("inbox_gift", "{\"itemSetId\":\"gift\",\"itemSet\":[{\"clientId\":\"st1_3\",\"amount\":1}]}") } });
            int owned = server.OwnedCards.GetValueOrDefault("st1_3");
            HubNewsRead();
            var menu = OpenOverflowMenu();
            // The inbox manager's cache, refreshed every ten seconds, shows the dot.
            Assert.True(Engine.RunUntil(() => menu.transform.Find("Inbox/UnreadDot").gameObject.activeSelf, 700));

            Click(ButtonOf(menu, "Inbox"));
            Assert.True(Engine.RunUntil(() => server.InboxMessages.All(m => m.receivedOn != 0 || m.seenOn != 0), 120));
            Engine.RunFrames(2);
            var inbox = OverlayManager.instance.currentOverlay;
            var shown = inbox.GetComponentsInChildren<InboxMessageView>();
            Assert.Equal(new[] { "gift", "old" }, shown.Select(v => v.myInfo.messageId));
            Assert.Equal(new[] { "inbox_gift", "inbox_gift_body", "inbox_old", "inbox_old_body" }, shown.SelectMany(v => new[] { "Header", "Body" }.Select(t => v.transform.Find(t).GetComponent<TMP_Text>().text)));
            Assert.Equal(0, server.InboxMessages.Single(m => m.messageId == "seen").receivedOn);

            Click(ButtonOf(shown[0], "Reward/Claim"));
            Assert.True(Engine.RunUntil(() => OverlayManager.instance.contentItemGrantingOverlay.gameObject.activeInHierarchy, 120));
            Assert.Equal(owned + 1, server.OwnedCards["st1_3"]);
            Assert.DoesNotContain(server.InboxMessages, m => m.messageId == "gift");
        }

        // From the hub: a refresh of the inbox cache forced while it waits out its ten seconds between reloads (as the inbox
        // page and a claim force it) ends only once the cache holds what the server has now.
        [Fact]
        public void ForcedInboxRefreshEndsWithTheReloadedCache()
        {
            HubNewsRead();
            var inbox = ManagerSingleton<InboxManager>.instance;
            Engine.RunFrames(20);
            LocalServer.Instance.InboxMessages.Add(new InboxMessageInfo { messageId = "new" });
            bool done = false;
            System.Collections.IEnumerator Refresh() { yield return inbox.UpdateCachedMessages(); done = true; }
            inbox.StartCoroutine(Refresh());
            Assert.True(Engine.RunUntil(() => done, 100));
            Assert.Equal(new[] { "new" }, inbox.GetCachedInboxResponses().SelectMany(r => r.GetInboxData()).Select(m => m.messageId));
        }

        // The hub's generic modal drawer as its prefab has it: a ModalDrawer with a close button, and the builder with the
        // long text, message and banner option prefabs.
        private static ModalDrawerBuilder ModalDrawerScene()
        {
            var longText = Make<LongTextModalOption>("LongTextOption");
            Set(longText, "TextDisplay", longText.gameObject.AddComponent<TextMeshProUGUI>());
            var message = Make<SimpleMessageModalOption>("MessageOption");
            Set(message, "messageDisplay", Label("Message", message.gameObject));
            var banner = Make<BannerImageModalOption>("BannerOption");
            var loader = banner.gameObject.AddComponent<RawImageGraphicLoader>();
            Set(loader, "cardImage", Make<UnityEngine.UI.RawImage>("Image", banner.transform));
            Set(banner, "rawImageLoader", loader);
            return SceneBuilding.ModalDrawerScene(Make<Canvas>("Canvas"), (ModalDrawerEntryType.LongMessage, longText),
                (ModalDrawerEntryType.StandardMessage, message), (ModalDrawerEntryType.BannerImage, banner));
        }

        // Messages the server queues are shown by RainierManager's once-a-second check in the generic modal drawer,
        // one at a time: the title and each entry by its type (an entry of no known type adds nothing); the next waits
        // until the drawer has closed, then reuses the pooled options.
        [Fact]
        public void ServerModalMessagesAreShownOneAtATimeInTheModalDrawer()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
                { ["msg_title"] = "Maintenance", ["msg_short"] = "Back soon", ["msg_title2"] = "Thanks", ["msg_short2"] = "All done", ["global_close"] = "Close" });
            var builder = ModalDrawerScene();
            var drawer = builder.Drawer;
            var content = drawer.GetComponentInChildren<UnityEngine.UI.ScrollRect>().content;
            var go = new GameObject("Rainier");
            go.SetActive(false);
            go.AddComponent<RainierManager>().genericModalDrawer = builder;
            var queue = RainierManager.ServerMessageQueue;
            queue.Clear();
            try
            {
                queue.Enqueue(new ServerModalMessage("msg_title", new List<ServerModalEntry>
                {
                    new ServerModalEntry(ServerModalEntryType.LONG_TEXT, "line 1\nline 2"),
                    new ServerModalEntry(ServerModalEntryType.NONE, "ignored"),
                    new ServerModalEntry(ServerModalEntryType.SHORT_TEXT, "msg_short"),
                    new ServerModalEntry(ServerModalEntryType.BANNER_IMAGE, "banner_art")
                }));
                queue.Enqueue(new ServerModalMessage("msg_title2", new List<ServerModalEntry> { new ServerModalEntry(ServerModalEntryType.SHORT_TEXT, "msg_short2") }));
                go.SetActive(true);
                Engine.RunFrames(30, 0.1f);

                Assert.True(drawer.IsOpen);
                Assert.Single(queue);
                Assert.Equal("Maintenance", drawer.GetComponentsInChildren<TMP_Text>().First(t => t.name == "Title").text);
                Assert.Equal("Close", drawer.BottomButtons[0].GetComponentInChildren<TMP_Text>().text);
                var options = drawer.CurrentOptions.ToList();
                Assert.Equal(new[] { typeof(LongTextModalOption), typeof(SimpleMessageModalOption), typeof(BannerImageModalOption) }, options.Select(o => o.GetType()));
                Assert.Equal(options.Select(o => o.transform), Enumerable.Range(0, 3).Select(content.GetChild));
                Assert.Equal(new[] { "line 1\nline 2", "Back soon" }, options.Take(2).Select(o => o.GetComponentInChildren<TMP_Text>().text));
                Assert.Equal("banner_art", options[2].GetComponent<RawImageGraphicLoader>().LoadedBundleName);

                var shortText = options[1];
                Click(drawer.BottomButtons[0]);
                Assert.True(Engine.RunUntil(() => drawer.IsClosed, 200, 0.1f));
                Assert.Single(queue);
                Engine.RunFrames(12, 0.1f);
                Assert.Empty(queue);
                Assert.Equal("Thanks", drawer.GetComponentsInChildren<TMP_Text>().First(t => t.name == "Title").text);
                Assert.Same(shortText, Assert.Single(drawer.CurrentOptions));
                Assert.Equal("All done", shortText.GetComponentInChildren<TMP_Text>().text);
            }
            finally
            {
                queue.Clear();
            }
        }

        // As the program joins it: in a match, the operation saver's save (a case name and a span of the match's
        // operations, as the debug layover's input and sliders give them) goes to the server, which answers with the case:
        // its file is written under the desktop's saved-operations folder and the "Server Response" opens in the start-up
        // scene's generic drawer. An empty case name sends nothing. (No code of the first commit records the match's
        // operations: the test hands each of the server's results to SetOperationInfo.)
        [Fact]
        public void SavedMatchOperationsAreAnsweredByTheServerInTheGenericDrawer()
        {
            string home = System.Environment.GetEnvironmentVariable("HOME");
            Directory.CreateDirectory(Path.Combine(DataFolder, "Desktop"));
            System.Environment.SetEnvironmentVariable("HOME", DataFolder);
            void Call(string method, params object[] args) => typeof(OperationSaver).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(OperationSaver.instance, args);
            int sent = 0;
            System.Action<string, MatchOperationResult, List<ActionModification>> record = (id, r, m) =>
            {
                sent += r.playerOperation.operationType.Contains("SAVE_PLAYER_OPERATIONS") ? 1 : 0;
                Call("SetOperationInfo", id, r.playerOperation.accountID, r.operationID, r.playerOperation.operationType, r.playerOperation.originEntityID, null);
            };
            RainierClientSDK.MatchService.receiveMatchOperationResult += record;
            try
            {
                MatchInScene();
                var starter = NetworkMatchController.currentMatchInfo.GetBoardState().p1Hand[0];
                MatchNetworkParser.PlaceStarter(starter.entityID);
                Assert.True(Engine.RunUntil(() => OperationSaver.instance.savedOperations.Count == 2, 400, 0.05f));
                var drawer = RainierManager.instance.genericModalDrawer.Drawer;
                Call("ChooseStartOp", 0f);
                Call("ChooseEndOp", 1f);
                Call("SaveOperations", false);
                Engine.RunFrames(30, 0.1f);
                Assert.Equal(0, sent);
                Assert.True(drawer.IsClosed);

                Call("SetCaseName", "Starter");
                Call("SaveOperations", false);
                Assert.True(Engine.RunUntil(() => drawer.IsOpen, 100, 0.1f));
                Assert.Equal(1, sent);
                Assert.Equal("Server Response", drawer.GetComponentsInChildren<TMP_Text>().First(t => t.name == "Title").text);
                string placed = OperationSaver.instance.savedOperations[1].operationID;
                Assert.Equal($"Test case 'Starter' saved: 2 of the 2 operations, up to operation {placed}.", Assert.IsType<LongTextModalOption>(Assert.Single(drawer.CurrentOptions)).GetComponentInChildren<TMP_Text>().text);
                var file = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(Path.Combine(DataFolder, "Desktop", "RainierSavedOperations", "Starter.json")));
                Assert.Equal(new[] { "Player Action: Deal", "Player Action: " + RainierClientSDK.CardInfo.Get(starter.entityID).cardName + " => PlaceCard:ACTIVE1" }, file);
            }
            finally
            {
                RainierClientSDK.MatchService.receiveMatchOperationResult -= record;
                System.Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        private static string Shown(Component root, string name) => root.GetComponentsInChildren<TMP_Text>(true).Single(t => t.name == name).text;

        // In the hub the start reaches, whose gifts overlay fetched the gifts config in its Start, from
        // CheckForUnclaimedGifts (SeasonEndRewardsSetter calls it once the season check is done): the configured gift sets
        // the server hasn't given yet (an unknown item set is dropped) are shown one at a time; claiming one has the server
        // grant it behind the pending popup and hands it to the reward-granting overlay; closing that overlay's summary lets
        // the next gift show, once navigation is idle and no other overlay is open. (The client's item sets list no items here.)
        [Fact]
        public void GiftsOverlayShowsUnclaimedGiftsInTurnAndClaimsThemOnTheServer()
        {
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            void Doc(string id, string key, string content) => File.WriteAllText(Path.Combine(folder, id + ".json"),
                new JObject { ["id"] = id, ["values"] = new JArray(new JObject { ["keyName"] = key, ["content"] = JToken.Parse(content) }) }.ToString());
            Doc("gifts_1.0", "gifts", @"{ giftSetConfigData: { gifts: [
                { itemSetName: 'old_gift', titleLocTag: 'gift_old' }, { itemSetName: 'missing_gift', titleLocTag: 'gift_missing' },
                { itemSetName: 'welcome_gift', superTitleLocTag: 'gift_super', titleLocTag: 'gift_title', bodyLocTag: '', buttonLocTag: 'gift_claim', splashImageLandscape: 'welcome_splash', backgroundLandscape: '' },
                { itemSetName: 'bonus_gift', titleLocTag: 'gift_title2' } ] } }");
            Doc("item-set-database_0.0", "itemsets", @"{ old_gift: { itemSetId: 'old_gift' }, welcome_gift: { itemSetId: 'welcome_gift' }, bonus_gift: { itemSetId: 'bonus_gift' } }");
            var server = LocalServer.Instance;
            server.ConfigLoader = new LocalConfigLoader(folder, false);
            server.ClaimedGifts.Add("old_gift");
            server.ShopOfferings["welcome_gift"] = new RainierShopOffering { Entry = { items = { ["welcome_badge"] = 1 } } };
            server.ShopOfferings["bonus_gift"] = new RainierShopOffering { Entry = { items = { ["bonus_badge"] = 1 } } };
            var menu = Hub();
            var (overlays, gifts) = (menu.overlays, menu.overlays.giftsOverlay);
            var holder = (MainMenuNavigationScreenHolder)typeof(MainMenuNavigation_P).GetField("screenHolderB", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu.navigation);
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["gift_super"] = "Welcome!", ["gift_title"] = "A gift for you", ["gift_claim"] = "Claim", ["welcome_gift"] = "Welcome Pack",
                ["gift_title2"] = "Bonus", ["ec_receiving_rewards"] = "Receiving rewards"
            });

            Assert.True(Engine.RunUntil(() => { gifts.CheckForUnclaimedGifts(); return overlays.currentOverlay == gifts; }, 3000));
            Assert.Equal(("Welcome!", "A gift for you", "Claim", "Welcome Pack"), (Shown(gifts, "superTitleLoc"), Shown(gifts, "titleLoc"), Shown(gifts, "buttonLoc"), Shown(gifts, "giftNameLoc")));
            Assert.False(gifts.GetComponentsInChildren<LocText>(true).Single(l => l.name == "bodyLoc").gameObject.activeSelf);
            Assert.False(gifts.transform.Find("giftGroup").gameObject.activeSelf);
            var art = gifts.GetComponentsInChildren<ThumbnailAssetBundleLoader>(true);
            Assert.Equal("welcome_splash-t", art.Single(a => a.name == "marketingArtImageLoader").LoadedBundleName);
            Assert.False(art.Single(a => a.name == "landscapeBackgroundImageLoader").gameObject.activeSelf);
            Assert.False(menu.topController.gameObject.activeSelf);
            Assert.Equal(new[] { "old_gift" }, server.ClaimedGifts);

            int pendingShown = 0;
            overlays.pendingPopupOverlay.OnActivateListeners.Add(_ => pendingShown++);
            var claim = gifts.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "claimButton");
            Click(claim);
            var granting = overlays.contentItemGrantingOverlay;
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == granting, 60));
            Engine.Step();
            Assert.Equal(new[] { "old_gift", "welcome_gift" }, server.ClaimedGifts);
            Assert.Equal(1, server.OwnedOutfitItems["welcome_badge"]);
            Assert.Equal(2, pendingShown);
            Assert.Equal("Receiving rewards", Shown(overlays.pendingPopupOverlay, "text"));
            Assert.False(claim.enabled);
            var results = granting.GetComponentInChildren<ContentItemResultsDisplay>();
            var shownItems = (List<GrantedItem>)typeof(ContentItemResultsDisplay).GetField("shownItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(results);
            Assert.Equal(("welcome_badge", 1), (Assert.Single(shownItems).itemData.clientId, shownItems[0].itemData.amount));

            // The summary is tapped away while a screen change runs and another overlay is open: the next gift waits for both.
            granting.OnFinalDisplayClick();
            Assert.True(menu.topController.gameObject.activeSelf);
            Assert.False(overlays.hasOverlayOpen);
            holder.inTransition = true;
            var other = Make<OverlayScreenGroup>("News");
            overlays.OpenOverlay(other);
            Engine.RunFrames(5);
            holder.inTransition = false;
            Engine.RunFrames(5);
            Assert.Same(other, overlays.currentOverlay);
            overlays.CloseOverlay();
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay == gifts, 10));
            Assert.Equal("Bonus", Shown(gifts, "titleLoc"));
            Assert.Equal(new[] { "old_gift", "welcome_gift" }, server.ClaimedGifts);
        }
    }
}
