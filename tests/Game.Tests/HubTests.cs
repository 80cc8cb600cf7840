using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using LANNOLIX.Localization;
using LANNOLIX.PTCS;
using MatchLogic;
using Newtonsoft.Json;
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

namespace Game.Tests
{
    public class HubTests : EngineTest
    {
        // Job 11, at MainMenuOperationLock (MainMenuController's navLock; the controller is not in the build):
        // navigation stays blocked while a screen holds its lock, and a lock left behind is force-cleared after 10 s.
        [Fact]
        public void MenuLockBlocksUntilReleasedAndAStaleLockIsClearedByTheWatchdog()
        {
            var navLock = new MainMenuOperationLock();
            navLock.AddMenuLock("shop");
            Assert.True(navLock.IsLocked());
            navLock.RemoveMenuLock("shop");
            Assert.False(navLock.IsLocked());

            navLock.AddMenuLock("decks");
            Engine.RunFrames(9, 1f);
            Assert.True(navLock.IsLocked());
            Engine.RunFrames(2, 1f);
            Assert.False(navLock.IsLocked());
        }

        // Job 21: on start the invoker claims the pending match currency from the server and refreshes the balances.
        [Fact]
        public void CurrencyGrantInvokerClaimsPendingCurrencyAndRefreshesBalances()
        {
            var server = LocalServer.Instance;
            server.PendingMatchSoftCurrency = 150;
            long before = server.Currencies[CurrencyType.Soft];
            long refreshed = -1;
            System.Action<ReadOnlyDictionary<CurrencyType, long>> onUpdate = c => refreshed = c[CurrencyType.Soft];
            Commerce.OnCurrencyUpdated += onUpdate;
            try
            {
                new GameObject("Hub").AddComponent<PlayerStatsCurrencyGrantInvoker>();
                Engine.RunFrames(5);
            }
            finally
            {
                Commerce.OnCurrencyUpdated -= onUpdate;
            }

            Assert.Equal(0, server.PendingMatchSoftCurrency);
            Assert.Equal(before + 150, server.Currencies[CurrencyType.Soft]);
            Assert.Equal(before + 150, refreshed);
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

        // Job 12: the overflow menu's support link opens only for a signed-in player whose consent age is "over".
        [Fact]
        public void OverflowSupportLinkOpensOnlyForPlayersOfAge()
        {
            var urls = OpenedUrls();
            var login = new GameObject("Login").AddComponent<LoginManager>();
            new GameObject("Settings").AddComponent<GameSettingsEndpoint>();
            var menu = new GameObject("Overflow").AddComponent<HUBOverflowMenuController>();

            menu.OnClickSupport();
            login.loginData = new PTCSUtils.LoginData { UserData = { consent_age = "under" } };
            menu.OnClickSupport();
            menu.OnClickForums();
            Assert.Empty(urls);

            login.loginData.UserData.consent_age = "over";
            menu.OnClickSupport();
            Assert.Equal(new[] { "https://support.example/hc/en-us/categories/card-game-live" }, urls);
        }

        // Job 13: the about page's publisher button opens the publisher's site.
        [Fact]
        public void AboutPagePublisherButtonOpensTheSite()
        {
            var urls = OpenedUrls();
            new GameObject("About").AddComponent<HUBOverflowAboutController>().OnClickDaldedorCom();
            Assert.Equal(new[] { "https://www.publisher.example" }, urls);
        }

        // Job 15, at QuestManager.CompleteQuest (DailyQuestPanelParts needs the quest panel prefabs of the hub scene):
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
            // Job 17, at ContentItemGrantingServerUtils (ContentItemGrantingOverlay.ActivateAsync calls it for the boosters
        // MainMenuLoadOpenBoosters finds; the reveal needs the overlay's scene templates): each held booster is opened on
        // the server, its granted entry gets the pack's cards, and copies beyond a card's cap come back as dust.
        [Fact]
        public void HeldBoostersAreOpenedOnTheServerAndCopiesBeyondTheCapAreDusted()
        {
            var server = LocalServer.Instance;
            server.Boosters["st1_booster"] = 2;
            server.Random = new System.Random(7);
            var held = InventoryService.GetBoostersAsync(new Dictionary<string, int>(), null).Result;
            var granted = Enumerable.Range(0, 2).Select(i => new GrantedItem
            {
                itemData = new ItemData { itemType = ItemData.ItemType.BOOSTER, clientId = "st1_booster", amount = 1 }
            }).ToList();
            var grantedRef = new _CoreUtils.Ref<List<GrantedItem>>(granted);
            var total = new _CoreUtils.Ref<int>(0);

            ContentItemGrantingServerUtils.GetBoosterItemsAsync(held, grantedRef, total, ActionGroupType.AUTO_CLAIM_UNOPENED_BOOSTER).Wait();
            ContentItemGrantingServerUtils.DustAllItems(grantedRef, ActionGroupType.AUTO_CLAIM_UNOPENED_BOOSTER).Wait();

            Assert.Equal(2, total.Value);
            Assert.Empty(server.Boosters);
            var cards = granted.SelectMany(g => g.additionalItems).ToList();
            Assert.Equal(new[] { 6, 6 }, granted.Select(g => g.additionalItems.Count));
            // The starter deck already holds 4 of every card but energy, so each such copy is dusted; energy has no cap.
            foreach (var card in cards)
            {
                bool energy = server.Cards[card.clientId].category == "Energy";
                Assert.Equal(energy ? 0 : 1, card.dustResult.howManyTurnedToDust);
                Assert.Equal(energy ? -1 : 4, card.dustResult.maximumOwnedItems);
            }
            Assert.Equal(cards.Sum(c => c.dustResult.currencyRewarded), server.Currencies[CurrencyType.Trader]);
            Assert.True(server.Currencies[CurrencyType.Trader] > 0);
            Assert.All(granted, g => Assert.Equal(CurrencyType.NONE, g.dustResult.currencyType));
        }

        // Job 18, up to the last card's reveal (the results screen's Activate needs the hub's MainMenuController): the pack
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

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static LocText Label(string locId, GameObject parent)
        {
            var go = new GameObject(locId);
            go.transform.SetParent(parent.transform);
            go.AddComponent<TextMeshProUGUI>();
            var label = go.AddComponent<LocText>();
            label.startResourceId = locId;
            return label;
        }

        // Job 20: the profile's stats view shows the server's stats for its gameplay type and mode (a stat the server
        // lacks as 0) and redraws when the stats are refreshed. (The stand-in's TrackedStatType names no stat, so the
        // view's stat strings are numbers, which its enum parse accepts.)
        [Fact]
        public void ProfileStatsViewShowsServerStatsAndRedrawsOnRefresh()
        {
            var server = LocalServer.Instance;
            string key = TrackedStats.GetKey(GameplayType.Ranked, GameMode.Standard);
            server.Stats[key] = new TrackedStats { stats = { [(TrackedStatType)1] = 12 } };
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["stat_wins"] = "{0} wins", ["stat_losses"] = "{0} losses" });
            var manager = new GameObject("PlayerStats").AddComponent<PlayerStatsManager>();
            manager.StartCoroutine(manager.InitializeManager());
            Engine.RunFrames(2);

