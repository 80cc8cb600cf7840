using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Jobs 45, 46, 48, 50 and the hand sort: the cards of a match (Card3D) built as their prefab holds them, on a match made
    // by the server stand-in's matchmaking, with a MatchManager, board and menus as the match scene holds them.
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
            MatchAudioCollection._instance = null;
            base.Dispose();
        }

        private void OnResult(string id, MatchOperationResult r, List<ActionModification> m) =>
            sent.Add(r.playerOperation.operationType + "@" + r.playerOperation.originEntityID + (r.playerOperation.actionGuid is string g ? "#" + g : ""));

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
            // The server has dealt and flipped the coin for the setup turn.
            Assert.True(Engine.RunUntil(() => sent.Remove("CoinFlip@"), 10));
        }

        // A card of the server's match (the n-th of a card id among player 1's cards) as a Card3D prefab makes it: positioner,
        // interactions, health, and a view with its card parts, attachments, badges and graphic (blank art).
        private Card3D Card(string cardId, int n = 0, PlayerID player = PlayerID.LOCAL)
        {
            var entity = match.GetBoardState().GetAllPlayer1Cards().Where(c => c.cardSourceID == cardId).ElementAt(n);
            var go = new GameObject("Card3D");
            go.SetActive(false);
            var card = go.AddComponent<Card3D>();
            var health = go.AddComponent<Card3DHealth>();
            Set(go.GetComponent<CardPositioner>(), "_card", card);
            Set(go.GetComponent<CardInteractions>(), "colliderSizeController", go.AddComponent<AdjustableBoxCollider>());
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
            var prize = Child<CardPrizeSlotLabel>(view, "PrizeLabel");
            Set(prize, "prizeSlotText", Child<TMPro.TextMeshPro>(prize, "Text"));
            Set(prize, "prizeSlotFrame", Child<PlayerBasedColorSwapSprite>(prize, "Frame"));
            Set(view, "_prizeSlotLabel", prize);
            Set(view, "viewTransitionAnimator", view.gameObject.AddComponent<Animator>());
            Set(view, "_mainCardRenderer", Child<MeshRenderer>(view, "MainRenderer"));
            Set(view, "_cardBackRenderer", Child<MeshRenderer>(view, "BackRenderer"));
            view.graphic = Child<Card3DGraphic>(view, "Graphic");
            view.graphic.graphicLoader = view.graphic.gameObject.AddComponent<CardBasicGraphicLoader>();
            go.SetActive(true);
            card.SetData(player, entity.entityID, CardInfo.Get(entity.entityID));
            MatchManager.instance.RegisterCard(entity.entityID, card);
            return card;
        }

        private static PlayerCardOwner Zone(PlayerPos pos)
        {
            var zone = new GameObject(pos.ToString()).AddComponent<PlayerCardOwner>();
            Set(zone, "_playerPos", pos);
            return zone;
        }

        private string Op(string type, Card3D card) => type + "@" + card.entityID;

        // The match board as the match scene holds it: a BoardController with both players' PlayerControllers, each with its
        // fanned hand (layout controller, layout assets, slot template; the local one with its count and filter UI) and
        // pending-card spot, plus the camera rig the hand layout reads, the FX manager and the match audio.
        private BoardController Board()
        {
            new GameObject("FXManager").AddComponent<FXManager>();
            new GameObject("MatchAudio").AddComponent<MatchAudioCollection>();
            new GameObject("Interaction").AddComponent<InteractionManager>();
            var rigGo = new GameObject("CameraRig");
            rigGo.SetActive(false);
            var rig = rigGo.AddComponent<CameraRig>();
            rig.mainCamera = Child<Camera>(rig, "MainCamera");
            rigGo.SetActive(true);
            Set(MatchManager.instance, "camrigRef", rig);
            var go = new GameObject("Board");
            go.SetActive(false);
            var board = go.AddComponent<BoardController>();
            var players = new PlayerController[2];
            foreach (var id in new[] { PlayerID.LOCAL, PlayerID.OPPONENT })
            {
                var player = players[(int)id] = Child<PlayerController>(board, id.ToString());
                player.playerID = id;
                Set(player, "cardBackLoader", player.gameObject.AddComponent<DeckStackCardBackLoader>());
                var layout = Child<PlayerHandLayoutController>(player, "Hand");
                var assets = (HandState2HandLayoutAssetMap)typeof(PlayerHandLayoutController).GetField("layoutAssets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layout);
                foreach (var state in new[] { HandFanController.HandState.EXPANDED, HandFanController.HandState.SELECTION, HandFanController.HandState.HIDDEN })
                    assets[state] = ScriptableObject.CreateInstance<HandFanExpandedLayoutAsset>();
                player.hand = layout.gameObject.AddComponent<HandFanController>();
                Set(player.hand, "_layoutController", layout);
                Set(player.hand, "_playerPos", PlayerPos.HAND);
                layout.handController = player.hand;
                layout.slotParent = layout.transform;
                var slot = Child<HandCardSlot>(player, "SlotTemplate");
                Set(slot, "countGO", Child<Animator>(slot, "Count").gameObject);
                Set(slot, "countTxt", Child<TMPro.TextMeshPro>(slot, "CountText"));
                Set(slot, "cardsHolder", Child<Transform>(slot, "Cards"));
                Set(layout, "slotTemplate", slot);
                if (id == PlayerID.LOCAL)
                {
                    var ui = Child<HandUILocal>(player, "HandUI");
                    Set(ui, "handCountHolder", Child<Animator>(ui, "Count").gameObject);
                    Set(ui, "handCountTxt", Child<LANNOLIX.Localization.LocText>(ui, "CountText"));
                    Set(ui, "handAnim", ui.gameObject.AddComponent<Animator>());
                    Set(ui, "filtersAnim", Child<Animator>(ui, "Filters"));
                    foreach (string f in new[] { "daldedorBtn", "trainerBtn", "energyBtn" })
                    {
                        var button = Child<HandFilterBtn>(ui, f);
                        button.gameObject.AddComponent<UnityEngine.UI.Button>();
                        Set(button, "icon", Child<UnityEngine.UI.Image>(button, "Icon"));
                        Set(ui, f, button);
                    }
                    player.hand.ui = ui;
                }
                player.pendingCard = Child<PendingCardController>(player, "Pending");
                Set(player.pendingCard, "_playerPos", PlayerPos.PENDING);
            }
            Set(board, "players", players);
            go.SetActive(true);
            Set(MatchManager.instance, "boardRef", board);
            Engine.Step();
            return board;
        }

        // A drop target over a zone, as the board prefab holds one.
        private static PlayerCardDropTarget DropTarget(PlayerCardOwner zone)
        {
            var target = Child<PlayerCardDropTarget>(zone, "DropTarget");
            Set(target, "associatedOwners", new List<BaseCardOwner> { zone });
            return target;
        }

        // Job 45: a trainer dragged from the hand onto the pending-card spot is taken by the spot, the hand is locked and the
        // card's first usable action is sent to the server as a use-card operation.
        [Fact]
        public void TrainerDroppedOnPendingSpotLocksHandAndSendsUseCard()
        {
            Match();
            var local = Board().GetPlayer(PlayerID.LOCAL);
            var trainer = Card("st1_9");
            trainer.SetOwnership(local.hand);
            // The real server offers the card's actions; the stand-in's engine offers none.
            trainer.cardInfo.activeUsableActions.Add(new CardAction { actionGuid = "field-kit", actionSourceID = "107" });

            Assert.True(DropTarget(local.pendingCard).OnReceiveDrop(trainer));
            Assert.True(local.hand.preventDragPickup);
            Engine.RunFrames(3);

            Assert.Same(local.pendingCard, trainer.owner);
            Assert.Empty(local.hand.GetOwnedCards());
            Assert.Equal(new[] { Op("UseCard", trainer) + "#field-kit" }, sent);
        }

        // The pending spot refuses a trainer with no usable action and a creature whose action does not work out of play
        // (both stay in the hand); a trainer the server itself moves there is taken without a use-card operation or a hand
        // lock.
        [Fact]
        public void PendingSpotRefusesUnusableTrainerAndCreatureAndDoesNotEchoServerMoves()
        {
            Match();
            var local = Board().GetPlayer(PlayerID.LOCAL);
            var target = DropTarget(local.pendingCard);
            var noAction = Card("st1_9");
            var creature = Card("st1_1");
            var played = Card("st1_10");
            foreach (var card in new[] { noAction, creature, played })
            {
                card.SetOwnership(local.hand);
                card.cardInfo.activeUsableActions.Add(new CardAction { actionGuid = card.cardSourceID });
            }
            noAction.cardInfo.activeUsableActions.Clear();

            Assert.False(target.OnReceiveDrop(noAction));
            Assert.False(target.OnReceiveDrop(creature));
            played.SetOwnership(local.pendingCard, fromServerOperation: true);
            Assert.False(local.hand.preventDragPickup);
            Engine.RunFrames(3);

            Assert.Equal(new[] { noAction, creature }, local.hand.GetOwnedCards().OrderBy(c => c.cardSourceID == "st1_1"));
            Assert.Same(local.pendingCard, played.owner);
            Assert.Empty(sent);
        }

        private static AnimatedSetActive Shown(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<EnabledAnimation>();
            return go.AddComponent<AnimatedSetActive>();
        }

        // The match's menu navigation with its overlay, back button and label, and the tutorial manager card taps consult.
        private static BattleMenuNavigation Navigation()
        {
            new GameObject("FTUEMatchManager").AddComponent<FTUEMatchManager>();
            var nav = MatchManager.instance.MenuNavigation;
            Set(nav, "navigationOverlayEnabler", Shown("NavigationOverlay"));
            Set(nav, "backBtnTransform", Child<RectTransform>(nav, "Back"));
            Set(nav, "backBtnGradient", new GameObject("BackGradient"));
            Set(nav, "backBtnLabelEnabler", Shown("BackLabel"));
            return nav;
        }

        // The match scene's selection overlay opener with its grid overlay and board selection menu (message bar, local
        // hand and inspect-board button) and the match's action timer.
        private BoardSelectionMenu SelectionMenus(BoardController board)
        {
            MatchManager.instance.actionTimer = new GameObject("ActionTimer").AddComponent<ActionTimer>();
            var go = new GameObject("SelectionOverlayOpener");
            go.SetActive(false);
            var opener = go.AddComponent<SelectionOverlayOpener>();
            var nav = Navigation();
            var grid = Child<CardSelectionOverlay>(opener, "CardSelection");
            var menu = Child<BoardSelectionMenu>(opener, "BoardSelection");
            grid.navigator = menu.navigator = nav;
            var bar = Child<CentralMessageBar>(menu, "MessageBar");
            Set(bar, "messageText", bar.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
            Set(bar, "messageLocText", bar.gameObject.AddComponent<LANNOLIX.Localization.LocText>());
            Set(bar, "doneButton", Child<UnityEngine.UI.Button>(bar, "Done"));
            Set(bar, "activeSetter", Shown("MessageBarActive"));
            Set(menu, "messageBar", bar);
            Set(menu, "hand", board.GetPlayer(PlayerID.LOCAL).hand);
            var inspect = Child<BoardInspectionButton>(menu, "InspectBoard");
            Set(inspect, "activeSetter", Shown("InspectActive"));
            Set(menu, "inspectButton", inspect);
            Set(opener, "overlay", grid);
            Set(opener, "boardSelectionMenu", menu);
            go.SetActive(true);
            return menu;
        }

        // Job 48: the server asks the player to pick one of two creatures on the board; the board selection menu opens with
        // the hand locked, the player taps one, and the answer naming it goes to the server (which holds it) and ends the request.
        [Fact]
        public void BoardSelectionRequestSendsTheTappedCreature()
        {
            Match();
            var board = Board();
            var menu = SelectionMenus(board);
            var bench = Zone(PlayerPos.BENCH);
            var first = Card("st1_1");
            var second = Card("st1_3");
            first.SetOwnership(bench);
            second.SetOwnership(bench);
            var group = new SelectionGroup { minAmount = 1, maxAmount = 1 };
            group.validOptions.Add(new EntityOption { entityID = first.entityID });
            group.validOptions.Add(new EntityOption { entityID = second.entityID });
            var request = new EntitySelection { totalMinAmount = 1, totalMaxAmount = 1 };
            request.variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.FIELD;
            request.selectionGroups.Add(group);
            var selection = new PlayerSelection { selectionID = "pick", variableSelection = request };
            PlayerSelection finished = null;

            SelectionOverlayOpener.instance.RunSelectionRequest(selection, s => finished = s, null);
            Assert.True(menu.isOpen && bench.AwaitingSelection);
            Assert.True(board.GetPlayer(PlayerID.LOCAL).hand.preventDragPickup);
            var tap = new TouchInfo(Vector3.zero, null, false);
            second.interactions.OnDown(tap);
            second.interactions.OnUp(tap);
            // (The server's answer then locks the hand again while its operations run.)
            Assert.False(board.GetPlayer(PlayerID.LOCAL).hand.preventDragPickup);
            Engine.RunFrames(3);

            Assert.Equal(new[] { second.entityID }, group.SelectedOptionIDs);
            Assert.Same(selection, finished);
            Assert.Equal(new[] { "SelectInput@" }, sent);
            Assert.Same(selection, match.answeredSelections.Single());
            Assert.False(menu.isOpen || bench.AwaitingSelection);
        }

        // Job 50: a card tapped in the discard pile's card grid opens the big card inspection with that card on the large-card
        // mover; tapping another grid card while it is open swaps the inspected card and sends the first back to the pile.
        // (Deepest point built: DiscardDisplayOverlay.ReportSelection, which a tap on a grid card reaches through the card's
        // tap override; the grid itself is the custom view's modal card grid.)
        [Fact]
        public void DiscardGridTapOpensCardInspectionAndASecondTapSwapsTheCard()
        {
            Match();
            Board();
            var nav = Navigation();
            var go = new GameObject("DiscardDisplay");
            go.SetActive(false);
            var overlay = go.AddComponent<DiscardDisplayOverlay>();
            var attack = Child<AttackOverlay>(overlay, "AttackOverlay");
            var inspection = Child<CardInspectionMenu>(overlay, "CardInspection");
            overlay.navigator = attack.navigator = inspection.navigator = nav;
            var large = Child<BasicMover>(inspection, "LargeCard");
            Set(inspection, "activeSetter", Shown("InspectionActive"));
            Set(inspection, "largeCardMover", large);
            Set(inspection, "mCanvasGroup", inspection.gameObject.AddComponent<CanvasGroup>());
            Set(overlay, "attackOverlay", attack);
            Set(overlay, "cardInspectionMenu", inspection);
            go.SetActive(true);
            var discard = Child<DiscardController>(overlay, "Discard");
            var pileMover = Child<BasicMover>(discard, "Pile");
            foreach (var (field, value) in new (string, object)[] { ("_playerPos", PlayerPos.DISCARD), ("baseSlotMover", pileMover),
                ("cardInspectionMenu", inspection), ("displayCardGridInspectionOverlay", overlay) })
                Set(discard, field, value);
            var first = Card("st1_9");
            var second = Card("st1_5");
            first.SetOwnership(discard);
            second.SetOwnership(discard);

            overlay.ReportSelection(first);
            Assert.True(inspection.isOpen && inspection.IsShowingCard(first));
            Assert.Same(large, first.positioner.CurrentMover);
            overlay.ReportSelection(second);
            Engine.RunFrames(2);

            Assert.True(inspection.IsShowingCard(second));
            Assert.Same(large, second.positioner.CurrentMover);
            Assert.Same(pileMover, first.positioner.CurrentMover);
            Assert.False(attack.isOpen);
        }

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
