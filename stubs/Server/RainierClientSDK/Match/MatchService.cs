// Stand-in for the game server's client SDK: the match service, its settings and the events a running match sends, from the StandInServer.
using System;
using System.Collections.Generic;
using MatchLogic;
using SharedSDKUtils;
using StandInServer;

namespace RainierClientSDK
{
    public static class MatchService
    {
        public static bool useMatchTimer;
        public static float matchTime = 1500f;
        public static bool useAutoSelect = true;
        public static bool useOperationTimer = true;
        public static string cardDataBuildDate => LocalServer.Instance.CardDataBuildDate;

        public static Dictionary<string, MatchInfo> _matchLookup => LocalServer.Instance.Matches.Lookup;
        public static string _gameID => LocalServer.Instance.Matches.ActiveMatchId;

        // (matchID, board) when the server sends a match's board state.
        public static event Action<string, MatchBoard> receiveBoardState;
        // (gameID, matchID) when a created match waits for the player to ready up.
        public static event Action<string, string> receiveMatchReadyUp;
        public static event Action<string, MatchOperationResult, List<ActionModification>> receiveMatchOperationResult;
        // (matchID, cards left in each player's deck) when the deck counts change.
        public static event Action<string, int[]> receiveUpdateCardCount;
        // (matchID, selection) when the server asks this player to choose.
        public static event Action<string, PlayerSelection> receivePlayerSelection;
        // (matchID, what the opponent is choosing) while the opponent chooses.
        public static event Action<string, OpponentSelectionInfo> receiveOpponentSelection;
        // (emote name) when the opponent sends an emote.
        public static event Action<string> receiveEmote;

        public static MatchInfo GetMatchInfo(string matchID)
        {
            return matchID != null && _matchLookup.TryGetValue(matchID, out var info) ? info : null;
        }

        public static void CleanUpMatch(string matchID)
        {
            LocalServer.Instance.Matches.Remove(matchID);
        }

        internal static void RaiseBoardState(string matchID, MatchBoard board) => receiveBoardState?.Invoke(matchID, board);

        internal static void RaiseReadyUp(string matchID) => receiveMatchReadyUp?.Invoke(matchID, matchID);

        internal static void RaiseOperationResult(string matchID, MatchOperationResult result)
        {
            receiveMatchOperationResult?.Invoke(matchID, result, result.actionModifications);
        }
    }

    // The player's moves in a match; the stand-in's rules engine acknowledges each one.
    public static class MatchUserOperations
    {
        private static void Send(string type, string originEntityID = null, string actionGuid = null, string matchID = null)
        {
            LocalServer.Instance.Matches.Acknowledge(matchID, type, originEntityID, actionGuid);
        }

        public static void MatchReadyUp(string matchID) => LocalServer.Instance.Matches.ReadyUp(matchID);

        public static void EndTurn(string message = "") => Send(nameof(EndTurn));

        // True while the active match lets the player end the turn and no end is asked yet.
        public static bool CanEndTurn(string message = "")
        {
            MatchInfo info = MatchService.GetMatchInfo(MatchService._gameID);
            return info != null && info.canEndTurn && !info.endTurnRequested;
        }

        public static void Concede(string message = "") => LocalServer.Instance.Matches.End(null);

        public static void SendForcedConcede(string matchID) => LocalServer.Instance.Matches.End(matchID);

        public static void Retreat(string message = "") => Send(nameof(Retreat));

        public static void PlaceCard(string entityID, BoardPos pos, string message = "") => Send(nameof(PlaceCard) + ":" + pos, entityID);

        public static void AttachCard(string entityID, string targetEntityID) => Send(nameof(AttachCard) + ":" + targetEntityID, entityID);

        public static void EvolveCard(string entityID, string targetEntityID) => Send(nameof(EvolveCard) + ":" + targetEntityID, entityID);

        public static void UseCard(string entityID, string actionGuid, string message = "") => Send(nameof(UseCard), entityID, actionGuid);

        public static void SelectInput(PlayerSelection selection, string message = "") => Send(nameof(SelectInput));

        public static void SendInputUpdate(PlayerSelection selection, string message = "") => Send(nameof(SendInputUpdate));

        public static void SendEmote(string emoteName, string message) => Send(nameof(SendEmote) + ":" + emoteName);

        public static void SendGameMessage(string matchID, ServerMessage serverMessage) => Send(nameof(SendGameMessage) + ":" + serverMessage.messageType, null, null, matchID);
    }

    public static class ConsoleProDebug
    {
        public static void Watch(string name, string value)
        {
            UnityEngine.Debug.Log(name + ": " + value);
        }
    }
}
