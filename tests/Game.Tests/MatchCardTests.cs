using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // The cards of a match (Card3D) built as their prefab holds them, on a match made
    // by the server stand-in's matchmaking, in the Match scene as the player builds it (MatchManager, board and menus).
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

        // The match: the server stand-in's (the local player's starter deck against the bot) in the Match scene as the
        // player builds it, after the start-up and with the server's opening played out (SceneBuilding.MatchInScene); the
        // moves the tests look for are the ones sent after it.
        private void Match()
        {
            // A shuffle (seeded) that leaves in the deck after the deal the copies of the cards the tests take.
            StandInServer.LocalServer.Instance.Matches.Random = new System.Random(1);
            MatchInScene();
            match = NetworkMatchController.currentMatchInfo;
            sent.Clear();
        }

        // A card of the server's match (the n-th of a card id among the cards left in player 1's deck) as a Card3D prefab makes it: positioner,
        // interactions, health (with its view's template), and a view with its card parts, attachments, badges and graphic
        // (blank art).
        private Card3D Card(string cardId, int n = 0, PlayerID player = PlayerID.LOCAL)
        {
            var entity = match.GetBoardState().GetAllPlayer1Cards().Where(c => c.cardSourceID == cardId && c.currentPos == BoardPos.P1Deck).ElementAt(n);
            var go = new GameObject("Card3D");
            go.SetActive(false);
            var card = go.AddComponent<Card3D>();
            var health = go.AddComponent<Card3DHealth>();
            var healthView = Child<Card3DHealthView>(card, "HealthTemplate");
            Player.SceneContent.FillSerializedFields(healthView, new List<MonoBehaviour>());
            Set(health, "healthTemplate", healthView);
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

        // The match board as the match scene holds it.
        private BoardController Board() => MatchManager.instance.board;

        // The match scene's board selection menu, under its selection overlay opener.
        private static BoardSelectionMenu SelectionMenu() =>
            (BoardSelectionMenu)typeof(SelectionOverlayOpener).GetField("boardSelectionMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SelectionOverlayOpener.instance);

        // The server asks the player to pick one of two creatures on the board; the board selection menu opens with
        // the hand locked, the player taps one, and the answer naming it goes to the server (which holds it) and ends the request.
        [Fact]
        public void BoardSelectionRequestSendsTheTappedCreature()
        {
            Match();
            var board = Board();
            var menu = SelectionMenu();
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

        // A server result that comes while the board selection is open ends it; the card that asked for it goes
        // back from the focus spot to its place on the bench.
        [Fact]
        public void BoardSelectionEndedByAServerResultReturnsItsSourceCard()
        {
            Match();
            var local = Board().GetPlayer(PlayerID.LOCAL);
            var source = Card("st1_1");
            var target = Card("st1_3");
            source.SetOwnership(local.bench);
            target.SetOwnership(local.bench);
            Engine.RunFrames(5);
            var group = new SelectionGroup { minAmount = 1, maxAmount = 1 };
            group.validOptions.Add(new EntityOption { entityID = target.entityID });
            var request = new EntitySelection { totalMinAmount = 1, totalMaxAmount = 1 };
            request.variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.FIELD;
            request.selectionGroups.Add(group);
            var selection = new PlayerSelection { selectionID = "pick", originCardEntityID = source.entityID, variableSelection = request };
            SelectionOverlayOpener.instance.RunSelectionRequest(selection, s => { }, null);
            Assert.False(source.IsInOwnerSlot());

            var result = new MatchOperationResult { operationStatus = OperationStatus.OPERATION_SUCCESS, playerOperation = new PlayerOperation() };
            MatchNetworkParser.QueueNetworkOperation(result, result.actionModifications);
            Assert.True(Engine.RunUntil(() => !MatchNetworkParser.PerformingAnimations(), 150, 1f / 30));

            Assert.False(SelectionMenu().isOpen || SelectionMenu().IsAwaitingSelection);
            Assert.True(source.IsInOwnerSlot());
        }

        // A card tapped in the discard pile's card grid opens the big card inspection with that card on the large-card
        // mover; tapping another grid card while it is open swaps the inspected card and sends the first back to the pile.
        // (Deepest point built: DiscardDisplayOverlay.ReportSelection, which a tap on a grid card reaches through the card's
        // tap override; the grid itself is the custom view's modal card grid.)
        [Fact]
        public void DiscardGridTapOpensCardInspectionAndASecondTapSwapsTheCard()
        {
            Match();
            Board();
            var discard = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).discard;
            T Part<T>(object holder, string field) => (T)holder.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(holder);
            var overlay = Part<DiscardDisplayOverlay>(discard, "displayCardGridInspectionOverlay");
            var inspection = Part<CardInspectionMenu>(overlay, "cardInspectionMenu");
            var attack = Part<AttackOverlay>(overlay, "attackOverlay");
            var large = Part<CardMover>(inspection, "largeCardMover");
            var pileMover = Part<CardMover>(discard, "baseSlotMover");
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

        // On the Match scene's board, with clicks and drops only, in a match against the bot started by
        // the hub's Play with the player's legal deck (two kinds of basics, an evolution, Lightning energies): an energy is refused by the bench's drop
        // target and a creature by the pending card's (a trainer's spot); the starter and a bench basic are dropped into place; the end-turn button ends the setup once; an attack
        // is not offered without its energy; an energy dropped on the active creature pays the Lightning attack, clicked in
        // the card's menu once its prompt is answered, whose damage shows on the opponent's active creature and its effect on
        // the board; an evolution dropped on the bench creature takes its spot; the menu's retreat swaps the active creature
        // with the bench one, or, with two on the bench, asks which one; the opponent's active creature is inspected and the
        // menu closed by its hitbox; an emote sent from the avatar's button comes back as the opponent's; ending the turn with
        // a move left asks first. After each turn both sides' deck and hand counts are the server's; nothing is logged as an
        // error in the Match scene.
        [Fact]
        public void AMatchPlaysFromTheHandOnTheScenesBoard()
        {
            var deck = StandInServer.LocalServer.Instance.Decks["starter-deck"].cards;
            deck.Clear();
            deck["st1_1"] = 4;
            deck["st1_2"] = 4;
            deck["st1_3"] = 4;
            deck["st1_5"] = 48;
            StandInServer.LocalServer.Instance.OwnedCards["st1_5"] = 48;
            // (A shuffle that deals the player two of its basics, another basic, the evolution and energy.)
            StandInServer.LocalServer.Instance.Matches.Random = new System.Random(39);
            var errors = new List<string>();
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log && type != LogType.Warning && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Match") errors.Add(text + stack); };
            SceneBuilding.MatchInScene();
            var info = NetworkMatchController.currentMatchInfo;
            var board = info.GetBoardState();
            var manager = MatchManager.instance;
            var me = manager.board.GetPlayer(PlayerID.LOCAL);
            var them = manager.board.GetPlayer(PlayerID.OPPONENT);
            Card3D C(CardEntity e) => manager.GetCard(e.entityID);
            void Settle(System.Func<bool> until) => Assert.True(Engine.RunUntil(() => until() && !MatchNetworkParser.PerformingAnimations(), 4000, 0.05f));
            // A card from the hand dropped on a zone's drop target, or a card's own.
            bool Drop(PlayerCardOwner target, CardEntity card) => (target is Card3D ? target.GetComponentInChildren<AttachCardDropTarget>()
                : ((PlayerCardDropTarget[])typeof(PlayerCardOwner).GetField("myDropTargets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target))[0]).OnReceiveDrop(C(card));
            UnityEngine.UI.Button ButtonOf(CardActionOption option) => option.ButtonTransform.GetComponent<UnityEngine.UI.Button>();
            var menu = manager.attackOverlay;
            var tap = new TouchInfo(Vector3.zero, null, false);
            // A tap on a card at rest opens its menu.
            void Tap(Card3D card) { Settle(() => !card.positioner.isAnimating && !card.AreAttachmentsBusy()); card.interactions.OnDown(tap); card.interactions.OnUp(tap); Assert.True(menu.isOpen && menu.currentCard == card); }
            // The button of the open popup or drawer that reads the text.
            UnityEngine.UI.Button Labelled(string text) => Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.IsActive() && b.GetComponentInChildren<TMPro.TMP_Text>()?.text == text)
                ?? throw new System.Exception(string.Join(",", Object.FindObjectsOfType<UnityEngine.UI.Button>().Where(b => b.IsActive()).Select(b => b.name + ":" + b.GetComponentInChildren<TMPro.TMP_Text>()?.text)));
            var endTurn = manager.MatchInfoSidebar.EndTurnButton.EndButtonTransform.GetComponent<UnityEngine.UI.Button>();
            void Counts() => Assert.Equal((board.p1Deck.Count, board.p2Deck.Count, board.p1Hand.Count, board.p2Hand.Count),
                (me.deck.GetOwnedCards().Count(), them.deck.GetOwnedCards().Count(), me.hand.GetOwnedCards().Count(), them.hand.GetOwnedCards().Count()));
            var basics = board.p1Hand.Where(c => c.cardSourceID == "st1_1").Take(2).Append(board.p1Hand.First(c => c.cardSourceID == "st1_3")).ToList();
            var energy = board.p1Hand.First(c => c.cardSourceID == "st1_5");
            var stage1 = board.p1Hand.First(c => c.cardSourceID == "st1_2");

            Assert.False(Drop(me.bench, energy));
            Assert.True(Drop(me.active, basics[0]));
            Settle(() => board.p1Active == basics[0] && C(basics[0]).owner == me.active);
            Assert.True(Drop(me.bench, basics[1]));
            Settle(() => basics[1].currentPos == BoardPos.P1Bench && C(basics[1]).owner == me.bench);
            Assert.Equal(BoardPos.P1Hand, energy.currentPos);

            Click(endTurn);
            Click(endTurn);
            Settle(() => manager.currentState == MatchManager.MatchState.LocalTurn);
            Assert.Equal(1, sent.Count(op => op == "EndTurn@"));
            Counts();
            var active = C(basics[0]);
            var opponent = C(board.p2Active);
            int taken = opponent.health.GetCurrentDamageCounters();
            Tap(active);
            Assert.DoesNotContain(menu.AttackOptions, o => ButtonOf(o).interactable);
            Click(GetCloseHitbox(menu));
            Settle(() => !menu.isOpen);

            Assert.True(Drop(active, energy));
            Settle(() => energy.parent == basics[0] && C(energy).owner == active && !active.AreAttachmentsBusy());
            Assert.Equal("{Y}", active.cardInfo.totalEnergy);
            // From the card's own menu, where only the paid attack is usable: with energy left in the hand it asks first, and
            // yes takes the attack; its damage effect goes to the board's FX layer.
            Tap(active);
            Click(ButtonOf(menu.AttackOptions.Single(o => ButtonOf(o).interactable)));
            Assert.False(menu.isOpen);
            Assert.Equal("attachable_energy_confirm_attack_body", Object.FindObjectOfType<SimpleMessageModalOption>().GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Click(Labelled("Global_Yes"));
            Settle(() => opponent.health.GetCurrentDamageCounters() == taken + 1 && RainierManager.instance.genericModalDrawer.Drawer.IsClosed);
            Assert.Equal(taken + 1, CardInfo.Get(opponent.entityID).damageCounters);
            Assert.Contains(FXManager.instance._board3dViewController.BoardFX.transform.Find("MaskObject/RenderTexture_FX_Anchor").Cast<Transform>(), fx => fx.name.StartsWith("BoardInteraction_Damage"));

            Assert.True(Drop(C(basics[1]), stage1));
            Settle(() => stage1.currentPos == BoardPos.P1Bench && C(basics[1]).owner == C(stage1));
            Assert.Same(me.bench, C(stage1).owner);
            Tap(active);
            Click(ButtonOf(menu.RetreatOption));
            Settle(() => board.p1Active == stage1 && C(stage1).owner == me.active);
            Assert.Same(me.bench, active.owner);
            Assert.Same(active, C(energy).owner);

            // With two creatures on the bench, a retreat is a selection request: the promotion menu answers it (here when
            // the action timer runs out), and the server holds the choice and makes it the active creature.
            Assert.False(Drop(me.pendingCard, basics[2]));
            Assert.True(Drop(me.bench, basics[2]));
            Settle(() => basics[2].currentPos == BoardPos.P1Bench && C(basics[2]).owner == me.bench);
            Tap(C(stage1));
            Click(ButtonOf(menu.RetreatOption));
            Settle(() => info.answeredSelections.Count == 1 && board.p1Active != stage1);
            var chosen = ((EntitySelection)info.answeredSelections[0].variableSelection).selectionGroups.SelectMany(g => g.SelectedOptionIDs).Single();
            Assert.Contains(chosen, new[] { basics[0].entityID, basics[2].entityID });
            Assert.Equal(chosen, board.p1Active.entityID);
            Settle(() => manager.GetCard(chosen).owner == me.active);
            Assert.Same(me.bench, C(stage1).owner);

            // The avatar panel's emote button opens the wheel, one of its emotes is sent, and the server's echo shows the
            // opponent's avatar with it.
            var opponentAvatar = (BIO_AvatarView)typeof(BIO_HUD_AvatarDisplay).GetField("opponentAvatarView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager.AvatarDisplay);
            Assert.False(opponentAvatar.currentlyVisible);
            Click((UnityEngine.UI.Button)typeof(BIO_HUD_AvatarDisplay).GetField("button", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager.AvatarDisplay));
            Click(Object.FindObjectsOfType<EmoteWheelOption>()[1].GetComponentInChildren<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => opponentAvatar.currentlyVisible, 40, 0.05f));
            Assert.Contains("SendEmote:happy@", sent);

            // Ending the turn with energy left to attach asks first; "no" (the drawer's bottom button) sends nothing and
            // leaves the button working: it asks again, and yes sends the one EndTurn; the bot's turn follows.
            int endTurns = sent.Count(op => op == "EndTurn@");
            var drawer = RainierManager.instance.genericModalDrawer.Drawer;
            Settle(() => endTurn.IsActive() && endTurn.IsInteractable());
            Click(endTurn);
            Assert.NotNull(Object.FindObjectOfType<PlayerPrefToggleModalOption>());
            Click(drawer.BottomButtons[0]);
            Settle(() => drawer.IsClosed);
            Click(endTurn);
            Engine.RunFrames(20);
            Assert.Equal(endTurns, sent.Count(op => op == "EndTurn@"));
            Click(Labelled("Global_Yes"));
            int turns = sent.Count(op => op == "StartTurn@");
            Settle(() => sent.Count(op => op == "StartTurn@") == turns + 2 && drawer.IsClosed && manager.currentState == MatchManager.MatchState.LocalTurn);
            Assert.Equal(endTurns + 1, sent.Count(op => op == "EndTurn@"));
            Counts();

            // A tap on the opponent's active creature opens its inspection.
            Settle(() => !opponent.positioner.isAnimating);
            opponent.interactions.OnDown(tap);
            opponent.interactions.OnUp(tap);
            var inspection = Object.FindObjectOfType<StackCardOverlay>();
            Assert.True(inspection.isOpen && inspection.IsCardBeingInspected(opponent));
            Engine.RunFrames(20);
            Assert.Empty(errors);
        }

        // A card from the hand dropped on a zone's drop target, or on a card's own.
        private static bool Drop(PlayerCardOwner target, CardEntity card) => (target is Card3D ? target.GetComponentInChildren<AttachCardDropTarget>()
            : ((PlayerCardDropTarget[])typeof(PlayerCardOwner).GetField("myDropTargets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target))[0]).OnReceiveDrop(MatchManager.instance.GetCard(card.entityID));

        private static void Settle(System.Func<bool> until) => Assert.True(Engine.RunUntil(() => until() && !MatchNetworkParser.PerformingAnimations(), 4000, 0.05f));

        // A match from the hub's Play with a legal deck of Sparkfox, its evolution, an item trainer and Lightning energy (a
        // shuffle that deals the player one of each), its Sparkfox dropped as the starter and the setup ended with the
        // end-turn button, to the player's turn (what is given is done in the setup). Returns the player's side of the board.
        private PlayerController FirstTurn(System.Action<PlayerController> inSetup = null)
        {
            var deck = StandInServer.LocalServer.Instance.Decks["starter-deck"].cards;
            deck.Clear();
            deck["st1_1"] = deck["st1_2"] = deck["st1_9"] = 4;
            deck["st1_5"] = 48;
            StandInServer.LocalServer.Instance.OwnedCards["st1_5"] = 48;
            StandInServer.LocalServer.Instance.Matches.Random = new System.Random(11);
            MatchInScene();
            match = NetworkMatchController.currentMatchInfo;
            var me = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL);
            inSetup?.Invoke(me);
            var starter = match.GetBoardState().p1Hand.First(c => c.cardSourceID == "st1_1");
            Assert.True(Drop(me.active, starter));
            Settle(() => match.GetBoardState().p1Active == starter);
            Click(MatchManager.instance.MatchInfoSidebar.EndTurnButton.EndButtonTransform.GetComponent<UnityEngine.UI.Button>());
            Settle(() => MatchManager.instance.currentState == MatchManager.MatchState.LocalTurn);
            sent.Clear();
            return me;
        }

        // A trainer (an item) in the hand is refused by the pending card's drop target in the setup; in the player's
        // turn it is dropped there, sent as its action's use, and goes through the pending spot to the discard (on the
        // server's board and the scene's).
        [Fact]
        public void ATrainerDroppedOnThePendingSpotIsPlayedToTheDiscard()
        {
            CardEntity trainer = null;
            var me = FirstTurn(side => Assert.False(Drop(side.pendingCard, trainer = match.GetBoardState().p1Hand.First(c => c.cardSourceID == "st1_9"))));
            var moves = new List<(BoardPos, BoardPos)>();
            MatchService.receiveMatchOperationResult += (id, r, m) => moves.AddRange(m.OfType<MoveCardsModification>().Where(x => x.actionOriginEntityID == trainer.entityID).SelectMany(x => x.moveCardDeltas).Select(d => (d.fromCardAddress.pos, d.toCardAddress.pos)));

            Assert.True(Drop(me.pendingCard, trainer));
            Settle(() => MatchManager.instance.GetCard(trainer.entityID).owner == me.discard);
            Assert.Equal(new[] { $"UseCard@{trainer.entityID}#{CardInfo.Get(trainer.entityID).allPossibleUsable[0].actionGuid}" }, sent.Where(op => op.StartsWith("UseCard")));
            Assert.Equal(new[] { (BoardPos.P1Hand, BoardPos.PENDING_LOCAL), (BoardPos.PENDING_LOCAL, BoardPos.P1Discard) }, moves);
            Assert.Equal(BoardPos.P1Discard, trainer.currentPos);
            Assert.DoesNotContain(me.hand.GetOwnedCards(), c => c.entityID == trainer.entityID);
        }

        // A basic dropped on the bench in the setup shows the bench's effect on that bench.
        [Fact]
        public void ABasicPlacedOnTheBenchShowsTheBenchEffectThere()
        {
            Match();
            var bench = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).bench;
            var basic = match.GetBoardState().p1Hand.First(c => c.cardSourceID == "st1_3");
            Assert.True(Drop(bench, basic));
            Settle(() => MatchManager.instance.GetCard(basic.entityID).owner == bench);
            Assert.Contains(bench.transform.Cast<Transform>(), fx => fx.name.StartsWith("BoardInteraction_Bench_Basic"));
        }

        // The evolved creature's ability, usable in the player's turn, is taken from its card menu and shown as the
        // creature's action; used, it is no longer usable this turn (its option off).
        [Fact]
        public void ACreaturesAbilityIsUsedFromItsMenuOnceATurn()
        {
            var me = FirstTurn();
            var manager = MatchManager.instance;
            var board = match.GetBoardState();
            var evolution = board.p1Hand.First(c => c.cardSourceID == "st1_2");
            var active = manager.GetCard(board.p1Active.entityID);
            Assert.True(Drop(active, evolution));
            Settle(() => board.p1Active == evolution && manager.GetCard(evolution.entityID).owner == me.active);
            var card = manager.GetCard(evolution.entityID);
            var menu = manager.attackOverlay;
            var tap = new TouchInfo(Vector3.zero, null, false);
            UnityEngine.UI.Button Ability() => menu.AbilityOptions.Single(o => o.gameObject.activeSelf).ButtonTransform.GetComponent<UnityEngine.UI.Button>();
            void Tap() { Settle(() => !card.positioner.isAnimating); card.interactions.OnDown(tap); card.interactions.OnUp(tap); Assert.True(menu.isOpen && menu.currentCard == card); }

            Tap();
            Click(Ability());
            var ability = CardInfo.Get(evolution.entityID).allPossibleUsable.Single(a => a.actionType == ActionType.ACTION_TYPE_ABILITY);
            Settle(() => sent.Contains($"UseCard@{evolution.entityID}#{ability.actionGuid}") && card.IsInOwnerSlot());
            Assert.Equal(" Charged Fur", manager.MessageBarScreenSpace.CurrText);
            Tap();
            Assert.False(Ability().interactable);
        }

        private static UnityEngine.UI.Button GetCloseHitbox(AttackOverlay menu) =>
            ((GameObject)typeof(AttackOverlay).GetField("closeHitbox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).GetComponent<UnityEngine.UI.Button>();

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

        // An attack's damage result from the server, as NetworkMatchController hands it on, hits both creatures: each
        // FX event lands, shows its damage on the card and reports back, so the operation completes (well within its 6 s
        // time-out) and the queue settles. (The start-up's FX manager, with the board's FX view of the Match scene, the
        // blank attack effects and its event prefab; the resource manager pools the cards' badges.)
        [Fact]
        public void AttackDamageResultShowsOnEachCreatureHitAndTheQueueMovesOn()
        {
            Match();
            var fx = ManagerSingleton<FXManager>.instance;
            Assert.True(Engine.RunUntil(() => fx._isDoneLoading && fx._board3dViewController, 3000));
            var local = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL);
            var opponent = MatchManager.instance.board.GetPlayer(PlayerID.OPPONENT);
            var attacker = Card("st1_1");
            var active = Card("st1_1", 1, PlayerID.OPPONENT);
            var benched = Card("st1_1", 2, PlayerID.OPPONENT);
            attacker.SetOwnership(local.active);
            active.SetOwnership(opponent.active);
            benched.SetOwnership(opponent.bench);
            Engine.RunFrames(5);
            var damage = new ApplyDamageModification { isFinal = true, actionType = ActionType.ATTACK, actionOriginEntityID = attacker.entityID };
            foreach (var (card, tens) in new[] { (active, 3), (benched, 1) })
                damage.appliedDamageDeltas.Add(new ApplyDamageModification.AppliedDamageDelta { cardAddress = new CardAddress { entityID = card.entityID }, damageAmount = tens * 10, finalDamageAmount = tens });
            var result = new MatchOperationResult { operationStatus = OperationStatus.OPERATION_SUCCESS, playerOperation = new PlayerOperation() };
            result.actionModifications.Add(damage);

            MatchNetworkParser.QueueNetworkOperation(result, result.actionModifications);
            Assert.True(MatchNetworkParser.PerformingAnimations());
            Assert.True(Engine.RunUntil(() => !MatchNetworkParser.PerformingAnimations(), 150, 1f / 30));

            Assert.Equal(3, active.health.GetCurrentTensDamage());
            Assert.Equal(1, benched.health.GetCurrentTensDamage());
        }

        // The portrait hand selection's view (built as a scene fills it; the landscape scene's hand overlay holds the
        // horizontal one), left for the card inspection its overlay opens and returned to as the overlay calls it: the
        // drawer fades to the off target while the inspecting card grows in, then fades back in as the card shrinks away.
        [Fact]
        public void HandSelectionDrawerFadesOutForACardInspectionAndBackOnReturn()
        {
            Match();
            var handOverlay = (HandSelectionOverlay)typeof(SelectionOverlayOpener).GetField("handOverlay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SelectionOverlayOpener.instance);
            var view = Child<HandSelectionOverlayCustomView_V>(handOverlay, "HandSelectionView_V");
            Player.SceneContent.FillSerializedFields(view, new List<MonoBehaviour>());
            var drawer = (CanvasGroup)typeof(HandSelectionOverlayCustomView_V).GetField("ModalDrawerCanvas", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            var card = (PositionCardInRect)typeof(HandSelectionOverlayCustomView_V).GetField("initiatingCard", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);

            view.OnLeave(handOverlay.cardInspectionMenu);
            Engine.RunFrames(30);
            Assert.Equal((0.4f, Vector3.one), (drawer.alpha, card.transform.localScale));
            view.OnReturn(handOverlay.cardInspectionMenu);
            Engine.RunFrames(30);
            Assert.Equal((1f, Vector3.zero), (drawer.alpha, card.transform.localScale));
        }

    }
}
