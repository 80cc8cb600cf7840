// Stand-in for the game server: the matches of the local player against a bot, with a plain rules engine that deals, offers the plain moves, applies them to its board and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using Newtonsoft.Json;
using RainierClientSDK;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;

namespace StandInServer
{
    public class OfflineSetup
    {
        public PlayerSettings player;
        public PlayerSettings opponent;
        public int prizeCount = 6;
        public string boardStateJson;
        public bool goFirst = true;
        public int coinState = -1;
        public bool tutorial = true;
        public readonly OfflineGameState gameState = new OfflineGameState();
    }

    // The rules engine offers and applies only these moves: a basic creature from the hand to an empty active spot or a
    // bench with room; an energy or tool from the hand onto one's creature in play; an evolution onto the creature it
    // evolves from; an attack of the active creature whose cost its energy pays (its damage to the opposing active
    // creature, a knock-out at its HP, the match won when the other side has no creature left); a trainer (not a tool or
    // stadium) played from the hand, which goes through the pending spot to the discard (its effect is not played); an
    // ability of a creature in play, once a turn (marked used, no effect); a retreat to the bench; the end of a turn (the
    // next player draws). A move the rules do not allow changes nothing and is answered empty. The setup's status shows
    // the player's banners: place the active creature (the client's starter timer), then done (which ends the setup).
    public class MatchStore
    {
        public readonly Dictionary<string, MatchInfo> Lookup = new Dictionary<string, MatchInfo>();
        public readonly OfflineSetup OfflineSetup = new OfflineSetup();
        public string ActiveMatchId;
        private int operationNumber;
        // The shuffles and the coin (a test may seed it).
        public Random Random = new Random();
        private const int HandSize = 7;
        private const string Creature = "Daldedor";

        public bool Exists(string matchId) => matchId != null && Lookup.ContainsKey(matchId);

        private MatchInfo Current(string matchId) => Lookup.TryGetValue(matchId ?? ActiveMatchId ?? "", out var match) ? match : null;

        private static LocalServer Server => LocalServer.Instance;

        private static CardRecord Record(CardEntity card) => card != null && Server.Cards.TryGetValue(card.cardSourceID ?? "", out var r) ? r : new CardRecord();

        public static CardActionRecord ActionRecord(MatchAction action) => action == null ? null : Server.Cards.Values.SelectMany(c => c.actions).FirstOrDefault(a => a.id == action.actionSourceID);

        // Offline matches (tutorial, test, PVE) take each side from the offline setup where it is set.
        private bool IsOffline(string gameplayType)
        {
            return ClientHandler.instance?.useOffline == true || gameplayType == nameof(GameplayType.PVE) || gameplayType == nameof(GameplayType.TEST);
        }

        public bool CanCreate(string deckId, string gameplayType)
        {
            return deckId != null && Server.Decks.ContainsKey(deckId) || IsOffline(gameplayType) && OfflineSetup.player?.deckInfo != null;
        }

        // Sets up a match of the player's deck against the bot (a copy of the same deck, or the offline setup's decks; the
        // player's outfit, or offline the one the client set for the opponent, if any); the decks are the board it starts with.
        public MatchCreated Create(string deckId, string gameplayType, string gameMode)
        {
            bool offline = IsOffline(gameplayType);
            var mySettings = offline ? OfflineSetup.player : null;
            var botSettings = offline ? OfflineSetup.opponent : null;
            var deck = mySettings?.deckInfo ?? Server.Decks[deckId];
            var botDeck = botSettings?.deckInfo ?? deck;
            var match = new MatchInfo { matchID = Guid.NewGuid().ToString() };
            match.matchDetails.gameplayType = gameplayType;
            match.matchDetails.gameMode = gameMode;
            match.scripted = gameplayType == nameof(GameplayType.PVE) && OfflineSetup.tutorial;
            match.botAutoplay = !match.scripted;
            // The timers are the player's match settings (an offline match's are the ones the client set for it).
            match.matchTimer = mySettings?.useMatchTimer ?? MatchService.useMatchTimer;
            match.operationTimer = mySettings?.useOperationTimer ?? MatchService.useOperationTimer;
            var board = new MatchBoard();
            match.UpdateMatchBoard(board);
            AddDeck(match, deck, true);
            AddDeck(match, botDeck, false);
            var me = new PlayerDetails { playerId = Server.AccountId, playerName = mySettings?.name ?? Server.PlayerName, deckInfo = deck, outfit = mySettings?.outfit ?? RainierClientSDK.Inventory.InventoryService.currentOutfit };
            var bot = new PlayerDetails { playerId = "bot", playerName = botSettings?.name ?? "Bot", deckInfo = botDeck, outfit = offline ? botSettings?.outfit : me.outfit };
            match.myPlayerInfo = new PlayerInfo { details = me, isPlayer1 = true, matchRemainingTime = MatchService.matchTime };
            match.opPlayerInfo = new PlayerInfo { details = bot, isPlayer1 = false, matchRemainingTime = MatchService.matchTime };
            Lookup[match.matchID] = match;
            ActiveMatchId = match.matchID;
            OfflineSetup.gameState.CurrentOperation.workingBoard = board;
            return new MatchCreated { matchId = match.matchID, players = new[] { me, bot } };
        }

