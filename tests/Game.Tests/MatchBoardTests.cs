using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LANNOLIX.Localization;
using MatchLogic;
using RainierClientSDK.source.Matchmaking;
using SharedLogicUtils.source.Services.Query.Contexts;
using RainierClientSDK;
using StandInServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // The match board, driven through the board pieces and operations the server's results reach.
    public class MatchBoardTests : EngineTest
    {

        public override void Dispose()
        {
            NetworkMatchController.Clear();
            base.Dispose();
        }

        // An AnimatedSetActive as the prefabs hold it (with its Animator and EnabledAnimation); Visible reads its show bool.
        private static AnimatedSetActive Shown(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<EnabledAnimation>();
            return go.AddComponent<AnimatedSetActive>();
        }

        private static bool Visible(Component part) => part.GetComponent<Animator>().GetBool("Visible");

        private static CentralMessageBar MessageBar(out TextMeshProUGUI text)
        {
            var go = new GameObject("MessageBar", typeof(RectTransform));
            var bar = go.AddComponent<CentralMessageBar>();
            text = go.AddComponent<TextMeshProUGUI>();
            Set(bar, "messageText", text);
            Set(bar, "messageLocText", go.AddComponent<LocText>());
            Set(bar, "doneButton", new GameObject("Done").AddComponent<Button>());
            Set(bar, "activeSetter", Shown("Active"));
            return bar;
        }

        // A match made by the server stand-in's matchmaking (starter deck against the bot) and the MatchManager as the match
        // scene holds it (with its network parser and menu navigation); activated unless the caller adds more first.
        private static MatchManager MatchScene(System.Action<GameObject> build = null, bool activate = true)
        {
            var overlays = new GameObject("OverlayManager").AddComponent<OverlayManager>();
            overlays.matchmakingOverlay = new GameObject("Matchmaking").AddComponent<MatchmakingOverlay>();
            Set(overlays.matchmakingOverlay, "cancelButton", new GameObject("Cancel"));
            new GameObject("NewRelic").AddComponent<LANNOLIX.NewRelic.NewRelicManager>();
            NetworkMatchController.Initialize();
            MatchMaker.EnterMatchmaking(new MatchmakingContext { deckID = "starter-deck", gameplayType = GameplayType.PVE, gameMode = GameMode.Standard }, null, null);
            Assert.True(Engine.RunUntil(() => NetworkMatchController.currentMatchID == LocalServer.Instance.Matches.ActiveMatchId, 10));
            var go = new GameObject("MatchManager");
            go.SetActive(false);
            var manager = go.AddComponent<MatchManager>();
            Set(manager, "networkRef", go.AddComponent<MatchNetworkParser>());
            Set(manager, "menuNavigator", new GameObject("Navigation").AddComponent<BattleMenuNavigation>());
            build?.Invoke(go);
            go.SetActive(activate);
            return manager;
        }

        // The rock-paper-scissors result the match start shows: both choices, then the local player's outcome.
        [Fact]
        public void RpsResultShowsBothChoicesAndTheLocalPlayersOutcome()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["battle_you_win"] = "You win!" });
            var display = new GameObject("Rps").AddComponent<RpsResultDisplay>();
            var parts = new Dictionary<string, AnimatedSetActive>();
            foreach (string f in new[] { "visibilityController", "playerChoiceVisibilityController", "opponentChoiceVisibilityController" })
                Set(display, f, parts[f] = Shown(f));
            var animator = display.gameObject.AddComponent<Animator>();
            Set(display, "resultsAnimator", animator);
            Set(display, "messageBarBg", MessageBar(out var text));
            var icons = new Texture[4];
            for (int i = 0; i < 4; i++) icons[i] = new Texture2D(1, 1);
            Set(display, "rpsIcons", icons);
            var mine = new GameObject("Mine").AddComponent<RawImage>();
            var theirs = new GameObject("Theirs").AddComponent<RawImage>();
            Set(display, "playerChoiceIcon", mine);
            Set(display, "opponentChoiceIcon", theirs);

            display.SetupWithUnknownOpponentSelection("option_rock");
            Assert.Same(icons[3], theirs.texture);
            display.SetupWithBothKnownSelections("option_rock", "option_scissors", NetworkMatchController.isPlayer1 ? RPSPlayerResult.PLAYER1_WON : RPSPlayerResult.PLAYER2_WON);
            Assert.Equal((icons[0], icons[2]), (mine.texture, theirs.texture));
            Assert.True(animator.GetBool("ResultReady"));
            display.UpdateResultText();

            Assert.Equal("You win!", text.text);
            Assert.False(Visible(parts["opponentChoiceVisibilityController"]));
            Assert.True(Visible(parts["playerChoiceVisibilityController"]));
        }

        // The harness's key 2 previews the inspector's pair of choices with its outcome: rock over scissors shows a win.
        [Fact]
        public void RpsHarnessKeyPreviewsAWinningPairAsAWin()
        {
            var display = new GameObject("Rps").AddComponent<RpsResultDisplay>();
            foreach (string f in new[] { "visibilityController", "playerChoiceVisibilityController", "opponentChoiceVisibilityController" })
                Set(display, f, Shown(f));
            var animator = display.gameObject.AddComponent<Animator>();
            Set(display, "resultsAnimator", animator);
            Set(display, "playerChoiceIcon", new GameObject("Mine").AddComponent<RawImage>());
            Set(display, "opponentChoiceIcon", new GameObject("Theirs").AddComponent<RawImage>());
            var harness = new GameObject("Harness").AddComponent<RpsTestHarness>();
            Set(harness, "results", display);
            Set(harness, "playerChoice", RpsResultDisplay.RpsChoice.ROCK);
            Set(harness, "opponentChoice", RpsResultDisplay.RpsChoice.SCISSORS);

            Key(KeyCode.Alpha2);
            Assert.Equal(1, animator.GetInteger("Result"));
        }

        // A coin flip result, run by the network parser as it queues it: lead-in message, each coin shown once its
        // animation reports complete, counters, then overlay and message closed. (The match comes from the server stand-in's
        // matchmaking; the MatchManager is built as the match scene holds it.)
        [Fact]
        public void CoinFlipOperationShowsEachFlipAndCountsHeadsAndTails()
        {
            TextMeshProUGUI message = null;
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string> { ["battle_coinflip_x_coins"] = "Flipping {0} coins", ["coin_heads"] = "Heads", ["coin_tails"] = "Tails" });
            var match = MatchScene(matchGo => Set(matchGo.GetComponent<MatchManager>(), "messageBarScreenSpace", MessageBar(out message)), false);
            var matchGo = match.gameObject;
            var go = new GameObject("CoinFlip");
            go.SetActive(false);
            var overlayAnim = go.AddComponent<Animator>();
            var overlay = go.AddComponent<CoinFlipOverlay>();
            var coin = new GameObject("Coin").AddComponent<Animator>();
            coin.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("AnimatorControllers/CoinFlip");
            Set(overlay, "coinAnim", coin);
            Set(overlay, "landingRing", new GameObject("Ring").AddComponent<Animator>());
            foreach (string f in new[] { "textAnim", "tailsCountAnim", "headsCountAnim" })
                Set(overlay, f, Shown(f).GetComponent<Animator>());
            var texts = new Dictionary<string, TextMeshProUGUI>();
            foreach (string f in new[] { "resultText", "tailsCountTxt", "headsCountTxt" })
            {
                var t = new GameObject(f);
                texts[f] = t.AddComponent<TextMeshProUGUI>();
                Set(overlay, f, t.AddComponent<LocText>());
            }
            Set(overlay, "headsLocTextID", "coin_heads");
            Set(overlay, "tailsLocTextID", "coin_tails");
            Set(overlay, "flipCoinLoader", new GameObject("CoinLoader").AddComponent<CoinAssetBundleLoader>());
            match.coinFlip = overlay;
            matchGo.SetActive(true);

            var op = new CoinFlipOperation(new MatchOperationResult(), new CoinFlipModification { flipResults = "10" });
            MatchNetworkParser.QueueOperation(op);
            Assert.True(Engine.RunUntil(() => message.text == "Flipping 2 coins", 3, 0.1f));
            Assert.True(Engine.RunUntil(() => overlayAnim.GetBool("IsOpen"), 30, 0.1f));
            Assert.Equal("", texts["resultText"].text);
            Assert.True(Engine.RunUntil(() => texts["resultText"].text != "", 30, 0.1f));
            Assert.Equal(("Heads", "1", "0"), (texts["resultText"].text, texts["headsCountTxt"].text, texts["tailsCountTxt"].text));
            Assert.True(Engine.RunUntil(() => !op.IsRunning, 100, 0.1f));

            Assert.Equal(("Tails", "1", "1"), (texts["resultText"].text, texts["headsCountTxt"].text, texts["tailsCountTxt"].text));
            Assert.Equal(CoinFlipOverlay.CoinOverlayState.Closed, overlay.currentState);
            Assert.False(overlayAnim.GetBool("IsOpen"));
            Assert.False(Visible((Component)typeof(CentralMessageBar).GetField("activeSetter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(match.MessageBarScreenSpace)));
        }

        // Through the path that runs: the match against the bot starts in the Match scene as the player builds it;
        // the server's opening, as NetworkMatchController hands it on, opens the scene's coin flip overlay (the deck's
        // coin, closed once its controller has landed it and its result shown), enters the setup (both decks laid out) and deals: each side's hand and
        // prizes leave its deck, the local hand showing the server's cards. A deck of few basics whose first deal (by the
        // server's shuffle, seeded) has none is redealt: each side's hands without a basic are shown (local, then opponent's) until Done.
        [Fact]
        public void ServerOpeningShowsTheCoinFlipEntersSetupAndDealsHandsAndPrizes()
        {
            var cards = LocalServer.Instance.Decks["starter-deck"].cards;
            cards.Clear();
            cards["st1_1"] = 4;
            cards["st1_5"] = 56;
            LocalServer.Instance.OwnedCards["st1_5"] = 56;
            LocalServer.Instance.Matches.Random = new System.Random(2);
            var mulligans = new List<int>();
            int redeals = 0;
            MatchService.receiveMatchOperationResult += (id, r, m) => redeals += m.OfType<RevealCardsModification>().Count(x => x.revealType == MatchLogic.RevealCards.RevealType.MulliganReveal);
            Assert.True(MatchInScene(mulligans));
            Assert.Equal(3, redeals);
            Assert.Equal(redeals, mulligans.Sum());
            Assert.Contains(NetworkMatchController.currentMatchInfo.GetBoardState().p1Hand, c => c.cardSourceID == "st1_1");
            var match = MatchManager.instance;
            var board = NetworkMatchController.currentMatchInfo.GetBoardState();
            Assert.Equal(CoinFlipOverlay.CoinOverlayState.Closed, match.coinFlip.currentState);
            // The coin's controller landed it: its result was shown.
            Assert.Contains(((LocText)typeof(CoinFlipOverlay).GetField("resultText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(match.coinFlip)).GetComponent<TMP_Text>().text, new[] { "Heads", "Tails" });
            // The deck's coin has no art: the coin's front face is darkened.
            var coin = (MeshRenderer)typeof(CoinAssetBundleLoader).GetField("coinMesh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(match.GetComponentInChildren<CoinAssetBundleLoader>(true));
            Assert.Equal((2, Color.black), (coin.sharedMaterials.Length, coin.sharedMaterials[1].color));
            Assert.Equal(MatchManager.MatchState.Setup, match.currentState);
            var local = match.board.GetPlayer(PlayerID.LOCAL);
            var opponent = match.board.GetPlayer(PlayerID.OPPONENT);
            Assert.Equal(board.p1Hand.Select(c => c.entityID).OrderBy(id => id), local.hand.GetOwnedCards().Select(c => c.entityID).OrderBy(id => id));
            Assert.Equal((7, 6, board.p1Deck.Count), (local.hand.GetOwnedCards().Count(), local.prize.GetOwnedCards().Count(), local.deck.GetOwnedCards().Count()));
            Assert.Equal((7, 6, board.p2Deck.Count), (opponent.hand.GetOwnedCards().Count(), opponent.prize.GetOwnedCards().Count(), opponent.deck.GetOwnedCards().Count()));
        }

        // From the scene's own controls: with a creature dropped as the starter, two clicks of the
        // end-turn button send one EndTurn, and the turn's draws leave both decks and hands as the server's; the setup ends (its creatures revealed), the bot sets up and plays its turn whenever it goes first, and
        // the player's turn comes with its move time: the action timer shows 15 s before it runs out, and running out
        // sends the EndTurn the server applies (the bot's turn follows).
        [Fact]
        public void EndTurnGoesOutOncePerPressAndTheActionTimerEndsTheTurn()
        {
            var deck = LocalServer.Instance.Decks["starter-deck"].cards;
            deck.Clear();
            deck["st1_1"] = 4;
            deck["st1_5"] = 56;
            LocalServer.Instance.OwnedCards["st1_5"] = 56;
            MatchInScene();
            var info = NetworkMatchController.currentMatchInfo;
            int endTurns = 0;
            MatchService.receiveMatchOperationResult += (id, r, m) => endTurns += r.playerOperation.operationType == "EndTurn" ? 1 : 0;
            var starter = info.GetBoardState().p1Hand.First(c => c.cardSourceID == "st1_1");
            var local = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL);
            var active = local.active;
            Assert.True(((PlayerCardDropTarget[])typeof(PlayerCardOwner).GetField("myDropTargets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(active))[0].OnReceiveDrop(MatchManager.instance.GetCard(starter.entityID)));
            Assert.True(Engine.RunUntil(() => MatchManager.instance.GetCard(starter.entityID).owner == active && info.GetBoardState().p1Active == starter && !MatchNetworkParser.PerformingAnimations(), 400, 0.05f));
            Assert.Same(starter, info.GetBoardState().p1Active);

            var button = MatchManager.instance.MatchInfoSidebar.EndTurnButton.EndButtonTransform.GetComponent<Button>();
            Click(button);
            Click(button);
            Assert.True(Engine.RunUntil(() => MatchManager.instance.currentState == MatchManager.MatchState.LocalTurn && info.GetBoardState().p2Active != null && !MatchNetworkParser.PerformingAnimations(), 4000, 0.05f));
            Assert.Equal(1, endTurns);
            // The turn's draws leave both sides' decks and hands as the server's.
            var board = info.GetBoardState();
            var them = MatchManager.instance.board.GetPlayer(PlayerID.OPPONENT);
            Assert.Equal((board.p1Deck.Count, board.p2Deck.Count, board.p1Hand.Count, board.p2Hand.Count),
                (local.deck.GetOwnedCards().Count(), them.deck.GetOwnedCards().Count(), local.hand.GetOwnedCards().Count(), them.hand.GetOwnedCards().Count()));
            // The setup ends with its creatures revealed: the opponent's active spot, its card flipped and at rest;
            // the scene's reveal grid drawer stands closed, ready to open.
            var opponent = (OpponentActiveController)MatchManager.instance.board.GetPlayer(PlayerID.OPPONENT).active;
            Assert.True(opponent.IsActiveSpotRevealed());
            Assert.False(opponent.ActiveCard.positioner.isAnimating);
            Assert.True(MatchManager.instance.CardRevealMenu.TargetContainer.IsClosed);

            var timer = MatchManager.instance.actionTimer;
            var visibility = (Animator)typeof(ActionTimer).GetField("timerVisibilityController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timer);
            Assert.True(Engine.RunUntil(() => visibility.GetBool("Visible"), 4000, 0.05f));
            float shown = Time.time;
            Assert.Equal(1, endTurns);
            Assert.True(Engine.RunUntil(() => endTurns == 2, 4000, 0.05f));
            Assert.InRange(Time.time - shown, 15f, 17f);
            Assert.True(Engine.RunUntil(() => MatchManager.instance.currentState == MatchManager.MatchState.OpponentTurn, 4000, 0.05f));
        }

        // The setup's banner asks for the active creature (as the shipped English table words it), with no done button
        // (the setup can't end yet), and its starter timer places a creature when the player's move time runs out; the banner
        // then offers done, whose click ends the setup (one EndTurn) and closes it.
        [Fact]
        public void SetupBannersAskForTheStarterThenTheirDoneButtonEndsTheSetup()
        {
            MatchInScene();
            var info = NetworkMatchController.currentMatchInfo;
            var bar = MatchManager.instance.MessageBarScreenSpace;
            var done = bar.DoneButtonTransform.GetComponent<Button>();
            int endTurns = 0;
            MatchService.receiveMatchOperationResult += (id, r, m) => endTurns += r.playerOperation.operationType == "EndTurn" ? 1 : 0;
            Assert.Equal("Choose your Active creature.", bar.CurrText);
            Assert.False(done.gameObject.activeSelf);

            float start = Time.time;
            Assert.True(Engine.RunUntil(() => done.IsActive() && done.IsInteractable(), 4000, 0.05f));
            Assert.InRange(Time.time - start, 85f, 100f);
            Assert.NotNull(info.GetBoardState().p1Active);
            Assert.Equal("Place creatures on your Bench, then press Done.", bar.CurrText);
            Click(done);
            Assert.True(Engine.RunUntil(() => MatchManager.instance.currentState != MatchManager.MatchState.Setup, 4000, 0.05f));
            Assert.Equal(1, endTurns);
            Assert.False(done.gameObject.activeSelf);
        }

        // In the player's turn the player's match clock (from the 25 minutes of the player's default settings) runs
        // down; the opponent's stands.
        [Fact]
        public void ThePlayersClockRunsDownInTheirTurn()
        {
            MatchInScene();
            var info = NetworkMatchController.currentMatchInfo;
            var sidebar = MatchManager.instance.MatchInfoSidebar;
            var starter = info.GetBoardState().p1Hand.First(c => MatchManager.instance.GetCard(c.entityID).cardInfo.placeableBoardPos.Count > 0);
            var active = MatchManager.instance.board.GetPlayer(PlayerID.LOCAL).active;
            Assert.True(((PlayerCardDropTarget[])typeof(PlayerCardOwner).GetField("myDropTargets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(active))[0].OnReceiveDrop(MatchManager.instance.GetCard(starter.entityID)));
            Assert.True(Engine.RunUntil(() => info.GetBoardState().p1Active != null && !MatchNetworkParser.PerformingAnimations(), 400, 0.05f));
            Click(sidebar.EndTurnButton.EndButtonTransform.GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => MatchManager.instance.currentState == MatchManager.MatchState.LocalTurn && !MatchNetworkParser.PerformingAnimations(), 4000, 0.05f));

            var (mine, theirs) = (sidebar.Local.PlayerClock.RemainingTime, sidebar.Oppo.PlayerClock.RemainingTime);
            Assert.InRange(mine.TotalSeconds, 1400, 1500);
            Engine.RunFrames(100, 0.05f);
            Assert.InRange((mine - sidebar.Local.PlayerClock.RemainingTime).TotalSeconds, 4.9, 5.1);
            Assert.Equal(theirs, sidebar.Oppo.PlayerClock.RemainingTime);
        }

        // ApplyDamage/Heal operations end in DamageCounterController.Initialize.
        [Fact]
        public void DamageCounterShowsDamageWithImpactAndHealingWithout()
        {
            var go = new GameObject("DamageCounter");
            go.SetActive(false);
            var counter = go.AddComponent<DamageCounterController>();
            var text = go.AddComponent<TextMeshPro>();
            var particles = new GameObject("Impact");
            Set(counter, "_damageText", text);
            Set(counter, "damageColor", Color.red);
            Set(counter, "healColor", Color.green);
            Set(counter, "impactParticles", particles);
            go.SetActive(true);

            counter.Initialize(30);
            Assert.Equal("+30", text.text);
            Assert.Equal(Color.red, text.color);
            Assert.True(particles.activeSelf);

            counter.Initialize(-20);
            Assert.Equal("-20", text.text);
            Assert.Equal(Color.green, text.color);
            Assert.False(particles.activeSelf);
        }

        // At WeakResistRetreatBar.SetupRetreatEntry (the stack overlay's attack list calls it; the overlay itself
        // needs its card carousel prefab, and a card on the board needs its full view, see MatchCardTests): a bar that
        // disables rather than hides shows a creature whose retreat cost is above the entry's icon limit with the short
        // display, attached over needed, its button off while the creature is not the active one; a hiding bar hides it.
        [Fact]
        public void RetreatEntryShowsTheShortCostDisplayAboveTheIconLimit()
        {
            LocalServer.Instance.Cards["st1_2"].retreatCost = 5;
            MatchScene();
            var entity = NetworkMatchController.currentMatchInfo.GetMatchEntities(BoardPos.P1Deck).OfType<CardEntity>().First(c => c.cardSourceID == "st1_2");
            var cardGo = new GameObject("Card3D");
            cardGo.SetActive(false);
            var card = cardGo.AddComponent<Card3D>();
            cardGo.SetActive(true);
            // (The card's data as Card3D.SetData stores it; its view, which SetData also sets up, is not part of this.)
            typeof(Card3D).GetProperty(nameof(Card3D.cardInfo)).SetValue(card, CardInfo.Get(entity.entityID));

            var bar = new GameObject("WeakResistRetreat");
            bar.SetActive(false);
            var retreat = new GameObject("Retreat", typeof(RectTransform)).AddComponent<RetreatOption>();
            var icons = new GameObject("Icons").AddComponent<EnergyCostDisplay>();
            var shortGo = new GameObject("Short");
            var shortDisplay = shortGo.AddComponent<ShortRetreatCostDisplay>();
            var text = shortGo.AddComponent<TextMeshProUGUI>();
            var empty = new GameObject("Empty").AddComponent<Image>();
            Set(shortDisplay, "emptyEnergy", empty);
            Set(shortDisplay, "filledEnergy", new GameObject("Filled").AddComponent<Image>());
            Set(shortDisplay, "locText", shortGo.AddComponent<LocText>());
            Set(retreat, "retreatCostDisplay", icons);
            Set(retreat, "shortRetreatCostDisplay", shortDisplay);
            Set(retreat, "customBtnSetup", retreat.gameObject.AddComponent<DynamicButtonAnimStates>());
            var button = new GameObject("Button").AddComponent<Button>();
            Set(retreat, "btnMain", button);
            Set(retreat, "energyFilledFX_NoText", new GameObject("FilledFX").AddComponent<ModelUiRenderer>());
            var entry = bar.AddComponent<WeakResistRetreatBar>();
            Set(entry, "retreatOption", retreat);
            Set(entry, "cantRetreatMode", WeakResistRetreatBar.CantRetreatMode.DISABLE_INTERACTION);
            bar.SetActive(true);
            var assets = new GameObject("AttackAssets").AddComponent<AttackEntryAssetRegistry>();

            entry.SetupRetreatEntry(card, null, assets);
            Assert.True(retreat.gameObject.activeSelf && shortGo.activeSelf);
            Assert.False(icons.gameObject.activeSelf);
            Assert.Equal("0/<b>5</b>", text.text);
            Assert.True(empty.gameObject.activeSelf);
            Assert.False(button.interactable);

            Set(entry, "cantRetreatMode", WeakResistRetreatBar.CantRetreatMode.HIDE_BUTTON);
            entry.SetupRetreatEntry(card, null, assets);
            Assert.False(retreat.gameObject.activeSelf);
        }

        // The turn clock's animator state.
        [Fact]
        public void MatchClockResetRunsTheClockAndOpponentTurnStopsIt()
        {
            var animator = new GameObject("Clock").AddComponent<Animator>();
            var clock = animator.gameObject.AddComponent<MatchClockAnimationTrigger>();
            Set(clock, "animationPlayer", animator);

            clock.ClockActivityChanged(false);
            Assert.True(animator.GetBool("IsOpponentTurn"));
            clock.ResetClock();
            Assert.False(animator.GetBool("IsOpponentTurn"));
            Assert.True(animator.GetBool("Reset"));
        }

        // The in-match hover setting is loaded from and saved to the player's preferences.
        [Fact]
        public void HoverSettingLoadsDefaultOnAndKeepsThePlayersChoice()
        {
            MatchToggleSettings Open()
            {
                var go = new GameObject("Settings");
                go.SetActive(false);
                var settings = go.AddComponent<MatchToggleSettings>();
                settings.hoverToggle = new GameObject("Hover").AddComponent<Toggle>();
                settings.hoverToggle.isOn = false;
                go.SetActive(true);
                return settings;
            }

            var first = Open();
            Assert.True(first.hoverToggle.isOn);
            first.hoverToggle.isOn = false;
            first.ToggleHoverToggleButton();
            Object.Destroy(first.gameObject);

            Assert.False(Open().hoverToggle.isOn);
        }

        // The prize counter on the battle HUD.
        [Fact]
        public void PrizeCounterShowsTheInitialAndUpdatedCount()
        {
            var go = new GameObject("Prizes");
            var counter = go.AddComponent<BIO_PrizeCounter>();
            var text = go.AddComponent<TextMeshProUGUI>();
            Set(counter, "prizeCountDisplay", go.AddComponent<LocText>());
            Set(counter, "prizeChangeanim", go.AddComponent<Animation>());
            counter.Initialize();
            Assert.Equal("0", text.text);
            counter.UpdatePrizeCount(5);
            Assert.Equal("5", text.text);
        }

        // The attack overlay's split of a card's actions (ActionListUtils): abilities, bench abilities,
        // attach and evolve go with the abilities, attacks apart, each action once, other types dropped.
        [Fact]
        public void ActionsSplitIntoAbilitiesAndAttacksEachOnce()
        {
            KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction> A(string guid, MatchLogic.ActionType type) =>
                new KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>(null, new MatchLogic.MatchAction { actionGuid = guid, actionType = type });
            var all = new[]
            {
                A("a1", MatchLogic.ActionType.ACTION_TYPE_ATTACK), A("b1", MatchLogic.ActionType.ACTION_TYPE_ABILITY), A("a1", MatchLogic.ActionType.ACTION_TYPE_ATTACK),
                A("b2", MatchLogic.ActionType.ACTION_TYPE_BENCH_ABILITY), A("e1", MatchLogic.ActionType.ACTION_TYPE_ENERGY_ATTACH), A("v1", MatchLogic.ActionType.ACTION_TYPE_EVOLUTION),
                A("x1", MatchLogic.ActionType.PowerOfUnknownFavor), A("a2", MatchLogic.ActionType.ACTION_TYPE_ATTACK)
            };
            var abilities = new List<KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>>();
            var attacks = new List<KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>>();

            ActionListUtils.ExtractAttacksAndAbilities(all, abilities, out int abilityCount, attacks, out int attackCount);

            Assert.Equal(new[] { "b1", "b2", "e1", "v1" }, abilities.ConvertAll(a => a.Value.actionGuid));
            Assert.Equal(new[] { "a1", "a2" }, attacks.ConvertAll(a => a.Value.actionGuid));
            Assert.Equal((4, 2), (abilityCount, attackCount));
        }

        // At AvatarManager.SendEmote (PlayEmote needs the match scene's MatchManager and avatar controller):
        // an emote reaches the server's match at most once per 3.5 s cooldown.
        [Fact]
        public void EmoteIsSentToTheMatchAtMostOncePerCooldown()
        {
            StandInServer.LocalServer.Instance.Matches.Create("starter-deck", MatchLogic.GameplayType.PVE.ToString(), MatchLogic.GameMode.Standard.ToString());
            var sent = new List<string>();
            System.Action<string, MatchLogic.MatchOperationResult, List<MatchLogic.ActionModification>> onResult = (id, r, m) => sent.Add(r.playerOperation.operationType);
            RainierClientSDK.MatchService.receiveMatchOperationResult += onResult;
            var avatars = new GameObject("AvatarManager").AddComponent<AvatarManager>();
            var send = typeof(AvatarManager).GetMethod("SendEmote", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                send.Invoke(avatars, new object[] { "wave" });
                send.Invoke(avatars, new object[] { "cheer" });
                Engine.RunFrames(3, 1f);
                send.Invoke(avatars, new object[] { "cheer" });
                Engine.RunFrames(1, 1f);
                send.Invoke(avatars, new object[] { "thumbs" });
                Engine.RunFrames(2);
            }
            finally
            {
                RainierClientSDK.MatchService.receiveMatchOperationResult -= onResult;
            }
            Assert.Equal(new[] { "SendEmote:wave", "SendEmote:thumbs" }, sent);
        }
    }
}
