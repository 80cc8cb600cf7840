// Stand-in for the game server's client SDK: the offline (tutorial) match adapter, its scripted bot and the offline game state.
using System;
using System.Collections.Generic;
using System.IO;
using MatchLogic;
using StandInServer;
using UnityEngine;

namespace RainierClientSDK
{
    // The offline opponent: each move is acknowledged like a player's.
    public class OfflineBot
    {
        private static void Move(string type, string entityID = null) => LocalServer.Instance.Matches.Acknowledge(null, "Bot" + type, entityID, null);

        public void StartAI() => Move(nameof(StartAI));
        public void EndTurn() => Move(nameof(EndTurn));
        public void Concede() => LocalServer.Instance.Matches.End(null);
        public void Retreat() => Move(nameof(Retreat));
        public void ActiveAttack(string actionName) => Move(nameof(ActiveAttack) + ":" + actionName);
        public void SelectInput(int[] choices) => Move(nameof(SelectInput) + ":" + string.Join(",", choices));
        public void PlaceCardBySearch(BoardPos fromPos, string cardID, BoardPos toPos) => Move(nameof(PlaceCardBySearch) + ":" + toPos, cardID);
        public void AttachCardBySearch(string cardID, BoardPos toPos, string targetCardID) => Move(nameof(AttachCardBySearch) + ":" + targetCardID, cardID);
        public void EvolveCardBySearch(string cardID, string targetCardID) => Move(nameof(EvolveCardBySearch) + ":" + targetCardID, cardID);
        public void UseCardBySearch(BoardPos fromPos, string cardID, string actionName) => Move(nameof(UseCardBySearch) + ":" + actionName, cardID);
    }

    public static class OfflineAdapter
    {
        private static readonly OfflineBot bot = new OfflineBot();

        // Feature names of the remote flags, mapped to the offline engine's feature ids.
        public static Dictionary<string, int> FeatureFlags { get; } = new Dictionary<string, int>();

        internal static Dictionary<int, bool> EnabledFeatures = new Dictionary<int, bool>();

        public static OfflineBot GetBot() => bot;

        public static void SetPlayerCustomization(PlayerSettings settings) => LocalServer.Instance.Matches.OfflineSetup.player = settings;

        public static void SetOpponentCustomization(PlayerSettings settings) => LocalServer.Instance.Matches.OfflineSetup.opponent = settings;

        public static void SetPrizeCount(int count) => LocalServer.Instance.Matches.OfflineSetup.prizeCount = count;

        public static void SetBoardState(string boardStateJson, bool goFirst)
        {
            var setup = LocalServer.Instance.Matches.OfflineSetup;
            setup.boardStateJson = boardStateJson;
            setup.goFirst = goFirst;
        }
    }

    public class OfflineOperationState
    {
        public MatchBoard workingBoard = new MatchBoard();
    }

    public class OfflineGameState
    {
        public OfflineOperationState CurrentOperation = new OfflineOperationState();
    }

    public static class OfflineMessageHandler
    {
        public static OfflineGameState gameState => LocalServer.Instance.Matches.OfflineSetup.gameState;

        public static void SetCoinState(int outcome) => LocalServer.Instance.Matches.OfflineSetup.coinState = outcome;

        public static void DisableTutorial() => LocalServer.Instance.Matches.OfflineSetup.tutorial = false;

        public static void StopGame() => LocalServer.Instance.Matches.End(null);

        // Orders the given side's deck by these card ids (first drawn first).
        public static void SetDeckState(List<string> cardIDs, bool isPlayer1)
        {
            var board = gameState.CurrentOperation.workingBoard;
            var deck = isPlayer1 ? board.p1Deck : board.p2Deck;
            int index = 0;
            foreach (var id in cardIDs)
            {
                var card = deck.Find(c => c.cardSourceID == id && c.index >= index);
                if (card != null)
                {
                    deck.Remove(card);
                    deck.Insert(index, card);
                }
                index++;
            }
            for (int i = 0; i < deck.Count; i++)
            {
                deck[i].index = i;
            }
        }
    }

    // A component that destroys its GameObject after the given time.
    public class KillSelf : MonoBehaviour
    {
        public float timeBeforeDeathInSeconds = 1f;
        private float elapsed;

        private void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed >= timeBeforeDeathInSeconds)
            {
                Destroy(gameObject);
            }
        }
    }
}

namespace RainierClientSDK.source.PacketFactory
{
    public static class DeveloperTools
    {
        public static class SetBoardState
        {
            public static class TestSetBoardState
            {
                // Loads a saved board (a JSON file) into the current match.
                public static void TriggerLoadState(string folderPath, string fileName)
                {
                    string path = Path.Combine(folderPath, fileName ?? "");
                    if (File.Exists(path))
                    {
                        LocalServer.Instance.Matches.LoadBoardState(File.ReadAllText(path));
                    }
                }
            }
        }
    }
}
