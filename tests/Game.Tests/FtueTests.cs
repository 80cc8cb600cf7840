using System;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using StandInServer;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // The tutorial state machine and its scripted match. FTUEManager's Animator runs the shipped controller
    // of the server's tutorial version (src/Resources/ftuecontrollers/FTUEController_1.json) with the game's FTUE states.
    public class FtueTests : EngineTest
    {
        // The program's start for a player at this tutorial checkpoint on the server (signed in as the debug login does, which
        // skips the consent flow), with the FTUE manager's Animator and its landscape battle window.
        private static (FTUEManager ftue, Animator fsm, FTUEManagerParts battle) Start(int checkpoint)
        {
            LocalServer.Instance.Profile.ftueCheckpoint = checkpoint;
            var ftue = StartProgram().GetComponentInChildren<FTUEManager>(true);
            GameManager.instance.GetComponentInChildren<LoginManager>(true).SkipDebug();
            var battle = (FTUEManagerParts)typeof(FTUEManager).GetField("landscapeParts", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ftue);
            return (ftue, ftue.GetComponent<Animator>(), battle);
        }

        private static bool In(Animator fsm, string state) => fsm.GetCurrentAnimatorStateInfo(0).IsName(state);

        private static bool Talking() => UnityEngine.Object.FindObjectOfType<DialogueManagerParts>()?.floatingChatbox.activeSelf == true;

        // Taps through the dialogue of the tutorial's state once it shows (a click on its full-screen tap target).
        private static void TapThrough(Animator fsm, string state)
        {
            Assert.True(Engine.RunUntil(Talking, 10));
            var target = UnityEngine.Object.FindObjectOfType<DialogueManagerParts>().invisibleTarget;
            for (int tap = 0; tap < 4 && In(fsm, state); tap++)
            {
                Assert.True(target.raycastTarget);
                Click(target.GetComponent<UnityEngine.UI.Button>());
                Engine.RunFrames(3);
            }
            Assert.False(target.raycastTarget);
        }

        // A new player (checkpoint 0) gets the tutorial from the program's start: once the main menu is up its
        // Animator runs the setup (the tutorial deck saved), the opening dialogue (tapped through), the forced play screen and
        // checkpoint 1 (saved on the server before the graph moves on), then the first battle's window, whose Play button
        // sets the tutorial match's sides and starts the forced PVE match: the Match scene loads, the scripted opponent
        // concedes (the server's match ends), the game's end returns to the main menu, checkpoint 2 is saved and the
        // closing dialogue completes the tutorial (final checkpoint saved, the Animator stopped).
        [Fact]
        public void NewPlayerRunsTheTutorialFromTheStartThroughTheForcedMatchToCompletion()
        {
            var (ftue, fsm, battle) = Start(0);
            Assert.True(Engine.RunUntil(() => In(fsm, "Welcome"), 5000));
            Assert.True(ftue.runFTUE);
            Assert.Equal("FTUEController_1", fsm.runtimeAnimatorController.name);
            var decks = new Dictionary<string, SharedSDKUtils.DeckInfo>();
            RainierClientSDK.Inventory.InventoryService.deck.GetCachedCollections(ref decks);
            Assert.Contains(decks.Values, d => d.deckDefinitionID == "ftue_deck" && d.size == 20 && d.cards["st1_5"] == 12);

            TapThrough(fsm, "Welcome");
            Assert.True(Engine.RunUntil(() => In(fsm, "BattleWindow"), 30));
            Assert.Equal(1, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.Equal(1, ftue.checkpoint);
            Assert.True(battle.battleCanvas.activeSelf);
            Assert.True(OverlayManager.instance.IsCurrentOverlay(battle.battleOverlay));

            Click(battle.playButton);
            Assert.False(battle.battleCanvas.activeSelf || battle.playButton.IsActive());
            Assert.True(Engine.RunUntil(() => In(fsm, "ForceMatch"), 5));
            var player = LocalServer.Instance.Matches.OfflineSetup.player;
            Assert.Equal(("ftue_deck", 20, "coin_basic"), (player.deckInfo.deckDefinitionID, player.deckInfo.size, player.deckInfo.coin));
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Match_Landscape", 60));
            var match = LocalServer.Instance.Matches.Lookup[NetworkMatchController.currentMatchID];
            Assert.Equal("PVE", match.matchDetails.gameplayType);
            // The coin flip of the tutorial's coin lands (its result shown) before the scripted opponent's concession ends the match.
            var coinResult = ((LANNOLIX.Localization.LocText)typeof(CoinFlipOverlay).GetField("resultText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MatchManager.instance.coinFlip)).GetComponent<TMPro.TMP_Text>();
            Assert.True(Engine.RunUntil(() => coinResult.text is "Heads" or "Tails", 300));
            Assert.True(Engine.RunUntil(() => In(fsm, "WaitForGameOver"), 120));
            Assert.Equal(MatchInfo.MatchState.Ended, match.matchState);

            // The game's end (the offline outro) brings the main menu back, where the tutorial saves checkpoint 2 and closes.
            Assert.True(Engine.RunUntil(() => In(fsm, "Farewell"), 1200));
            Assert.Equal("MainMenu_3_Landscape", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(2, LocalServer.Instance.Profile.ftueCheckpoint);
            TapThrough(fsm, "Farewell");
            Assert.True(Engine.RunUntil(() => !fsm.enabled, 10));
            Assert.Equal(3, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.False(ftue.runFTUE);
        }

        public override void Dispose()
        {
            Rainier.Deck.DeckValidation.DeckValidationUtils.ClearCache();
            NetworkMatchController.Clear();
            base.Dispose();
        }

        // A player who saved checkpoint 1 resumes at the battle window, whose Skip button saves checkpoint 2 (the
        // window closes) and the closing dialogue completes the tutorial, which saves the final checkpoint and stops the
        // Animator; a player at the final checkpoint then starts with no tutorial (no dialogue, no controller).
        [Fact]
        public void TutorialResumesAtTheBattleWindowIsSkippedToCompletionAndNotRunOnceDone()
        {
            var (ftue, fsm, battle) = Start(1);
            Assert.True(Engine.RunUntil(() => In(fsm, "BattleWindow") && battle.battleCanvas.activeSelf, 5000));
            Click(battle.skipThisButton);
            Assert.True(Engine.RunUntil(() => In(fsm, "Farewell"), 10));
            Assert.Equal(2, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.False(battle.battleCanvas.activeSelf);
            TapThrough(fsm, "Farewell");
            Assert.True(Engine.RunUntil(() => !fsm.enabled, 10));
            Assert.Equal(3, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.False(ftue.runFTUE);

            Engine.Reset();
            var (again, againFsm, _) = Start(3);
            bool talked = false;
            Assert.True(Engine.RunUntil(() => (talked |= Talking()) || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.StartsWith("MainMenu") && !again.runFTUE, 5000));
            Engine.RunFrames(60);
            Assert.False(talked || Talking() || again.runFTUE);
            Assert.Null(againFsm.runtimeAnimatorController);
            Assert.Equal(3, LocalServer.Instance.Profile.ftueCheckpoint);
        }
    }
}
