using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LANNOLIX.PTCS;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.Quest.Responses;
using StandInServer;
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
    }
}