            var go = new GameObject("StatsView");
            go.SetActive(false);
            var view = go.AddComponent<PlayerStatsGameplayStatsView>();
            var wins = Label("stat_wins", go);
            var losses = Label("stat_losses", go);
            Set(view, "gameplayTypeString", "Ranked");
            Set(view, "gameModeString", "Standard");
            Set(view, "statList", new List<PlayerStatsGameplayStatsView.TrackedStatTypeLocTextPair>
            {
                new PlayerStatsGameplayStatsView.TrackedStatTypeLocTextPair { TrackedStatTypeString = "1", ValueDisplayer = wins },
                new PlayerStatsGameplayStatsView.TrackedStatTypeLocTextPair { TrackedStatTypeString = "2", ValueDisplayer = losses }
            });
            go.SetActive(true);
            Engine.Step();
            Assert.Equal(("12 wins", "0 losses"), (wins.GetComponent<TMP_Text>().text, losses.GetComponent<TMP_Text>().text));

            server.Stats[key].stats[(TrackedStatType)1] = 13;
            manager.UpdateStats(GameplayType.Ranked, GameMode.Standard);
            Engine.RunFrames(2);
            Assert.Equal("13 wins", wins.GetComponent<TMP_Text>().text);
        }

        // Job 14: the inbox screen shows each unseen message from the server (newest first) and marks it received there;
        // a message already seen stays hidden.
        [Fact]
        public void InboxScreenShowsUnseenMessagesAndMarksThemReceived()
        {
            var server = LocalServer.Instance;
            string Payload(string header) => JsonConvert.SerializeObject(new InboxDataPayload { headerTextId = header, bodyTextId = header + "_body" });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "old", createdOn = 1, data = { ["payload"] = Payload("inbox_old") } });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "seen", createdOn = 3, seenOn = 4, data = { ["payload"] = Payload("inbox_seen") } });
            server.InboxMessages.Add(new InboxMessageInfo { messageId = "new", createdOn = 2, data = { ["payload"] = Payload("inbox_new") } });
            var inbox = new GameObject("Inbox").AddComponent<InboxManager>();
            inbox.StartCoroutine(inbox.InitializeManager());

            var prefab = new GameObject("InboxItem");
            prefab.SetActive(false);
            var view = prefab.AddComponent<InboxMessageView>();
            foreach (string part in new[] { "_header", "_body" })
            {
                var text = new GameObject(part).AddComponent<TextMeshProUGUI>();
                text.transform.SetParent(prefab.transform);
                Set(view, part, text);
            }
            var go = new GameObject("InboxScreen");
            go.SetActive(false);
            var screen = go.AddComponent<HUBOverflowInboxController>();
            var content = new GameObject("Content").transform;
            var empty = new GameObject("Empty");
            Set(screen, "_inboxItemPrefab", prefab);
            Set(screen, "_inboxMessageScrollViewContent", content);
            Set(screen, "emptyInboxMessage", empty);
            go.SetActive(true);

            Assert.True(Engine.RunUntil(() => server.InboxMessages.All(m => m.receivedOn != 0 || m.seenOn != 0), 60));
            Engine.RunFrames(2);
            var shown = content.GetComponentsInChildren<InboxMessageView>();
            Assert.Equal(new[] { "new", "old" }, shown.Select(v => v.myInfo.messageId));
            Assert.Equal(new[] { "inbox_new", "inbox_new_body", "inbox_old", "inbox_old_body" }, shown.SelectMany(v => v.GetComponentsInChildren<TMP_Text>()).Select(t => t.text));
            Assert.Equal(0, server.InboxMessages.Single(m => m.messageId == "seen").receivedOn);
            Assert.False(empty.activeSelf);
        }
    }
}
