using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 46 and the hand sort: the cards of a match (Card3D) built as their prefab holds them, on a match made by the
    // server stand-in's matchmaking, with a MatchManager as the match scene holds it.
    public class MatchCardTests : EngineTest
    {
        private readonly List<string> sent = new List<string>();
        private MatchInfo match;

        public MatchCardTests()
        {
            MatchService.receiveMatchOperationResult += OnResult;
        }

        public override void Dispose()
        {
            MatchService.receiveMatchOperationResult -= OnResult;
            NetworkMatchController.Clear();
            base.Dispose();
        }

        private void OnResult(string id, MatchOperationResult r, List<ActionModification> m) =>
            sent.Add(r.playerOperation.operationType + "@" + r.playerOperation.originEntityID);

        private static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        private static T Child<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        // The match: the server stand-in's (the local player's starter deck against the bot), the card database, and
        // the MatchManager with its network parser and menu navigation. (The ResourceManager only runs the cards' view
        // coroutines; disabled, its Start does not pool prefabs that have no art here.)
        private void Match()
        {
            var db = new GameObject("CardDatabase").AddComponent<CardDatabaseManager>();
            new GameObject("Config").AddComponent<ConfigManager>();
            db.StartCoroutine(db.InitializeManager());
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return db.isInitialized; }, 3000));
            new GameObject("Resources").AddComponent<ResourceManager>().enabled = false;
            var telemetry = new GameObject("Telemetry").AddComponent<TelemetryManagerWrapper>();
            telemetry.StartCoroutine(telemetry.InitializeManager());
            var overlays = new GameObject("OverlayManager").AddComponent<OverlayManager>();
            overlays.matchmakingOverlay = new GameObject("Matchmaking").AddComponent<MatchmakingOverlay>();
            Set(overlays.matchmakingOverlay, "cancelButton", new GameObject("Cancel"));
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            NetworkMatchController.Initialize();
            RainierClientSDK.source.Matchmaking.MatchMaker.EnterMatchmaking(new SharedLogicUtils.source.Services.Query.Contexts.MatchmakingContext { deckID = "starter-deck", gameplayType = GameplayType.PVE, gameMode = GameMode.Standard }, null, null);
            Assert.True(Engine.RunUntil(() => telemetry.isInitialized && NetworkMatchController.currentMatchID == StandInServer.LocalServer.Instance.Matches.ActiveMatchId, 10));
            match = NetworkMatchController.currentMatchInfo;
            var go = new GameObject("MatchManager");
            go.SetActive(false);
            var manager = go.AddComponent<MatchManager>();
            Set(manager, "networkRef", go.AddComponent<MatchNetworkParser>());
            Set(manager, "menuNavigator", new GameObject("Navigation").AddComponent<BattleMenuNavigation>());
            go.SetActive(true);
        }

        // The Card3D prefab as an asset bundle holds it. (Card3D and CardInteractions require each other, and the engine
        // stand-in's AddComponent recurses without end on that: GameObject.cs:84-86.)
        private Card3D CardPrefab()
        {
            string folder = System.IO.Path.Combine(DataFolder, "cards");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "Card3D.json"), "{}");
            return AssetBundle.LoadFromFile(folder).LoadAsset<Card3D>("Card3D");
        }

        // A card of the server's match (the n-th of a card id in player 1's deck) as a Card3D prefab makes it: positioner,
        // interactions, health, and a view with its card parts, attachments, badges and graphic (blank art).
        private Card3D Card(string cardId, int n = 0, PlayerID player = PlayerID.LOCAL)
        {
            var entity = match.GetMatchEntities(BoardPos.P1Deck).OfType<CardEntity>().Where(c => c.cardSourceID == cardId).ElementAt(n);
            var card = Object.Instantiate(CardPrefab());
            var go = card.gameObject;
            go.SetActive(false);
            var health = go.AddComponent<Card3DHealth>();
            Set(go.AddComponent<CardPositioner>(), "_card", card);
            go.AddComponent<CardInteractions>();
            Set(card, "_positioner", go.GetComponent<CardPositioner>());
            Set(card, "_interactions", go.GetComponent<CardInteractions>());
            Set(card, "_health", health);
            var view = Child<Card3DViewController>(card, "View");
            Set(card, "_view", view);
            Set(view, "_thisCard", card);
            Set(view, "_feedbackAdjustmentRoot", view.transform);
            foreach (string parts in new[] { "MainCardParts", "InnerCardParts" })
            {
                var p = new Card3DViewController.CardViewParts();
                var holder = Child<BoxCollider>(view, parts);
                Set(p, "_cardHolderGO", holder.gameObject);
                Set(p, "_cardCollider", holder);
                Set(p, "_highlightView", holder.gameObject.AddComponent<CardHighlightView>());
                Set(view, parts, p);
            }
            Set(view, "_mainCardObjectsGO", new GameObject("MainObjects"));
            Set(view, "_statusEffects", Child<Card3DStatusEffects>(view, "Status"));
            go.AddComponent<Card3DEnergyAttachmentController>();
            go.AddComponent<Card3DToolAttachmentController>();
            var attachments = go.AddComponent<Card3DAttachments>();
            foreach (string f in new[] { "_energyHolderBigTM", "_energyHolderSmallTM", "_toolHolderBigTM", "_toolHolderSmallTM", "_energyPipGraphicParent", "_toolFrameGraphicParent" })
                Set(attachments, f, Child<Transform>(view, f));
            attachments._energyHolderTM = Child<Transform>(view, "EnergyHolder");
            attachments._toolHolderTM = Child<Transform>(view, "ToolHolder");
            Set(view, "_attachments", attachments);
            Set(view, "_badges", Child<Card3DBadges>(view, "Badges"));
            Set(view, "viewTransitionAnimator", view.gameObject.AddComponent<Animator>());
            Set(view, "_mainCardRenderer", Child<MeshRenderer>(view, "MainRenderer"));
            Set(view, "_cardBackRenderer", Child<MeshRenderer>(view, "BackRenderer"));
            view.graphic = Child<Card3DGraphic>(view, "Graphic");
            view.graphic.graphicLoader = view.graphic.gameObject.AddComponent<CardBasicGraphicLoader>();
            go.SetActive(true);
            card.SetData(player, entity.entityID, CardInfo.Get(entity.entityID));
            return card;
        }

        private static PlayerCardOwner Zone(PlayerPos pos)
        {
            var zone = new GameObject(pos.ToString()).AddComponent<PlayerCardOwner>();
            Set(zone, "_playerPos", pos);
            return zone;
        }

        private string Op(string type, Card3D card) => type + "@" + card.entityID;

        // Job 46: energy dropped from the hand onto a creature is attached to it and the attach goes to the server; an
        // attach the server itself made (fromServerOperation) is not sent back.
        [Fact]
        public void EnergyDroppedOnACreatureIsAttachedAndSentButAServerAttachIsNotEchoed()
        {
            Match();
            var hand = Zone(PlayerPos.HAND);
            var creature = Card("st1_1");
            creature.SetOwnership(Zone(PlayerPos.ACTIVE));
            var energy = Card("st1_5");
            var fromServer = Card("st1_5", 1);
            energy.SetOwnership(hand);
            // The real server names the energy's icon on its entity; the stand-in's match leaves it unset.
            energy.cardInfo.cardEntity.cardEnergyIcon = fromServer.cardInfo.cardEntity.cardEnergyIcon = "Lightning";

            energy.SetOwnership(creature, gainedFromDrop: true);
            fromServer.SetOwnership(creature, gainedFromDrop: true, fromServerOperation: true);
            Engine.RunFrames(3);

            Assert.Same(creature, energy.owner);
            Assert.Equal(new[] { energy, fromServer }, creature.GetOwnedCards());
            Assert.Equal(new[] { Op("AttachCard:" + creature.entityID, energy) }, sent);
        }

        // Job 46: a creature dropped from the hand onto another creature asks the server to evolve it; the card stays in
        // the hand until the server's evolve operation moves it.
        [Fact]
        public void CreatureDroppedOnACreatureSendsEvolveAndStaysInHand()
        {
            Match();
            var hand = Zone(PlayerPos.HAND);
            var basic = Card("st1_1");
            basic.SetOwnership(Zone(PlayerPos.ACTIVE));
            var stage1 = Card("st1_2");
            stage1.SetOwnership(hand);

            stage1.SetOwnership(basic, gainedFromDrop: true);
            Engine.RunFrames(3);

            Assert.Same(hand, stage1.owner);
            Assert.Empty(basic.GetOwnedCards());
            Assert.Equal(new[] { Op("EvolveCard:" + basic.entityID, stage1) }, sent);
        }

        // Hand sort (CardSorting.CompareSort): creatures before trainers before energy, copies of one card in the order
        // they were drawn, unknown cards last.
        [Fact]
        public void HandSortsCreaturesTrainersEnergyThenUnknownAndCopiesByDrawTime()
        {
            Match();
            var first = Card("st1_1");
            Engine.RunFrames(1, 1f);
            var later = Card("st1_1", 1);
            var trainer = Card("st1_9");
            var energy = Card("st1_5");
            var hand = new List<Card3D> { energy, null, trainer, later, first };

            hand.Sort(CardSorting.CompareSort);

            Assert.Equal(new[] { first, later, trainer, energy, null }, hand);
        }
    }
}
