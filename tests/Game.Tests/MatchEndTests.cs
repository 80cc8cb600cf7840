using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLIX.Localization;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.source.DataTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Match end and league.
    public class MatchEndTests : EngineTest
    {
        // In a match against the bot, the Match scene's settings button opens the in-match settings, whose
        // sliders set the music and effects volumes; its concede asks first and yes concedes (the server answers with the
        // end-game result): the results scene shows the result, and past the stats page its return button fades out through
        // the transition manager and loads the main menu once; a second click is not taken.
        [Fact]
        public void SettingsSetTheVolumesAndConcedeShowsTheResultsWhoseButtonReturnsToTheMainMenuOnce()
        {
            SceneBuilding.MatchInScene();
            var settings = UnityEngine.Object.FindObjectOfType<BattleSettings>(true);
            Assert.False(settings.gameObject.activeSelf);
            Click(UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == "SettingsButton"));
            Assert.True(settings.gameObject.activeSelf);
            Slider Part(string name) => settings.transform.Find(name).GetComponent<Slider>();
            Part("MusicVolume").value = 0.3f;
            Part("SFXVolume").value = 0.6f;
            Assert.Equal((0.3f, 0.6f), (RainierAudio.GlobalMusicVolume_Static, RainierAudio.GlobalSFXVolume_Static));
            Click(settings.transform.Find("Concede").GetComponent<Button>());
            Assert.False(settings.gameObject.activeSelf);
            Button yes = null;
            Assert.True(Engine.RunUntil(() => (yes = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>()?.text == "i_give_up")) != null, 100, 0.05f));
            Click(yes);
            MatchResultsScreenOverlay overlay = null;
            T Field<T>(string field) => (T)typeof(MatchResultsScreenOverlay).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(overlay);
            Assert.True(Engine.RunUntil(() => (overlay = UnityEngine.Object.FindObjectOfType<MatchResultsScreenOverlay>()) && Field<AnimatedSetActive>("screenAnim").GetComponent<Animator>().GetBool("Visible"), 400, 0.05f));
            var button = Field<Button>("returnToMainMenuButton");
            var transitions = TransitionManager.instance;
            int loads = 0;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => loads++;
            SceneManager.sceneLoaded += onLoaded;
            Assert.True(Engine.RunUntil(() => button.IsActive() && button.IsInteractable(), 400, 0.05f));
            Click(button);
            Assert.True(transitions.InTransition());
            Assert.False(button.interactable);
            Assert.True(Engine.RunUntil(() => !transitions.InTransition(), 100, 0.02f));
            Assert.Equal(GameManager.instance.GetMainMenuSceneName(), SceneManager.GetActiveScene().name);
            Assert.Equal(1, loads);
        }

        // By play: in a match from the hub's Play, each side with one creature (a legal deck of one basic and its
        // energies), the player's active creature is given an energy each turn and attacks from its menu until the bot's
        // only creature is knocked out: the server ends the match, the results show (each side's stats as played), and
        // Continue returns to the hub; no error is logged in the match.
        [Fact]
        public void AKnockOutOfTheLastCreatureShowsTheResultsAndContinueReturnsToTheHub()
        {
            var server = StandInServer.LocalServer.Instance;
            var deck = server.Decks["starter-deck"].cards;
            deck.Clear();
            deck["st1_1"] = 1;
            deck["st1_5"] = 59;
            server.OwnedCards["st1_5"] = 59;
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log && type != LogType.Warning && SceneManager.GetActiveScene().name.StartsWith("Match")) errors.Add(text); };
            // What each side's attacks dealt and the coin flips it won (the opening flip is the player's coin), the player's first.
            int attacks = 0;
            var dealt = new int[2];
            var won = new int[2];
            RainierClientSDK.MatchService.receiveMatchOperationResult += (id, r, m) =>
            {
                attacks += r.playerOperation.operationType == "UseCard" ? 1 : 0;
                dealt[r.playerOperation.operationType == "UseCard" ? 0 : 1] += r.actionModifications.OfType<MatchLogic.ApplyDamageModification>().SelectMany(d => d.appliedDamageDeltas).Sum(d => d.damageAmount);
                foreach (var flip in r.actionModifications.OfType<MatchLogic.CoinFlipModification>())
                {
                    won[0] += flip.headsCount;
                    won[1] += flip.flipResults.Length - flip.headsCount;
                }
            };
            SceneBuilding.MatchInScene();
            var match = server.Matches.Lookup[NetworkMatchController.currentMatchID];
            var board = match.GetBoardState();
            var manager = MatchManager.instance;
            var menu = manager.attackOverlay;
            void Settle(Func<bool> until) => Assert.True(Engine.RunUntil(() => until() && !MatchNetworkParser.PerformingAnimations(), 4000, 0.05f));
            var basic = board.p1Hand.Single(c => c.cardSourceID == "st1_1");
            var active = manager.GetCard(basic.entityID);
            var zone = manager.board.GetPlayer(PlayerID.LOCAL).active;
            Assert.True(((PlayerCardDropTarget[])typeof(PlayerCardOwner).GetField("myDropTargets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(zone))[0].OnReceiveDrop(active));
            Settle(() => board.p1Active == basic && active.owner == zone);
            var endTurn = manager.MatchInfoSidebar.EndTurnButton.EndButtonTransform.GetComponent<Button>();
            var tap = new TouchInfo(Vector3.zero, null, false);
            Button Yes() => UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.IsActive() && b.GetComponentInChildren<TMP_Text>()?.text == "Global_Yes");
            Click(endTurn);
            // A tap on the opponent's creature opens its inspection, whose close button closes it.
            Settle(() => manager.currentState == MatchManager.MatchState.LocalTurn);
            var opponent = manager.GetCard(board.p2Active.entityID);
            opponent.interactions.OnDown(tap);
            opponent.interactions.OnUp(tap);
            var inspection = UnityEngine.Object.FindObjectOfType<StackCardOverlay>();
            Assert.True(inspection.isOpen && inspection.IsCardBeingInspected(opponent));
            Settle(() => !opponent.positioner.isAnimating);
            Click(F<Button>(inspection, "closeButton"));
            Assert.False(inspection.isOpen);
            for (int turn = 0; turn < 4 && match.matchState != RainierClientSDK.MatchInfo.MatchState.Ended; turn++)
            {
                Settle(() => manager.currentState == MatchManager.MatchState.LocalTurn && endTurn.IsActive() && endTurn.IsInteractable());
                var energy = board.p1Hand.First(c => c.cardSourceID == "st1_5");
                Assert.True(active.GetComponentInChildren<AttachCardDropTarget>().OnReceiveDrop(manager.GetCard(energy.entityID)));
                Settle(() => energy.parent == basic && !active.AreAttachmentsBusy() && !active.positioner.isAnimating);
                active.interactions.OnDown(tap);
                active.interactions.OnUp(tap);
                Assert.True(menu.isOpen && menu.currentCard == active);
                var attack = menu.AttackOptions.Last(o => o.ButtonTransform.GetComponent<Button>().interactable).ButtonTransform.GetComponent<Button>();
                Click(attack);
                // With energy left in the hand the attack asks first: yes.
                Click(Yes());
                Settle(() => attacks == turn + 1);
                if (match.matchState == RainierClientSDK.MatchInfo.MatchState.Ended) break;
                // Ending the turn with moves left asks first: yes.
                Click(endTurn);
                Click(Yes());
                Assert.True(Engine.RunUntil(() => manager.currentState == MatchManager.MatchState.OpponentTurn, 4000, 0.05f));
            }
            Assert.Equal(RainierClientSDK.MatchInfo.MatchState.Ended, match.matchState);
            Assert.Empty(board.GetMatchEntities(MatchLogic.BoardPos.P2FocusA));
            // The results stay up once the outro has unloaded the match: the stats page (not tappable before it shows) shows
            // each stat's count, a tap on it moves on to the reward counters, and Continue returns to the hub.
            MatchResultsScreenOverlay overlay = null;
            Assert.True(Engine.RunUntil(() => overlay = UnityEngine.Object.FindObjectOfType<MatchResultsScreenOverlay>(), 400, 0.05f));
            var stats = F<MatchResultsStats>(overlay, "matchStatsScreen");
            var statsPage = F<AnimatedSetActive>(stats, "visibilityController");
            Assert.False(statsPage.transform.Find("Tap").GetComponent<Button>().IsActive());
            Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("Match_Landscape").isLoaded, 400, 0.05f));
            Engine.RunFrames(60, 0.05f);
            Assert.True(overlay && statsPage.GetComponent<Animator>().GetBool("Visible"));
            // Each side's page shows the damage its attacks dealt, its coin flips won and its card that dealt the most.
            Assert.True(dealt[0] >= 60 && won.Sum() == 1);
            string mvp = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase("st1_1").GetImageAssetBundleName();
            foreach (var (page, side) in new[] { ("playerStats", 0), ("opponentStats", 1) })
            {
                var shown = F<MatchResultsStatsPage>(stats, page);
                string Count(string entry) => F<LocText>(F<StatPageEntry>(shown, entry), "statCountDisplay").GetComponent<TMP_Text>().text;
                Assert.Equal((dealt[side].ToString(), won[side].ToString(), dealt[side] > 0 ? mvp : null), (Count("totalDamageStat"), Count("coinFlipStat"), F<CardBasicGraphicLoader>(shown, "mvpCardGraphic").LoadedBundleName));
            }
            Click(statsPage.transform.Find("Tap").GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => !statsPage.GetComponent<Animator>().GetBool("Visible"), 40, 0.05f));
            Assert.NotEqual("", F<LocText>(overlay.rewards, "coinCount").GetComponent<TMP_Text>().text);
            Click(F<Button>(overlay, "returnToMainMenuButton"));
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.instance.GetMainMenuSceneName() && RainierManager.instance._mainMenuController is MainMenuController hub && hub.isInitialized, 2000, 0.05f));
            Assert.Empty(errors);
        }

        private static T F<T>(object holder, string field) => (T)holder.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(holder);

        // A reward icon handed to its counter flies to the counter and shrinks along its curve.
        [Fact]
        public void RewardIconFliesToItsNewParentOnce()
        {
            var counter = new GameObject("CoinCounter").transform;
            var icon = new GameObject("CoinIcon").AddComponent<MatchRewardIcon>();
            icon.curve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            icon.transform.localPosition = new Vector3(5f, 2f, 0f);
            Engine.Step();

            icon.transform.SetParent(counter, false);
            Engine.RunFrames(30);
            Assert.InRange(icon.transform.localPosition.y, 0.5f, 1.9f);

            icon.transform.SetParent(null, false);
            icon.transform.SetParent(counter, false);
            Engine.RunFrames(90);
            Assert.True(icon.transform.localPosition.magnitude < 0.1f, icon.transform.localPosition.ToString());
            Assert.True(icon.transform.localScale.x < 0.05f);
        }

        // From a returning player's hub, by clicks, with a season (the server's config) ending in three days, league 1
        // reached (150 points) with a medal (500 coins) and league 2 not, keeping boosters for the season: the league tower
        // opens from the top bar with its countdown in days and hours as the shipped English table words them (the play menu's
        // small timer shows in the last week), its season points and its progress bar's current and best points. League 1's
        // rewards show its name, the slot's amount and the claim button, whose claim the server grants (shown in the granting
        // overlay, held on the server); the rebuilt tower's league 1 then shows them collected, with no claim; league 2's tell
        // what to reach, with no claim. The season rewards (in their own view, not the league's) and the season info open from
        // their buttons.
        [Fact]
        public void LeagueTowerShowsItsCountdownAndEachLeaguesRewardsWithTheirClaimAndOpensTheSeasonsRewardsAndInfo()
        {
            var server = StandInServer.LocalServer.Instance;
            string folder = Path.Combine(DataFolder, "ServerConfig");
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var end = DateTime.UtcNow.Date.AddDays(3);
            var season = JObject.Parse(File.ReadAllText(Path.Combine(folder, "season_1_1.0.json")));
            var content = season["values"][0]["content"];
            content["endDate"] = end.ToString("yyyy-MM-dd");
            JObject Prize(string id, int type) => new JObject { ["prizeID"] = id, ["prizeType"] = type };
            content["seasonEndRewardsContent"]["seasonRewards"] = new JObject { ["league_1"] = new JArray(Prize("coins_500", 1), Prize("bundle_st1_triple", 0)), ["league_2"] = new JArray(Prize("bundle_st1_double", 1)) };
            File.WriteAllText(Path.Combine(folder, "season_1_1.0.json"), season.ToString());
            server.ConfigLoader = new SharedLogicUtils.Config.LocalConfigLoader(folder, false);
            server.Season.exp = server.Season.highestExp = 150;
            var menu = SceneBuilding.HubNewsRead();
            var tower = menu.leagueTowerController;
            Click(menu.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == tower).navButton);
            Assert.True(Engine.RunUntil(() => menu.navigation.currentScreen == tower, 120));
            var left = end - DateTime.UtcNow;
            Assert.Equal($"{left.Days}d {left.Hours}h", tower.seasonTimer.timeLeftText.GetComponent<TextMeshProUGUI>().text);
            Assert.True(tower.playMenuTimer.gameObject.activeSelf);
            Assert.Equal("150 Season Points", tower.rankPointsText.GetComponent<TMP_Text>().text);
            var bar = tower.leagueTowerLayout.GetComponentInChildren<LeagueTowerProgressBarParts>();
            Assert.Equal(("150 Points", "Best: 150"), (bar.currentProgressText.GetComponent<TMP_Text>().text, bar.bestProgressText.GetComponent<TMP_Text>().text));

            var overlays = menu.overlays;
            var rewards = overlays.rewardsOverlay;
            var league = rewards.GetComponentInChildren<LeagueRewardsCustomView>(true);
            string Text(string path) => rewards.transform.Find(path).GetComponent<TMP_Text>().text;
            List<Button> LeagueButtons() => tower.leagueTowerLayout.GetComponentsInChildren<LeagueRankGroupParts>().Where(r => r.leagueRewardsButton && r.leagueRewardsButton.IsActive()).Select(r => r.leagueRewardsButton).ToList();
            var leagueButtons = LeagueButtons();
            Assert.Equal(2, leagueButtons.Count);
            Click(leagueButtons[0]);
            Engine.RunFrames(20);
            Assert.True(league.gameObject.activeInHierarchy);
            Assert.Equal("League 1 Rewards", Text("Generic/League/Name"));
            Assert.Equal("x500", rewards.GetComponentInChildren<ProductItemSummarySlot>().GetComponentInChildren<TMP_Text>().text);
            long soft = server.Currencies[CurrencyType.Soft];
            Click(ButtonOf(rewards, "Generic/League/Claim"));
            Assert.True(Engine.RunUntil(() => overlays.currentOverlay is ContentItemGrantingOverlay, 300));
            Assert.True(Engine.RunUntil(() => overlays.contentItemGrantingOverlay.currentItem is ContentItemRewardController_Currency, 300));
            Assert.Equal((soft + 500, "coins_500"), (server.Currencies[CurrencyType.Soft], server.Season.claimedPrizes.Single()));
            CloseOverlays();
            Assert.True(Engine.RunUntil(() => !leagueButtons[0], 60));
            leagueButtons = LeagueButtons();
            Click(leagueButtons[0]);
            Engine.RunFrames(20);
            Assert.Equal("Rewards collected", Text("Generic/League/Status"));
            Assert.False(ButtonOf(rewards, "Generic/League/Claim").IsActive());
            CloseOverlays();

            Click(leagueButtons[1]);
            Engine.RunFrames(20);
            Assert.Equal(("League 2 Rewards", "Reach League 2 to collect"), (Text("Generic/League/Name"), Text("Generic/League/Status")));
            Assert.False(ButtonOf(rewards, "Generic/League/Claim").IsActive());
            CloseOverlays();

            Click(ButtonOf(tower, "SeasonRewards"));
            Engine.RunFrames(20);
            Assert.True(rewards.GetComponentInChildren<SeasonRewardsCustomView>(true).gameObject.activeInHierarchy);
            Assert.False(league.gameObject.activeInHierarchy);
            Assert.Equal("x3", rewards.GetComponentInChildren<ProductItemSummarySlot>().GetComponentInChildren<TMP_Text>().text);
            CloseOverlays();
            Click(ButtonOf(tower, "SeasonInfo"));
            Engine.RunFrames(20);
            Assert.True(overlays.IsCurrentOverlay(overlays.infoPopup));
            Assert.Equal("Ranked", overlays.infoPopup.headerText.GetComponent<TMP_Text>().text);
        }

        // Refused: the player's season on the server (2) is past the current season of the config (1), so the
        // league tower's button leaves the hub where it is and the popup tells the feature is unavailable.
        [Fact]
        public void LeagueTowerRefusesEntryWhenThePlayersSeasonIsPastTheCurrentOne()
        {
            StandInServer.LocalServer.Instance.ReadNews.Add("news_1");
            StandInServer.LocalServer.Instance.Season.seasonIndex = 2;
            var menu = SceneBuilding.Hub();
            var tower = menu.leagueTowerController;
            var popup = RainierManager.instance.genericModalPopup.Drawer;
            Assert.False(popup.IsOpen);
            Click(menu.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == tower).navButton);
            Engine.RunFrames(30);
            Assert.Same(menu.playScreenController, menu.navigation.currentScreen);
            Assert.True(popup.IsOpen);
            Assert.Equal("feature_not_available", popup.GetComponentInChildren<SimpleMessageModalOption>().GetComponentInChildren<TextMeshProUGUI>().text);
        }

        // The season countdown (TimeLeftDisplay) shows the largest units left, as the shipped English table words
        // them, and nothing below zero.
        [Fact]
        public void SeasonCountdownShowsTheLargestUnitsLeft()
        {
            using (var table = new StreamReader(new System.IO.Compression.GZipStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "content", "base", "en.gzip")), System.IO.Compression.CompressionMode.Decompress)))
                LocalizationManager.Instance.SetLocalizationTable(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(table.ReadToEnd()));
            var go = new GameObject("SeasonTimer");
            var text = go.AddComponent<TextMeshProUGUI>();
            var timer = go.AddComponent<TimeLeftDisplay>();
            timer.timeLeftText = go.AddComponent<LocText>();

            var cases = new[] { (TimeSpan.FromHours(9 * 24 + 1), "1w 2d"), (new TimeSpan(2, 3, 10, 0), "2d 3h"), (new TimeSpan(0, 1, 30, 30), "1h 30m"), (TimeSpan.FromSeconds(270.5), "4m 30s"), (TimeSpan.FromMinutes(-5), "0s") };
            foreach (var (left, shown) in cases)
            {
                timer.SetEndTime(DateTime.UtcNow + left);
                Assert.Equal(shown, text.text);
            }
        }
    }
}
