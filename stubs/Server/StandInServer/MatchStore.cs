// Stand-in for the game server: the matches of the local player against a bot; the rules engine only sets up, starts and acknowledges.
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

    public class MatchStore
    {
        public readonly Dictionary<string, MatchInfo> Lookup = new Dictionary<string, MatchInfo>();
        public readonly OfflineSetup OfflineSetup = new OfflineSetup();
        public string ActiveMatchId;
        private int operationNumber;

        public bool Exists(string matchId) => matchId != null && Lookup.ContainsKey(matchId);

        private MatchInfo Current(string matchId) => Lookup.TryGetValue(matchId ?? ActiveMatchId ?? "", out var match) ? match : null;

        // Sets up a match of the player's deck against the bot (a copy of the same deck); the decks are the board it starts with.
        public MatchCreated Create(string deckId, string gameplayType, string gameMode)
        {
            var server = LocalServer.Instance;
            var deck = server.Decks[deckId];
            var match = new MatchInfo { matchID = Guid.NewGuid().ToString() };
            match.matchDetails.gameplayType = gameplayType;
            match.matchDetails.gameMode = gameMode;
            var board = new MatchBoard();
            AddDeck(board, deck, true);
            AddDeck(board, deck, false);
            match.UpdateMatchBoard(board);
            var me = new PlayerDetails { playerId = server.AccountId, playerName = server.PlayerName, deckInfo = deck, outfit = RainierClientSDK.Inventory.InventoryService.currentOutfit };
            var bot = new PlayerDetails { playerId = "bot", playerName = "Bot", deckInfo = deck, outfit = me.outfit };
            match.myPlayerInfo = new PlayerInfo { details = me, isPlayer1 = true, matchRemainingTime = MatchService.matchTime };
            match.opPlayerInfo = new PlayerInfo { details = bot, isPlayer1 = false, matchRemainingTime = MatchService.matchTime };
            Lookup[match.matchID] = match;
            ActiveMatchId = match.matchID;
            OfflineSetup.gameState.CurrentOperation.workingBoard = board;
            return new MatchCreated { matchId = match.matchID, players = new[] { me, bot } };
        }

        private static void AddDeck(MatchBoard board, DeckInfo deck, bool player1)
        {
            foreach (var kvp in deck.cards)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    var energyIcon = LocalServer.Instance.Cards.TryGetValue(kvp.Key, out var record) && record.category == "Energy" ? record.typing : "";
                    var card = new CardEntity { entityID = Guid.NewGuid().ToString(), cardSourceID = kvp.Key, isPlayer1 = player1, cardEnergyIcon = energyIcon };
                    board.Place(card, player1 ? BoardPos.P1Deck : BoardPos.P2Deck);
                }
            }
        }

        // Both seats are ready once the player readies up: the match starts and the board it was set up with is sent.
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
            match.myPlayerInfo.timeActive = MatchService.useMatchTimer;
            LocalServer.Instance.Later(() => MatchService.RaiseBoardState(match.matchID, match.GetBoardState()));
        }

        // Each operation is acknowledged as a success; its effect on the board is not computed.
        public void Acknowledge(string matchId, string operationType, string originEntityID, string actionGuid)
        {
            var match = Current(matchId);
            if (match == null)
            {
                return;
            }
            if (operationType == nameof(MatchUserOperations.EndTurn))
            {
                match.endTurnRequested = false;
            }
            var result = new MatchOperationResult
            {
                operationID = Guid.NewGuid().ToString(),
                operationNumber = ++operationNumber,
                operationStatus = OperationStatus.OPERATION_SUCCESS,
                playerOperation =
                {
                    accountID = LocalServer.Instance.AccountId,
                    matchID = match.matchID,
                    actionGuid = actionGuid,
                    originEntityID = originEntityID,
                    operationType = operationType
                }
            };
            LocalServer.Instance.Later(() => MatchService.RaiseOperationResult(match.matchID, result));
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
                LocalServer.Instance.Later(() => MatchService.RaiseBoardState(match.matchID, board));
            }
        }
    }
}
