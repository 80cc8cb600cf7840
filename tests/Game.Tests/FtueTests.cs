using System;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using System.IO;
using System.Reflection;
using LANNOLIX.AssetBundleSystem;
using StandInServer;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Jobs 56-57: the tutorial state machine and its scripted match. The real FTUE controller graph is a bundle asset; the
    // test's bundle holds an empty controller, and the states are entered by hand as the graph would enter them.
    public class FtueTests : EngineTest
    {
        private readonly string bundle = Path.Combine(AppContext.BaseDirectory, "Resources", "ftuecontrollers");

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(bundle, true);
        }

        [Fact]
        public void CheckpointStateSavesProgressOnTheServerAndAdvancesTheTutorial()
        {
            Directory.CreateDirectory(bundle);
            File.WriteAllText(Path.Combine(bundle, "FTUEController_v2.json"), "{}");
            LocalServer.Instance.Profile.ftueVersion = "v2";
            LocalServer.Instance.Profile.ftueCheckpoint = 3;
            new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();

            var go = new GameObject("FTUE");
            go.SetActive(false);
            var fsm = go.AddComponent<Animator>();
            var ftue = go.AddComponent<FTUEManager>();
            foreach (string parts in new[] { "portraitParts", "landscapeParts" })
            {
                var p = new GameObject(parts).AddComponent<FTUEManagerParts>();
                p.battleCanvas = new GameObject("BattleCanvas");
                Set(ftue, parts, p);
            }
            go.SetActive(true);
            ftue.SetupCheckpoints(4, 5, 6, 7, 10);
            ftue.StartCoroutine(ftue.InitializeManager());
            Assert.True(Engine.RunUntil(() => ftue.isInitialized, 30));
            Assert.Equal(3, ftue.checkpoint);
            Assert.NotNull(fsm.runtimeAnimatorController);

            var step = ScriptableObject.CreateInstance<FTUECheckpoint>();
            Set(step, "checkpoint", 5);
            step.OnStateEnter(fsm, default, 0);
            Engine.RunFrames(2);

            Assert.Equal(5, LocalServer.Instance.Profile.ftueCheckpoint);
            Assert.Equal(5, ftue.checkpoint);
            Assert.True(fsm.GetBool("NextCheckpoint"));
        }

        // Job 57: a scripted tutorial step moves the bot's card from its hand to its active spot in the server's match, then fires
        // the tutorial's NextState.
        [Fact]
        public void TutorialBotStepPlacesItsCardThenAdvancesTheTutorial()
        {
            Directory.CreateDirectory(bundle);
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