        // Each card of the deck becomes an entity in its side's deck, with the actions printed on it.
        private static void AddDeck(MatchInfo match, DeckInfo deck, bool player1)
        {
            foreach (var kvp in deck.cards)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    var record = Server.Cards.TryGetValue(kvp.Key, out var r) ? r : new CardRecord();
                    var card = new CardEntity { entityID = Guid.NewGuid().ToString(), cardSourceID = kvp.Key, isPlayer1 = player1, cardEnergyIcon = record.category == "Energy" ? record.typing : "" };
                    match.GetBoardState().Place(card, player1 ? BoardPos.P1Deck : BoardPos.P2Deck);
                    match.cardActions[card.entityID] = record.actions.Select(a => new CardAction
                    {
                        actionGuid = Guid.NewGuid().ToString(),
                        actionName = a.name,
                        actionSourceID = a.id,
                        parentEntityID = card.entityID,
                        actionType = record.category == Creature && (a.cost != "" || a.damage > 0) ? ActionType.ACTION_TYPE_ATTACK : ActionType.ACTION_TYPE_ABILITY
                    }).ToList();
                    foreach (var action in match.cardActions[card.entityID])
                    {
                        match.actions[action.actionGuid] = action;
                    }
                }
            }
        }

        // Both seats are ready once the player readies up: each side's deck is shuffled (a scripted tutorial keeps its
        // order), the coin decides who goes first and the setup turn begins, then each side draws its hand and sets its
        // prizes from its deck, as operation results the client plays out once its match scene has started. A hand with
        // no basic creature is a mulligan: it is revealed to both sides (the client collects it) and the deck shuffled
        // again until the hand holds one; the client shows the mulligans once the hands are dealt. (A board state is a
        // full rebuild of the client's board, sent when a saved board is loaded.)
        public void ReadyUp(string matchId)
        {
            var match = Current(matchId);
            if (match == null || match.matchStarted)
            {
                return;
            }
            match.matchStarted = true;
            match.matchState = MatchInfo.MatchState.Active;
            match.canEndTurn = true;
            var board = match.GetBoardState();
            var deal = Result(match, "Deal", null, null);
            bool mulligan = false;
            foreach (bool player1 in new[] { true, false })
            {
                var deck = player1 ? board.p1Deck : board.p2Deck;
                if (!match.scripted)
                {
                    deck = deck.OrderBy(_ => Random.Next()).ToList();
                }
                Reindex(deck);
                while (!deck.Take(HandSize).Any(IsBasic) && deck.Any(IsBasic))
                {
                    var shown = new RevealCardsModification.RevealCardsModData { revealToP1 = true, revealToP2 = true };
                    shown.revealedCardsDelta.AddRange(deck.Take(HandSize).Select(card => new RevealCardsModification.RevealCardDelta { cardAddress = new CardAddress(card.entityID, card.currentPos, card.index) }));
                    deal.actionModifications.Add(new RevealCardsModification { revealType = RevealCards.RevealType.MulliganReveal, actionModificationData = shown });
                    deck = deck.OrderBy(_ => Random.Next()).ToList();
                    Reindex(deck);
                    mulligan = true;
                }
                var draw = new MoveCardsModification { revealToP1 = player1, revealToP2 = !player1 };
                foreach (var card in deck.Take(HandSize))
                {
                    MoveTo(match, draw, card, player1 ? BoardPos.P1Hand : BoardPos.P2Hand);
                }
                Reindex(player1 ? board.p1Deck : board.p2Deck);
                var prizes = new MoveCardsModification();
                foreach (var card in deck.Skip(HandSize).Take(OfflineSetup.prizeCount))
                {
                    MoveTo(match, prizes, card, player1 ? BoardPos.P1Prize : BoardPos.P2Prize);
                }
                Reindex(player1 ? board.p1Deck : board.p2Deck);
                deal.actionModifications.Add(draw);
                deal.actionModifications.Add(prizes);
            }
            if (mulligan)
            {
                deal.actionModifications.Add(new CreateUITriggerModification { uiTriggerDelta = { triggerKey = ClientTrigger.MULLIGAN_SHOW_HAND }, revealToP1 = true, revealToP2 = true });
            }
            deal.actionModifications.Add(SetupStatus(0, "battle_setup_place_active"));
            SetTurn(match, 0);
            Recompute(match);

            bool heads = OfflineSetup.coinState >= 0 && match.scripted ? OfflineSetup.coinState == 0 : Random.Next(2) == 0;
            match.firstPlayer = heads ? PlayerValues.PLAYER_1_ID : PlayerValues.PLAYER_2_ID;
            // The flip is the player's coin: heads the player wins it, tails the bot.
            match.coinFlipsWon[heads ? 0 : 1]++;
            var result = Result(match, "CoinFlip", null, null);
            result.actionModifications.Add(new CoinFlipModification { flipResults = heads ? "1" : "0", headsCount = heads ? 1 : 0, useP1Coin = true });
            result.actionModifications.Add(TurnModification(0));
            Send(match, result);
            Send(match, deal);
        }

        // --- The moves: each is answered on a later frame, as a real server's reply would arrive. ---

        public void Place(string matchId, bool player1, string entityID, BoardPos pos, string label) => Later(matchId, match => DoPlace(match, player1, entityID, pos, label));

        public void Attach(string matchId, bool player1, string entityID, string targetID, string label) => Later(matchId, match => DoAttach(match, player1, entityID, targetID, label));

        public void Evolve(string matchId, bool player1, string entityID, string targetID, string label) => Later(matchId, match => DoEvolve(match, player1, entityID, targetID, label));

        public void UseCard(string matchId, bool player1, string entityID, string actionGuid, string label) => Later(matchId, match => DoUseCard(match, player1, entityID, actionGuid, label));

        public void Retreat(string matchId, bool player1, string label) => Later(matchId, match => DoRetreat(match, player1, label));

        // The turn ends once per request: the request stays taken until the turn changes (or the end is refused).
        public void EndTurn(string matchId, bool player1, string label) => Later(matchId, match => DoEndTurn(match, player1, label));

        public void SelectInput(string matchId, PlayerSelection selection, string label) => Later(matchId, match => DoSelect(match, selection, label));

        // The side that concedes a running match loses: the end-game result names the winner, then the match ends.
        public void Concede(string matchId, bool player1, string label)
        {
            Later(matchId, match =>
            {
                var result = Result(match, label, null, null);
                if (match.matchState == MatchInfo.MatchState.Active)
                {
                    result.actionModifications.Add(EndGame(match, player1 ? PlayerValues.PLAYER_2_ID : PlayerValues.PLAYER_1_ID, "concede"));
                }
                Send(match, result);
            });
        }

        // The bot answers an emote with the same emote.
        public void Emote(string matchId, string emoteName, string label)
        {
            Later(matchId, match =>
            {
                Send(match, Result(match, label, null, null));
                Server.Later(() => MatchService.RaiseEmote(emoteName));
            });
        }

        // A message the rules do not act on is answered with an empty result.
        public void Acknowledge(string matchId, string operationType, string originEntityID, string actionGuid)
        {
            Later(matchId, match => Send(match, Result(match, operationType, originEntityID, actionGuid)));
        }

        // A game message is acknowledged; a tester's saved operations (SAVE_PLAYER_OPERATIONS: case name, operation count,
        // suites, tags, local, qTest id, the operations) also come back as the test case: its name, its file (the operations
        // received) and a response text.
        public void GameMessage(string matchId, ServerMessage message, string label)
        {
            Acknowledge(matchId, label, null, null);
            if (message.messageType == MessageType.SAVE_PLAYER_OPERATIONS)
            {
                var args = message.args;
                var operations = (List<string>)args[6];
                string response = $"Test case '{args[0]}' saved: {args[1]} of the {operations.Count} operations, up to operation {message.operationID}.";
                Later(matchId, match => MatchService.RaiseSaveOperationString(match.matchID, new[] { (string)args[0], JsonConvert.SerializeObject(operations, Formatting.Indented), response }));
            }
        }

        private void Later(string matchId, Action<MatchInfo> move)
        {
            var match = Current(matchId);
            if (match != null)
            {
                Server.Later(() => move(match));
            }
        }

        private bool CanMove(MatchInfo match, bool player1, bool inSetup = false)
        {
            return match.matchState == MatchInfo.MatchState.Active && match.pendingSelection == null
                && (match.turnPlayer == (player1 ? PlayerValues.PLAYER_1_ID : PlayerValues.PLAYER_2_ID) || inSetup && match.turnPlayer == 0);
        }

        private static List<CardEntity> Bench(MatchBoard board, bool player1) => board.GetMatchEntities(player1 ? BoardPos.P1Bench : BoardPos.P2Bench).OfType<CardEntity>().ToList();

        private static CardEntity Active(MatchBoard board, bool player1) => player1 ? board.p1Active : board.p2Active;

        private static List<CardEntity> InPlay(MatchBoard board, bool player1) => new[] { Active(board, player1) }.Where(c => c != null).Concat(Bench(board, player1)).ToList();

        private static CardEntity Card(MatchInfo match, bool player1, string entityID, BoardPos pos)
        {
            return match.GetBoardState().GetEntityByID(entityID) is CardEntity card && card.isPlayer1 == player1 && card.parent == null && card.currentPos == pos ? card : null;
        }

        private static BoardPos HandOf(bool player1) => player1 ? BoardPos.P1Hand : BoardPos.P2Hand;

        private static bool IsBasic(CardEntity card) => Record(card).category == Creature && string.Equals(Record(card).stage, "BASIC", StringComparison.OrdinalIgnoreCase);

        private bool CanPlace(MatchInfo match, bool player1, CardEntity card, BoardPos pos)
        {
            var board = match.GetBoardState();
            if (card == null || !IsBasic(card))
            {
                return false;
            }
            var limit = (player1 ? match.myPlayerInfo : match.opPlayerInfo).benchLimit;
            return pos == (player1 ? BoardPos.P1FocusA : BoardPos.P2FocusA) && Active(board, player1) == null
                || pos == (player1 ? BoardPos.P1Bench : BoardPos.P2Bench) && Bench(board, player1).Count < limit;
        }

        private void DoPlace(MatchInfo match, bool player1, string entityID, BoardPos pos, string label)
        {
            var card = Card(match, player1, entityID, HandOf(player1));
            var result = Result(match, label, entityID, null);
            if (CanMove(match, player1, true) && CanPlace(match, player1, card, pos))
            {
                var move = new MoveCardsModification { revealToP1 = true, revealToP2 = true, actionOriginEntityID = card.entityID, actionOriginBoardPos = card.currentPos };
                MoveTo(match, move, card, pos);
                result.actionModifications.Add(move);
                // The player's active creature is set up: the banner now offers done.
                if (player1 && match.turnPlayer == 0 && pos == BoardPos.P1FocusA)
                {
                    result.actionModifications.Add(SetupStatus(1, "battle_setup_place_bench"));
                }
            }
            Send(match, result);
        }

        // The player's setup banner (SETUP_STATUS): its stage (-1 hides it, 0 shows it, 1 with its done button) and text id.
        private static CreateUITriggerModification SetupStatus(int stage, string body)
        {
            return new CreateUITriggerModification { uiTriggerDelta = { triggerKey = ClientTrigger.SETUP_STATUS, value = stage, body = body }, revealToP1 = true };
        }

        // Energy and tools attach to one's creatures in play; an evolution onto the creature one stage below it of its line.
        private static List<CardEntity> AttachTargets(MatchInfo match, bool player1, CardEntity card)
        {
            var record = Record(card);
            var inPlay = InPlay(match.GetBoardState(), player1);
            if (record.category == "Energy" || record.formats.Contains("SplitTTrainerTool"))
            {
                return inPlay;
            }
            int stage = StageNumber(record.stage);
            if (record.category == Creature && stage > 0)
            {
                return inPlay.Where(c => StageNumber(Record(c).stage) == stage - 1 && Record(c).baseEvolution == record.baseEvolution).ToList();
            }
            return new List<CardEntity>();
        }

        private static int StageNumber(string stage)
        {
            switch ((stage ?? "").ToUpperInvariant())
            {
                case "BASIC": return 0;
                case "STAGE1": return 1;
                case "STAGE2": return 2;
                default: return -1;
            }
        }

        private void DoAttach(MatchInfo match, bool player1, string entityID, string targetID, string label)
        {
            var card = Card(match, player1, entityID, HandOf(player1));
            var result = Result(match, label, entityID, null);
            var target = card == null ? null : AttachTargets(match, player1, card).FirstOrDefault(c => c.entityID == targetID);
            if (CanMove(match, player1) && target != null && Record(card).category != Creature)
            {
                var attach = new AttachCardsModification { actionOriginEntityID = card.entityID, actionOriginBoardPos = card.currentPos };
                attach.AddAttachedCard(card, target, target.currentPos);
                match.GetBoardState().Place(card, target.currentPos, target);
                result.actionModifications.Add(attach);
            }
            Send(match, result);
        }

        // The evolution takes the creature's spot; the creature, its cards and its damage go with it.
        private void DoEvolve(MatchInfo match, bool player1, string entityID, string targetID, string label)
        {
            var card = Card(match, player1, entityID, HandOf(player1));
            var result = Result(match, label, entityID, null);
            var target = card == null ? null : AttachTargets(match, player1, card).FirstOrDefault(c => c.entityID == targetID);
            if (CanMove(match, player1) && target != null && Record(card).category == Creature)
            {
                var board = match.GetBoardState();
                var evolve = new EvolveModification { actionOriginEntityID = card.entityID, actionOriginBoardPos = card.currentPos };
                // The creature in play is the one evolving; the evolution comes from its address in the hand.
                evolve.EvolveCardDeltas.Add(new EvolveModification.EvolveCardDelta
                {
                    evolvingCardAddress = new CardAddress(target.entityID, target.currentPos, target.index),
                    evolvedCardFromAddress = new CardAddress(card.entityID, card.currentPos, card.index)
                });
                var pos = target.currentPos;
                int index = target.index;
                var carried = target.attachedCards.ToList();
                board.Place(card, pos);
                card.index = index;
                board.Place(target, pos, card);
                foreach (var attached in carried)
                {
                    board.Place(attached, pos, card);
                }
                if (match.damage.TryGetValue(target.entityID, out int taken))
                {
                    match.damage.Remove(target.entityID);
                    match.damage[card.entityID] = taken;
                }
                result.actionModifications.Add(evolve);
            }
            Send(match, result);
        }

        // The energy attached to a card pays a cost: each typed letter takes energy of its type, each C any energy left.
        private static bool Pays(string cost, CardEntity card)
        {
            var pool = card.AllAttachedCards().Select(Record).Where(r => r.category == "Energy").Select(r => r.typing ?? "").ToList();
            foreach (char letter in (cost ?? "").Where(c => c != 'C'))
            {
                int i = pool.FindIndex(t => t.Length == 1 && t[0] == letter);
                if (i < 0)
                {
                    return false;
                }
                pool.RemoveAt(i);
            }
            return pool.Count >= (cost ?? "").Count(c => c == 'C');
        }

        private static IEnumerable<CardAction> PaidAttacks(MatchInfo match, CardEntity active)
        {
            return match.cardActions.TryGetValue(active.entityID, out var printed)
                ? printed.Where(a => a.actionType == ActionType.ACTION_TYPE_ATTACK && Pays(ActionRecord(a)?.cost, active))
                : Enumerable.Empty<CardAction>();
        }

        // A trainer's actions, played from the hand (a tool attaches, a stadium has its own spot).
        private static IEnumerable<CardAction> TrainerActions(MatchInfo match, CardEntity card)
        {
            var record = Record(card);
            bool played = record.category == "Trainer" && !record.formats.Contains("SplitTTrainerTool") && !record.formats.Contains("SplitTTrainerStadium");
            return played && match.cardActions.TryGetValue(card.entityID, out var printed) ? printed : Enumerable.Empty<CardAction>();
        }

        // A creature's abilities not yet used this turn.
        private static IEnumerable<CardAction> Abilities(MatchInfo match, CardEntity creature)
        {
            return match.cardActions.TryGetValue(creature.entityID, out var printed)
                ? printed.Where(a => a.actionType == ActionType.ACTION_TYPE_ABILITY && !match.usedAbilities.Contains(a.actionGuid))
                : Enumerable.Empty<CardAction>();
        }

        private void DoUseCard(MatchInfo match, bool player1, string entityID, string actionGuid, string label)
        {
            var board = match.GetBoardState();
            var trainer = Card(match, player1, entityID, HandOf(player1));
            if (trainer != null && CanMove(match, player1) && TrainerActions(match, trainer).Any(a => a.actionGuid == actionGuid))
            {
                PlayTrainer(match, player1, trainer, actionGuid, label);
                return;
            }
            var user = InPlay(board, player1).FirstOrDefault(c => c.entityID == entityID);
            if (user != null && CanMove(match, player1) && Abilities(match, user).Any(a => a.actionGuid == actionGuid))
            {
                UseAbility(match, user, actionGuid, label);
                return;
            }
            var attacker = Active(board, player1);
            var result = Result(match, label, entityID, actionGuid);
            var attack = attacker != null && attacker.entityID == entityID ? PaidAttacks(match, attacker).FirstOrDefault(a => a.actionGuid == actionGuid) : null;
            var defender = Active(board, !player1);
            bool promote = false;
            if (CanMove(match, player1) && attack != null && defender != null)
            {
                match.damage.TryGetValue(defender.entityID, out int taken);
                int dealt = ActionRecord(attack).damage;
                match.damage[defender.entityID] = taken + dealt;
                match.dealt.TryGetValue(attacker, out int before);
                match.dealt[attacker] = before + dealt;
                var damage = new ApplyDamageModification { actionType = ActionType.ACTION_TYPE_ATTACK, isFinal = true, actionGUID = attack.actionGuid, actionOriginEntityID = attacker.entityID, actionOriginBoardPos = attacker.currentPos };
                damage.appliedDamageDeltas.Add(new ApplyDamageModification.AppliedDamageDelta { cardAddress = new CardAddress(defender.entityID, defender.currentPos, defender.index), damageAmount = dealt, finalDamageAmount = taken + dealt, applyEffects = true });
                result.actionModifications.Add(damage);
                promote = taken + dealt >= Record(defender).hp && KnockOut(match, result, attacker, defender);
            }
            Send(match, result);
            if (promote)
            {
                AskPromotion(match, !player1, "promote");
            }
        }

        // The trainer goes from the hand to its side's pending spot, then to the discard.
        private void PlayTrainer(MatchInfo match, bool player1, CardEntity trainer, string actionGuid, string label)
        {
            var result = Result(match, label, trainer.entityID, actionGuid);
            var hand = trainer.currentPos;
            foreach (var pos in new[] { player1 ? BoardPos.PENDING_LOCAL : BoardPos.PENDING_OPPONENT, player1 ? BoardPos.P1Discard : BoardPos.P2Discard })
            {
                var move = new MoveCardsModification { revealToP1 = true, revealToP2 = true, actionGUID = actionGuid, actionOriginEntityID = trainer.entityID, actionOriginBoardPos = hand };
                MoveTo(match, move, trainer, pos);
                result.actionModifications.Add(move);
            }
            Reindex(match.GetBoardState().GetMatchEntities(hand).OfType<CardEntity>().ToList());
            Send(match, result);
        }

        // The ability is marked used for the turn: a trigger of the creature's action, which the client shows as the
        // creature's action.
        private void UseAbility(MatchInfo match, CardEntity user, string actionGuid, string label)
        {
            match.usedAbilities.Add(actionGuid);
            var result = Result(match, label, user.entityID, actionGuid);
            result.actionModifications.Add(new CreateTriggerModification { actionGUID = actionGuid, actionOriginEntityID = user.entityID, actionOriginBoardPos = user.currentPos, actionOriginIndex = user.index });
            Send(match, result);
        }

        // A knocked-out creature goes to its owner's discard with its cards. With no creature left its owner loses; with a
        // bench, its owner chooses the new active creature (true).
        private bool KnockOut(MatchInfo match, MatchOperationResult result, CardEntity attacker, CardEntity defender)
        {
            var board = match.GetBoardState();
            bool owner = defender.isPlayer1;
            var ko = new KnockOutModification { actionOriginEntityID = attacker.entityID, actionOriginBoardPos = attacker.currentPos };
            ko.knockOutDeltas.Add(new KnockOutModification.KnockOutDelta { cardAddress = new CardAddress(defender.entityID, defender.currentPos, defender.index) });
            result.actionModifications.Add(ko);
            var discard = new MoveCardsModification { revealToP1 = true, revealToP2 = true, actionOriginEntityID = attacker.entityID };
            foreach (var card in new[] { defender }.Concat(defender.AllAttachedCards()).ToList())
            {
                match.damage.Remove(card.entityID);
                MoveTo(match, discard, card, owner ? BoardPos.P1Discard : BoardPos.P2Discard);
            }
            result.actionModifications.Add(discard);
            if (Bench(board, owner).Count == 0)
            {
                result.actionModifications.Add(EndGame(match, owner ? PlayerValues.PLAYER_2_ID : PlayerValues.PLAYER_1_ID, "knockout"));
                return false;
            }
            return true;
        }

        // Retreat swaps the active creature with the bench creature; with several on the bench the player chooses which.
        private void DoRetreat(MatchInfo match, bool player1, string label)
        {
            var board = match.GetBoardState();
            var result = Result(match, label, Active(board, player1)?.entityID, null);
            var bench = Bench(board, player1);
            bool choose = CanMove(match, player1) && Active(board, player1) != null && bench.Count > 1;
            if (CanMove(match, player1) && Active(board, player1) != null && bench.Count == 1)
            {
                result.actionModifications.Add(Swap(match, player1, bench[0]));
            }
            Send(match, result);
            if (choose)
            {
                AskPromotion(match, player1, "retreat");
            }
        }

        private SwapCardsModification Swap(MatchInfo match, bool player1, CardEntity benched)
        {
            var board = match.GetBoardState();
            var active = Active(board, player1);
            var swap = new SwapCardsModification { swapAttachments = true, actionOriginEntityID = benched.entityID, actionOriginBoardPos = benched.currentPos };
            swap.swapCardDeltas.Add(new SwapCardsModification.SwapCardDelta { fromCardAddress = new CardAddress(benched.entityID, benched.currentPos, benched.index), toCardAddress = new CardAddress(benched.entityID, active?.currentPos ?? (player1 ? BoardPos.P1FocusA : BoardPos.P2FocusA), 0) });
            if (active != null)
            {
                swap.swapCardDeltas.Add(new SwapCardsModification.SwapCardDelta { fromCardAddress = new CardAddress(active.entityID, active.currentPos, active.index), toCardAddress = new CardAddress(active.entityID, benched.currentPos, benched.index) });
                MoveTo(match, null, active, benched.currentPos);
            }
            MoveTo(match, null, benched, player1 ? BoardPos.P1FocusA : BoardPos.P2FocusA);
            Reindex(Bench(board, player1));
            return swap;
        }

        // The player is asked, with a selection request, which bench creature becomes active; the bot is seen choosing
        // and takes its first bench creature.
        private void AskPromotion(MatchInfo match, bool player1, string reason)
        {
            var bench = Bench(match.GetBoardState(), player1);
            var request = new EntitySelection { totalMinAmount = 1, totalMaxAmount = 1 };
            request.variableSelectionSettings.selectionMethod = VariableSelectionSettings.SelectionMethod.PromoteNewActive;
            var group = new SelectionGroup { minAmount = 1, maxAmount = 1 };
            foreach (var card in bench)
            {
                var address = new CardAddress(card.entityID, card.currentPos, card.index);
                group.validOptions.Add(new EntityOption { entityID = card.entityID, cardAddress = address });
                request.allOptions.Add(address);
            }
            request.selectionGroups.Add(group);
            var selection = new PlayerSelection { selectionID = reason + ":" + Guid.NewGuid(), variableSelection = request, originCardBoardPos = player1 ? BoardPos.P1Bench : BoardPos.P2Bench };
            if (player1)
            {
                match.pendingSelection = selection;
                Recompute(match);
                Server.Later(() => MatchService.RaisePlayerSelection(match.matchID, selection));
                return;
            }
            var info = new OpponentSelectionInfo { selectionMethod = request.selectionMethod, variableSelectionSettings = request.variableSelectionSettings, allValidBoardPos = { BoardPos.P2Bench } };
            Server.Later(() => MatchService.RaiseOpponentSelection(match.matchID, info));
            Server.Later(() =>
            {
                var result = Result(match, "BotSelectInput", null, null);
                result.actionModifications.Add(Swap(match, false, bench[0]));
                Send(match, result);
            });
        }

        // The answer is recorded; when it answers the open request, the chosen bench creature becomes active.
        private void DoSelect(MatchInfo match, PlayerSelection selection, string label)
        {
            var result = Result(match, label, null, null);
            if (selection != null)
            {
                match.answeredSelections.Add(selection);
            }
            var pending = match.pendingSelection;
            if (pending != null && selection?.selectionID == pending.selectionID)
            {
                var chosen = (selection.variableSelection as EntitySelection)?.selectionGroups.SelectMany(g => g.SelectedOptionIDs).FirstOrDefault();
                var benched = Bench(match.GetBoardState(), true).FirstOrDefault(c => c.entityID == chosen);
                if (benched != null)
                {
                    match.pendingSelection = null;
                    result.completedSelections.Add(pending.selectionID);
                    result.actionModifications.Add(Swap(match, true, benched));
                }
            }
            Send(match, result);
            // A bot that knocked out the player's active creature ends its turn once the player has chosen the next.
            if (match.pendingSelection == null && match.turnPlayer == PlayerValues.PLAYER_2_ID && match.botAutoplay)
            {
                DoEndTurn(match, false, "BotEndTurn");
            }
        }

        // Ends the turn of the side whose turn it is. The setup turn ends when the player has an active creature: the bot
        // sets up, and the side the coin chose (or the tutorial's board) goes first.
        private void DoEndTurn(MatchInfo match, bool player1, string label)
        {
            var board = match.GetBoardState();
            var result = Result(match, label, null, null);
            if (CanMove(match, player1, player1) && (match.turnPlayer != 0 || Active(board, true) != null))
            {
                if (match.turnPlayer == 0)
                {
                    // A scripted tutorial goes first as its board says.
                    match.firstPlayer = match.scripted ? (OfflineSetup.goFirst ? PlayerValues.PLAYER_1_ID : PlayerValues.PLAYER_2_ID) : match.firstPlayer;
                    result.actionModifications.Add(SetupStatus(-1, ""));
                    Send(match, result);
                    BotSetup(match);
                    RevealSetup(match);
                    StartTurn(match, match.firstPlayer);
                    return;
                }
                Send(match, result);
                StartTurn(match, player1 ? PlayerValues.PLAYER_2_ID : PlayerValues.PLAYER_1_ID);
                return;
            }
            if (player1)
            {
                match.endTurnRequested = false;
            }
            Send(match, result);
        }

        // The creatures set up face down are revealed to both sides as the setup ends.
        private void RevealSetup(MatchInfo match)
        {
            var shown = new RevealCardsModification.RevealCardsModData { revealToP1 = true, revealToP2 = true };
            foreach (var card in InPlay(match.GetBoardState(), true).Concat(InPlay(match.GetBoardState(), false)))
            {
                shown.revealedCardsDelta.Add(new RevealCardsModification.RevealCardDelta { cardAddress = new CardAddress(card.entityID, card.currentPos, card.index) });
            }
            var result = Result(match, "RevealSetup", null, null);
            result.actionModifications.Add(new RevealCardsModification { revealType = RevealCards.RevealType.RevealBoardCard, actionModificationData = shown });
            Send(match, result);
        }

        // A turn starts: the turn passes and its player draws a card.
        private void StartTurn(MatchInfo match, int side)
        {
            var board = match.GetBoardState();
            bool player1 = side == PlayerValues.PLAYER_1_ID;
            SetTurn(match, side);
            match.canEndTurn = player1;
            match.endTurnRequested = false;
            match.usedAbilities.Clear();
            var result = Result(match, "StartTurn", null, null);
            result.actionModifications.Add(TurnModification(side));
            var top = (player1 ? board.p1Deck : board.p2Deck).FirstOrDefault();
            if (top != null)
            {
                var draw = new MoveCardsModification { revealToP1 = player1, revealToP2 = !player1 };
                MoveTo(match, draw, top, HandOf(player1));
                Reindex(player1 ? board.p1Deck : board.p2Deck);
                result.actionModifications.Add(draw);
            }
            // No deck count goes with the draw: the client's deck gives up the drawn card as it plays the move, and a count
            // is applied as it arrives, before the queued moves (it stands for the deck before them, as the client's board
            // rebuild sets it).
            Send(match, result);
            if (!player1 && match.botAutoplay)
            {
                Server.Later(() => BotTurn(match));
            }
        }

        // The bot's setup: its first basic creature to the active spot and, when it plays by itself, the next to the bench
        // (a scripted bot's setup is the tutorial's).
        private void BotSetup(MatchInfo match)
        {
            var board = match.GetBoardState();
            foreach (var pos in match.botAutoplay ? new[] { BoardPos.P2FocusA, BoardPos.P2Bench } : new[] { BoardPos.P2FocusA })
            {
                var basic = board.p2Hand.FirstOrDefault(c => CanPlace(match, false, c, pos));
                if (basic != null)
                {
                    DoPlace(match, false, basic.entityID, pos, "BotPlaceCard:" + pos);
                }
            }
        }

        // The bot's turn when it plays by itself: a basic creature to the active spot or the bench, an energy onto its
        // active creature (one its attacks ask for first), its first paid attack, then the end of its turn.
        internal void BotTurn(MatchInfo match)
        {
            var board = match.GetBoardState();
            if (match.turnPlayer != PlayerValues.PLAYER_2_ID || match.matchState != MatchInfo.MatchState.Active)
            {
                return;
            }
            var pos = board.p2Active == null ? BoardPos.P2FocusA : BoardPos.P2Bench;
            var basic = board.p2Hand.FirstOrDefault(c => CanPlace(match, false, c, pos));
            if (basic != null)
            {
                DoPlace(match, false, basic.entityID, pos, "BotPlaceCard:" + pos);
            }
            var active = board.p2Active;
            string wanted = active == null ? "" : string.Concat(match.cardActions[active.entityID].Select(a => ActionRecord(a)?.cost));
            var energy = board.p2Hand.Where(c => Record(c).category == "Energy").OrderBy(c => wanted.Contains(Record(c).typing ?? "-") ? 0 : 1).FirstOrDefault();
            if (active != null && energy != null)
            {
                DoAttach(match, false, energy.entityID, active.entityID, "BotAttachCard:" + active.entityID);
            }
            var attack = active == null ? null : PaidAttacks(match, active).FirstOrDefault();
            if (attack != null)
            {
                DoUseCard(match, false, active.entityID, attack.actionGuid, "BotUseCard");
            }
            if (match.turnPlayer == PlayerValues.PLAYER_2_ID && match.pendingSelection == null && match.matchState == MatchInfo.MatchState.Active)
            {
                DoEndTurn(match, false, "BotEndTurn");
            }
        }

        // The bot's scripted moves (the tutorial's steps) find their cards by card id at a position.
        internal CardEntity Find(BoardPos pos, string cardID)
        {
            var match = Current(null);
            return match?.GetBoardState().GetMatchEntities(pos).OfType<CardEntity>().FirstOrDefault(c => string.Equals(c.cardSourceID, cardID, StringComparison.OrdinalIgnoreCase));
        }

        internal MatchInfo Active() => Current(null);

        // --- What the client may do, computed after each change: the player's moves on its turn (placing only during setup). ---
        private void Recompute(MatchInfo match)
        {
            var board = match.GetBoardState();
            match.offers.Clear();
            match.canRetreat = false;
            bool setup = match.turnPlayer == 0;
            if (match.matchState != MatchInfo.MatchState.Active || match.pendingSelection != null || !setup && match.turnPlayer != PlayerValues.PLAYER_1_ID)
            {
                return;
            }
            foreach (var card in board.p1Hand)
            {
                var offers = match.OffersFor(card.entityID);
                offers.placeable.AddRange(new[] { BoardPos.P1FocusA, BoardPos.P1Bench }.Where(pos => CanPlace(match, true, card, pos)));
                if (!setup)
                {
                    offers.attachable.AddRange(AttachTargets(match, true, card).Select(c => c.entityID));
                    offers.usable.AddRange(TrainerActions(match, card));
                }
            }
            var active = board.p1Active;
            if (!setup)
            {
                foreach (var creature in InPlay(board, true))
                {
                    match.OffersFor(creature.entityID).usable.AddRange(Abilities(match, creature));
                }
            }
            if (!setup && active != null)
            {
                match.OffersFor(active.entityID).usable.AddRange(PaidAttacks(match, active));
                match.canRetreat = Bench(board, true).Count > 0;
            }
        }

        private static void MoveTo(MatchInfo match, MoveCardsModification move, CardEntity card, BoardPos pos)
        {
            var from = card.currentPos;
            int fromIndex = card.index;
            var board = match.GetBoardState();
            move?.AddMoveCard(card, from, pos, null, fromIndex, board.GetMatchEntities(pos).Count);
            board.Place(card, pos);
            foreach (var attached in card.AllAttachedCards())
            {
                attached.currentPos = pos;
            }
        }

        private static void Reindex(List<CardEntity> pile)
        {
            for (int i = 0; i < pile.Count; i++)
            {
                pile[i].index = i;
            }
        }

        // The time the player has for a move on its turn (and in the setup turn), when the match runs the operation timer.
        private const float OperationTime = 90f;

        // The match clock runs for the side whose turn it is (the player's in the setup); a side's turn time comes off its
        // match time as the turn passes.
        private static void SetTurn(MatchInfo match, int side)
        {
            var board = match.GetBoardState();
            match.turnPlayer = side;
            match.myPlayerInfo.operationRemainingTime = match.operationTimer && side != PlayerValues.PLAYER_2_ID ? OperationTime : 0f;
            float now = UnityEngine.Time.unscaledTime;
            foreach (var info in new[] { match.myPlayerInfo, match.opPlayerInfo }.Where(p => p.timeActive))
            {
                info.matchRemainingTime = Math.Max(0f, info.matchRemainingTime - (now - match.clockStarted));
            }
            match.clockStarted = now;
            match.myPlayerInfo.timeActive = match.matchTimer && side != PlayerValues.PLAYER_2_ID;
            match.opPlayerInfo.timeActive = match.matchTimer && side == PlayerValues.PLAYER_2_ID;
            board.boardEntity.SetMetaData(MetaDataKey.TurnPlayer, side);
            board.boardEntity.SetMetaData(MetaDataKey.currentTurnPlayerIndex, side);
            board.boardEntity.SetMetaData(MetaDataKey.TurnPhase, side == 0 ? 0 : 1);
        }

        private static SetMetaDataModification TurnModification(int side)
        {
            var mod = new SetMetaDataModification();
            mod.setMetaDataDeltas.Add(new SetMetaDataModification.SetMetaDataDelta { metaDataKey = MetaDataKey.currentTurnPlayerIndex, value = (long)side });
            return mod;
        }

        // The match ends with each side's statistics as it was played: the damage its attacks dealt, the coin flips it won
        // and its card whose attacks dealt the most.
        private EndGameModification EndGame(MatchInfo match, int winner, string reason)
        {
            End(match.matchID);
            match.pendingSelection = null;
            EndGameModification.PlayerEndGameStats Stats(bool player1)
            {
                var dealt = match.dealt.Where(d => d.Key.isPlayer1 == player1).OrderByDescending(d => d.Value).ToList();
                return new EndGameModification.PlayerEndGameStats { damageDealt = dealt.Sum(d => d.Value), coinFlipsWon = match.coinFlipsWon[player1 ? 0 : 1], mvpCardSourceID = dealt.FirstOrDefault().Key?.cardSourceID };
            }
            return new EndGameModification { winner = winner, gameEndReason = reason, player1Stats = Stats(true), player2Stats = Stats(false) };
        }

        private MatchOperationResult Result(MatchInfo match, string operationType, string originEntityID, string actionGuid)
        {
            return new MatchOperationResult
            {
                operationID = Guid.NewGuid().ToString(),
                operationNumber = ++operationNumber,
                operationStatus = OperationStatus.OPERATION_SUCCESS,
                playerOperation =
                {
                    accountID = Server.AccountId,
                    matchID = match.matchID,
                    actionGuid = actionGuid,
                    originEntityID = originEntityID,
                    operationType = operationType
                }
            };
        }

        // The result goes out with the board as it now stands (the match info the client reads holds it).
        private void Send(MatchInfo match, MatchOperationResult result)
        {
            Recompute(match);
            Server.Later(() => MatchService.RaiseOperationResult(match.matchID, result));
        }

        public void End(string matchId)
        {
            var match = Current(matchId);
            if (match == null)
            {
                return;
            }
            match.matchState = MatchInfo.MatchState.Ended;
            match.canEndTurn = false;
            if (ActiveMatchId == match.matchID)
            {
                ActiveMatchId = null;
            }
        }

        public void Remove(string matchId)
        {
            End(matchId);
            if (matchId != null)
            {
                Lookup.Remove(matchId);
            }
        }

        public void LoadBoardState(string json)
        {
            var match = Current(null);
            var board = JsonConvert.DeserializeObject<MatchBoard>(json);
            if (match != null && board != null)
            {
                match.UpdateMatchBoard(board);
                Recompute(match);
                LocalServer.Instance.Later(() => MatchService.RaiseBoardState(match.matchID, board));
            }
        }
    }
}
