using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Jobs 54-55: match end and league.
    public class MatchEndTests : EngineTest
    {
        // Jobs 52 and 54: in a match against the bot, the Match scene's settings button opens the in-match settings, whose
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

        // Job 54 by play: in a match from the hub's Play, each side with one creature (a legal deck of one basic and its
        // energies), the player's active creature is given an energy each turn and attacks from its menu until the bot's
        // only creature is knocked out: the server ends the match, the results show, and Continue returns to the hub; no
        // error is logged in the match.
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
            int attacks = 0;
            RainierClientSDK.MatchService.receiveMatchOperationResult += (id, r, m) => attacks += r.playerOperation.operationType == "UseCard" ? 1 : 0;
            Click(endTurn);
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
            MatchResultsScreenOverlay overlay = null;
            Button button = null;
            Assert.True(Engine.RunUntil(() => (overlay = UnityEngine.Object.FindObjectOfType<MatchResultsScreenOverlay>())
                && (button = (Button)typeof(MatchResultsScreenOverlay).GetField("returnToMainMenuButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(overlay)).IsActive() && button.IsInteractable(), 2000, 0.05f));
            Click(button);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.instance.GetMainMenuSceneName() && RainierManager.instance._mainMenuController is MainMenuController hub && hub.isInitialized, 2000, 0.05f));
            Assert.Empty(errors);
        }

        // Job 54 rule: a reward icon handed to its counter flies to the counter and shrinks along its curve.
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

        // Job 55, from a returning player's hub, by clicks: the league tower (its season requested and populated as the hub
        // starts) opens from the top bar; the hub's season check has set the season's countdown, shown in weeks and days to
        // the shipped season's end (2099-12-31) as the shipped English table words them; the play menu's small timer shows
        // only in the season's last week.
        [Fact]
        public void LeagueTowerOpensFromTheTopBarWithItsSeasonCountdownInWeeksAndDays()
        {
            StandInServer.LocalServer.Instance.ReadNews.Add("news_1");
            var menu = SceneBuilding.Hub();
            var tower = menu.leagueTowerController;
            Click(menu.topController.GetComponentsInChildren<PersistentNavButtonGroup>().Single(b => b.navDestination == tower).navButton);
            Assert.True(Engine.RunUntil(() => menu.navigation.currentScreen == tower, 120));
            var left = new DateTime(2099, 12, 31, 0, 0, 0, DateTimeKind.Utc) - DateTime.UtcNow;
            Assert.Equal($"{left.Days / 7}w {left.Days % 7}d", tower.seasonTimer.timeLeftText.GetComponent<TextMeshProUGUI>().text);
            Assert.False(tower.playMenuTimer.gameObject.activeSelf);
        }

        // Job 55, refused: the player's season on the server (2) is past the current season of the config (1), so the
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

        // Job 55 rule: the season countdown (TimeLeftDisplay) shows the largest units left, and nothing below zero.
        [Fact]
        public void SeasonCountdownShowsTheLargestUnitsLeft()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["global_countdown_timer_wd"] = "{0}w {1}d",
                ["global_countdown_timer_dh"] = "{0}d {1}h",
                ["global_countdown_timer_hm"] = "{0}h {1}m",
                ["global_countdown_timer_s"] = "{0}s",
            });
            var go = new GameObject("SeasonTimer");
            var text = go.AddComponent<TextMeshProUGUI>();
            var timer = go.AddComponent<TimeLeftDisplay>();
            timer.timeLeftText = go.AddComponent<LocText>();

            var cases = new[] { (TimeSpan.FromHours(9 * 24 + 1), "1w 2d"), (new TimeSpan(2, 3, 10, 0), "2d 3h"), (new TimeSpan(0, 1, 30, 30), "1h 30m"), (TimeSpan.FromMinutes(-5), "0s") };
            foreach (var (left, shown) in cases)
            {
                timer.SetEndTime(DateTime.UtcNow + left);
                Assert.Equal(shown, text.text);
            }
        }
    }
}
