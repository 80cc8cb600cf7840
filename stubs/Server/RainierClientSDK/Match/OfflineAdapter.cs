// Stand-in for the game server's client SDK: the offline (tutorial) match adapter, its bot and the offline game state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MatchLogic;
using StandInServer;
using UnityEngine;

namespace RainierClientSDK
{
    // The offline opponent (player 2): the tutorial's steps move it by card id, and its moves go through the same rules
    // as the player's; once started it plays its turns by itself.
    public class OfflineBot
    {
        private static MatchStore Matches => LocalServer.Instance.Matches;

        private static string Found(BoardPos pos, string cardID) => Matches.Find(pos, cardID)?.entityID ?? cardID;

        public void StartAI()
        {
            var match = Matches.Active();
            if (match != null)
            {
                match.botAutoplay = true;
                LocalServer.Instance.Later(() => Matches.BotTurn(match));
            }
        }

        public void EndTurn() => Matches.EndTurn(null, false, "Bot" + nameof(EndTurn));
        public void Concede() => Matches.Concede(null, false, "Bot" + nameof(Concede));
        public void Retreat() => Matches.Retreat(null, false, "Bot" + nameof(Retreat));

        public void ActiveAttack(string actionName)
        {
            var match = Matches.Active();
            var active = match?.GetBoardState().p2Active;
            var action = active != null && match.cardActions.TryGetValue(active.entityID, out var printed) ? printed.FirstOrDefault(a => a.actionName == actionName) : null;
            Matches.UseCard(null, false, active?.entityID, action?.actionGuid, "Bot" + nameof(ActiveAttack) + ":" + actionName);
        }

        // The bot answers its open choice by option index; the answer is recorded like the player's.
        public void SelectInput(int[] choices) => Matches.SelectInput(null, new PlayerSelection { selectionID = string.Join(",", choices) }, "Bot" + nameof(SelectInput) + ":" + string.Join(",", choices));

        public void PlaceCardBySearch(BoardPos fromPos, string cardID, BoardPos toPos) => Matches.Place(null, false, Found(fromPos, cardID), toPos, "Bot" + nameof(PlaceCardBySearch) + ":" + toPos);

        public void AttachCardBySearch(string cardID, BoardPos toPos, string targetCardID) => Matches.Attach(null, false, Found(BoardPos.P2Hand, cardID), Found(toPos, targetCardID), "Bot" + nameof(AttachCardBySearch) + ":" + targetCardID);

        public void EvolveCardBySearch(string cardID, string targetCardID)
        {
            string target = Matches.Find(BoardPos.P2FocusA, targetCardID)?.entityID ?? Found(BoardPos.P2Bench, targetCardID);
            Matches.Evolve(null, false, Found(BoardPos.P2Hand, cardID), target, "Bot" + nameof(EvolveCardBySearch) + ":" + targetCardID);
        }

        public void UseCardBySearch(BoardPos fromPos, string cardID, string actionName)
        {
            var match = Matches.Active();
            var card = Matches.Find(fromPos, cardID);
            var action = card != null && match.cardActions.TryGetValue(card.entityID, out var printed) ? printed.FirstOrDefault(a => a.actionName == actionName) : null;
            Matches.UseCard(null, false, card?.entityID ?? cardID, action?.actionGuid, "Bot" + nameof(UseCardBySearch) + ":" + actionName);
        }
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
