using System;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.AssetBundleSystem;
using StandInServer;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Jobs 56-57: the tutorial state machine and its scripted match. FTUEManager's Animator runs the shipped controller
    // of the server's tutorial version (src/Resources/ftuecontrollers/FTUEController_1.json) with the game's FTUE states.
    public class FtueTests : EngineTest
    {
        // The main menu scene as the tutorial finds it (portrait), after the start-up (MatchmakingTests.StartHub):
        // RainierManager's main menu controller with its navigation, blockers and the shop screen's drag detection; the
        // overlay manager with its input blocker and overflow menu; the dialogue manager with its parts (the floating
        // chatbox the controller's lines use); the avatar manager; and the FTUE manager with its Animator (off until the
        // main menu is up) and its battle window. Its final checkpoint is set as the controller's setup state gives it, since FTUEManager reads it
        // before loading the controller.
        private static (FTUEManager ftue, Animator fsm, FTUEManagerParts battle, DialogueManager dialogue, OverlayManager overlays) MainMenu(int checkpoint)
        {
            Screen.width = 1080;
            Screen.height = 1920;
            LocalServer.Instance.Profile.ftueCheckpoint = checkpoint;
            T Hidden<T>(string name) where T : Component
            {
                var go = new GameObject(name);
                go.SetActive(false);
                return go.AddComponent<T>();
            }
            MatchmakingTests.StartHub();
            new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            new GameObject("Avatars").AddComponent<AvatarManager>();
            var rainier = new GameObject("Rainier").AddComponent<RainierManager>();
            rainier.popupBlocker = Hidden<ClickBlocker>("PopupBlocker");
            var menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
            menu.enabled = false;
            menu.navigation = Make<MainMenuNavigation_P>("Navigation");
            Set(menu.navigation, "screenHolderB", Make<MainMenuNavigationScreenHolder>("HolderB"));
            menu.blocker = Hidden<ClickBlocker>("Blocker");
            menu.overlayBlocker = Hidden<ClickBlocker>("OverlayBlocker");
            menu.shopScreenButtonController = Hidden<ShopScreenButtonController>("ShopButtons");
            menu.shopScreenButtonController.DragDetection = Hidden<DragDetection>("Drag");
            menu.leagueTowerController = Hidden<HUBLeagueTowerController>("LeagueTower");
            var overlays = menu.overlays = new GameObject("Overlays").AddComponent<OverlayManager>();
            overlays.gameObject.AddComponent<InvisibleUIRaycastTarget>();
            overlays.overflowMenu = Hidden<HUBOverflowMenuController>("Overflow");
            Set(overlays.overflowMenu, "_myOverlayScreenGroup", Hidden<OverlayScreenGroup>("OverflowGroup"));

            var dialogue = new GameObject("Dialogue").AddComponent<DialogueManager>();
            dialogue.enabled = false;
            foreach (string field in new[] { "portraitParts", "landscapeParts" })
            {
                var parts = Hidden<DialogueManagerParts>(field);
                foreach (string box in new[] { "canvas", "floatingChatbox", "floatingArrow", "avatarUpBox", "avatarUpArrow", "avatarDownBox", "avatarDownArrow", "overflowButton" })
                    Set(parts, box, new GameObject(box, typeof(RectTransform)));
                parts.floatingText = Text("floatingText", parts.transform);
                parts.professor = Make<BIO_AvatarView>("Professor");
                Set(parts.professor, "frameAnimator", parts.professor.gameObject.AddComponent<Animator>());
                parts.invisibleTarget = Make<InvisibleUIRaycastTarget>("TapTarget");
                Set(dialogue, field, parts);
            }
            dialogue.StartCoroutine(dialogue.InitializeManager());

            var go = new GameObject("FTUE");
            go.SetActive(false);
            var fsm = go.AddComponent<Animator>();
            fsm.enabled = false;
            var ftue = go.AddComponent<FTUEManager>();
            FTUEManagerParts battle = null;
            foreach (string field in new[] { "portraitParts", "landscapeParts" })
            {
                var p = new GameObject(field).AddComponent<FTUEManagerParts>();
                p.battleCanvas = new GameObject("BattleCanvas");
                p.battleOverlay = Make<OverlayScreenGroup>("BattleOverlay");
                p.battleOverlay.blurOnOpen = false;
                p.battleOverlay.gameObject.AddComponent<EnabledAnimation>();
                p.battleOverlay.gameObject.AddComponent<AnimatedSetActive>();
                p.battleText = Text("BattleText", p.transform);
                p.battleCountText = Text("BattleCount", p.transform);
                p.playButton = Make<UnityEngine.UI.Button>("Play", p.transform);
                p.skipThisButton = Make<UnityEngine.UI.Button>("SkipThis", p.transform);
                p.skipAllButton = Make<UnityEngine.UI.Button>("SkipAll", p.transform);
                Set(ftue, field, p);
                battle = battle ?? p;
            }
            Set(ftue, "headerLocID", "ftue_battle_header");
            go.SetActive(true);
            ftue.SetupCheckpoints(1, 2, 2, 2, 3);
            ftue.StartCoroutine(ftue.InitializeManager());
            Assert.True(Engine.RunUntil(() => ftue.isInitialized && dialogue.isInitialized, 30));
            return (ftue, fsm, battle, dialogue, overlays);
        }

        private static bool In(Animator fsm, string state) => fsm.GetCurrentAnimatorStateInfo(0).IsName(state);

        // Jobs 56-57: a new player (checkpoint 0) gets the tutorial from the program's start: once the main menu is up its
        // Animator runs the setup (the tutorial deck saved), the opening dialogue (tapped through), the forced play screen and
        // checkpoint 1 (saved on the server before the graph moves on), then the first battle's window, whose Play button
        // sets the tutorial match's sides and starts the forced PVE match: the Match scene loads, the scripted opponent
        // concedes (the server's match ends), the game's end returns to the main menu, checkpoint 2 is saved and the
        // closing dialogue completes the tutorial (final checkpoint saved, the Animator stopped).
        [Fact]
        public void NewPlayerRunsTheTutorialFromTheStartThroughTheForcedMatchToCompletion()
        {
            Player.SceneContent.StartGame();
            Engine.Step();
            var ftue = GameManager.instance.GetComponentInChildren<FTUEManager>(true);
            ftue.SetupCheckpoints(1, 2, 2, 2, 3); // as the controller's setup state gives them (read before it loads)
            GameManager.instance.GetComponentInChildren<LoginManager>(true).SkipDebug();
            var fsm = ftue.GetComponent<Animator>();
            Assert.True(Engine.RunUntil(() => In(fsm, "Welcome"), 5000));
            Assert.True(ftue.runFTUE);
            Assert.Equal("FTUEController_1", fsm.runtimeAnimatorController.name);
            var decks = new Dictionary<string, SharedSDKUtils.DeckInfo>();
            RainierClientSDK.Inventory.InventoryService.deck.GetCachedCollections(ref decks);
            Assert.Contains(decks.Values, d => d.deckDefinitionID == "ftue_deck" && d.size == 20 && d.cards["st1_5"] == 12);

            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<DialogueManagerParts>()?.floatingChatbox.activeSelf == true, 10));
            for (int tap = 0; tap < 4 && In(fsm, "Welcome"); tap++)
            {
                DialogueManager.instance.NextSpeaker();
                Engine.RunFrames(3);
            }
            Assert.True(Engine.RunUntil(() => In(fsm, "BattleWindow"), 30));
            Assert.Equal(1, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.Equal(1, ftue.checkpoint);
            var battle = (FTUEManagerParts)typeof(FTUEManager).GetField("landscapeParts", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ftue);
            Assert.True(battle.battleCanvas.activeSelf);
            Assert.True(OverlayManager.instance.IsCurrentOverlay(battle.battleOverlay));

            ftue.PlayBattle();
            Assert.False(battle.battleCanvas.activeSelf);
            Assert.True(Engine.RunUntil(() => In(fsm, "ForceMatch"), 5));
            var player = LocalServer.Instance.Matches.OfflineSetup.player;
            Assert.Equal(("ftue_deck", 20), (player.deckInfo.deckDefinitionID, player.deckInfo.size));
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Match_Landscape", 60));
            var match = LocalServer.Instance.Matches.Lookup[NetworkMatchController.currentMatchID];
            Assert.Equal("PVE", match.matchDetails.gameplayType);
            Assert.True(Engine.RunUntil(() => In(fsm, "WaitForGameOver"), 120));
            Assert.Equal(MatchInfo.MatchState.Ended, match.matchState);

            // The game's end (the offline outro) brings the main menu back, where the tutorial saves checkpoint 2 and closes.
            Assert.True(Engine.RunUntil(() => In(fsm, "Farewell"), 600));
            Assert.Equal("MainMenu_3_Landscape", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(2, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<DialogueManagerParts>()?.floatingChatbox.activeSelf == true, 10));
            for (int tap = 0; tap < 3 && In(fsm, "Farewell"); tap++)
            {
                DialogueManager.instance.NextSpeaker();
                Engine.RunFrames(3);
            }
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

        // Job 56: a player who saved checkpoint 2 (the first battle over) resumes at the closing dialogue and completes
        // the tutorial, which saves the final checkpoint and stops the Animator; a player at the final checkpoint then
        // gets no tutorial.
        [Fact]
        public void TutorialResumesAtTheSavedCheckpointCompletesAndIsSkippedOnceDone()
        {
            var (ftue, fsm, _, dialogue, _) = MainMenu(2);
            fsm.enabled = true;
            Assert.True(Engine.RunUntil(() => In(fsm, "Farewell"), 10));
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<DialogueManagerParts>()?.floatingChatbox.activeSelf == true, 10));
            for (int tap = 0; tap < 3 && In(fsm, "Farewell"); tap++)
            {
                dialogue.NextSpeaker();
                Engine.RunFrames(3);
            }
            Assert.True(Engine.RunUntil(() => !fsm.enabled, 10));
            Assert.Equal(3, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.False(ftue.runFTUE);
            Assert.Null(fsm.runtimeAnimatorController);

            Engine.Reset();
            var (again, againFsm, _, _, _) = MainMenu(3);
            Assert.False(again.runFTUE);
            Assert.Null(againFsm.runtimeAnimatorController);
        }

        // Job 57: a scripted tutorial step moves the bot's card from its hand to its active spot in the server's match, then fires
        // the tutorial's NextState.
        [Fact]
        public void TutorialBotStepPlacesItsCardThenAdvancesTheTutorial()
        {
            var match = LocalServer.Instance.Matches.Create("starter-deck", GameplayType.PVE.ToString(), GameMode.Standard.ToString());
            LocalServer.Instance.Matches.ReadyUp(match.matchId);
            LocalServer.Instance.RunPending();
            var results = new List<PlayerOperation>();
            Action<string, MatchOperationResult, List<ActionModification>> onResult = (id, r, m) => results.Add(r.playerOperation);
            MatchService.receiveMatchOperationResult += onResult;
            try
            {
                var fsm = new GameObject("FTUEController").AddComponent<Animator>();
                var step = ScriptableObject.CreateInstance<FTUEAIPlace>();
                Set(step, "fromPos", PlayerPos.HAND);
                Set(step, "fromID", "ST1_1");
                Set(step, "toPos", PlayerPos.ACTIVE);

                step.OnStateEnter(fsm, default, 0);
                Assert.True(Engine.RunUntil(() => results.Count > 0, 10));
                var placed = LocalServer.Instance.Matches.Lookup[match.matchId].GetBoardState().p2Active;
                Assert.Equal(("BotPlaceCardBySearch:" + BoardPos.P2FocusA, "st1_1", placed.entityID), (results[0].operationType, placed.cardSourceID, results[0].originEntityID));
                Assert.False(fsm.GetBool("NextState"));
                Assert.True(Engine.RunUntil(() => fsm.GetBool("NextState"), 90));

                // A step for the other orientation only passes the tutorial on.
                var otherOrientation = ScriptableObject.CreateInstance<FTUEAIEndTurn>();
                otherOrientation.orientation = Screen.width > Screen.height ? RainierStateMachineBehaviour.Orientation.Portrait : RainierStateMachineBehaviour.Orientation.Landscape;
                fsm.ResetTrigger("NextState");
                otherOrientation.OnStateEnter(fsm, default, 0);
                Assert.True(fsm.GetBool("NextState"));
                Engine.RunFrames(90);
                Assert.Single(results);
            }
            finally
            {
                MatchService.receiveMatchOperationResult -= onResult;
            }
        }
    }
}
