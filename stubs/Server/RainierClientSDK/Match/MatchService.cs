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
        // The match settings, as the player's settings have them until the client sets them: a 25-minute match clock, the
        // action timer and auto-select on.
        public static bool useMatchTimer = true;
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
        // (matchID, [case name, file contents, response text]) when the server has saved a tester's operations as a test case.
        public static event Action<string, string[]> receiveSaveOperationString;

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

        internal static void RaisePlayerSelection(string matchID, PlayerSelection selection) => receivePlayerSelection?.Invoke(matchID, selection);

        internal static void RaiseOpponentSelection(string matchID, OpponentSelectionInfo info) => receiveOpponentSelection?.Invoke(matchID, info);

        internal static void RaiseEmote(string emoteName) => receiveEmote?.Invoke(emoteName);

        internal static void RaiseSaveOperationString(string matchID, string[] info) => receiveSaveOperationString?.Invoke(matchID, info);

        internal static void RaiseOperationResult(string matchID, MatchOperationResult result)
        {
            receiveMatchOperationResult?.Invoke(matchID, result, result.actionModifications);
        }
    }

    // The player's moves in a match, sent to the StandInServer's rules engine, which answers with an operation result.
    public static class MatchUserOperations
    {
        private static MatchStore Matches => LocalServer.Instance.Matches;

        private static bool IsPlayer1 => MatchService.GetMatchInfo(MatchService._gameID)?.isPlayer1 ?? true;

        public static void MatchReadyUp(string matchID) => Matches.ReadyUp(matchID);

        // The EndTurn goes out and holds the guard until the server answers it (the turn changes, or the end is refused).
        public static void EndTurn(string message = "")
        {
            if (MatchService.GetMatchInfo(MatchService._gameID) is MatchInfo info)
            {
                info.endTurnRequested = true;
            }
            Matches.EndTurn(null, IsPlayer1, nameof(EndTurn));
        }

        // True while the active match lets the player end the turn and no EndTurn is on its way.
        public static bool CanEndTurn(string message = "") => MatchService.GetMatchInfo(MatchService._gameID)?.UpdateEndTurn() == true;

        public static void Concede(string message = "") => Matches.Concede(null, IsPlayer1, nameof(Concede));

        public static void SendForcedConcede(string matchID) => Matches.Concede(matchID, IsPlayer1, nameof(SendForcedConcede));

        public static void Retreat(string message = "") => Matches.Retreat(null, IsPlayer1, nameof(Retreat));

        public static void PlaceCard(string entityID, BoardPos pos, string message = "") => Matches.Place(null, IsPlayer1, entityID, pos, nameof(PlaceCard) + ":" + pos);

        public static void AttachCard(string entityID, string targetEntityID) => Matches.Attach(null, IsPlayer1, entityID, targetEntityID, nameof(AttachCard) + ":" + targetEntityID);

        public static void EvolveCard(string entityID, string targetEntityID) => Matches.Evolve(null, IsPlayer1, entityID, targetEntityID, nameof(EvolveCard) + ":" + targetEntityID);

        public static void UseCard(string entityID, string actionGuid, string message = "") => Matches.UseCard(null, IsPlayer1, entityID, actionGuid, nameof(UseCard));

        public static void SelectInput(PlayerSelection selection, string message = "") => Matches.SelectInput(null, selection, nameof(SelectInput));

        public static void SendInputUpdate(PlayerSelection selection, string message = "") => Matches.Acknowledge(null, nameof(SendInputUpdate), null, null);

        public static void SendEmote(string emoteName, string message) => Matches.Emote(null, emoteName, nameof(SendEmote) + ":" + emoteName);

        public static void SendGameMessage(string matchID, ServerMessage serverMessage) => Matches.GameMessage(matchID, serverMessage, nameof(SendGameMessage) + ":" + serverMessage.messageType);
    }

    public static class ConsoleProDebug
    {
        public static void Watch(string name, string value)
        {
            UnityEngine.Debug.Log(name + ": " + value);
        }
    }
}
