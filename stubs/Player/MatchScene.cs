// Stand-in for the engine's player: builds the objects that the match scenes (Match, MatchResults) would hold, as the engine loads a scene file.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class SceneContent
    {
        public static bool IsMatchScene(string name) => name == "Match" || name == "Match_Landscape";

        public static bool IsMatchResultsScene(string name) => name == "MatchResults" || name == "MatchResults_Landscape";

        /// <summary>The zones of one player's side of the board, each at the board position it stands for.</summary>
        private static readonly (string field, Type type, PlayerPos pos)[] Zones =
        {
            ("stadium", typeof(StadiumController), PlayerPos.STADIUM),
            ("deck", typeof(DeckController), PlayerPos.DECK),
            ("discard", typeof(DiscardController), PlayerPos.DISCARD),
            ("hand", typeof(HandFanController), PlayerPos.HAND),
            ("bench", typeof(BenchController), PlayerPos.BENCH),
            ("active", typeof(PlayerCardOwner), PlayerPos.ACTIVE),
            ("lostZone", typeof(LostZoneController), PlayerPos.LOSTZONE),
            ("prize", typeof(PrizeController), PlayerPos.PRIZE),
            ("pendingCard", typeof(PendingCardController), PlayerPos.PENDING),
        };

        /// <summary>
        /// The match scene: the MatchManager with its network parser, and the parts the match code looks up: the board
        /// (both players' zones, the local hand's UI), the camera rig, the menu navigation and the action timer.
        /// Every other serialized field is filled as <see cref="FillSerializedFields"/> fills a scene's.
        /// </summary>
        public static MatchManager BuildMatchScene()
        {
            var root = new GameObject("MatchManager");
            root.SetActive(false);
            var manager = root.AddComponent<MatchManager>();
            root.AddComponent<MatchNetworkParser>();
            var rig = Part<CameraRig>(root.transform, "CameraRig");
            rig.mainCamera = Part<Camera>(rig.transform, "MainCamera");
            Part<BattleMenuNavigation>(root.transform, "BattleMenuNavigation");
            Part<ActionTimer>(root.transform, "ActionTimer");

            var board = Part<BoardController>(root.transform, "Board");
            var players = new PlayerController[2];
            foreach (var id in new[] { PlayerID.LOCAL, PlayerID.OPPONENT })
            {
                var player = players[(int)id] = Part<PlayerController>(board.transform, id.ToString());
                player.playerID = id;
                foreach (var (field, type, pos) in Zones)
                {
                    var zoneGo = new GameObject(field);
                    zoneGo.transform.SetParent(player.transform, false);
                    // The hand's layout sits on the hand's object, which its controller requires.
                    if (type == typeof(HandFanController)) zoneGo.AddComponent<PlayerHandLayoutController>();
                    var zone = (PlayerCardOwner)zoneGo.AddComponent(type);
                    SetField(zone, "_playerPos", pos);
                    typeof(PlayerController).GetField(field).SetValue(player, zone);
                }
                var layout = player.hand.GetComponent<PlayerHandLayoutController>();
                layout.handController = player.hand;
                layout.slotParent = layout.transform;
                var assets = (HandState2HandLayoutAssetMap)typeof(PlayerHandLayoutController).GetField("layoutAssets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(layout);
                foreach (var state in new[] { HandFanController.HandState.EXPANDED, HandFanController.HandState.SELECTION, HandFanController.HandState.HIDDEN })
                    assets[state] = ScriptableObject.CreateInstance<HandFanExpandedLayoutAsset>();
                typeof(HandController).GetField("_layoutController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(player.hand, layout);
                if (id == PlayerID.LOCAL) player.hand.ui = Part<HandUILocal>(player.hand.transform, "HandUI");
            }
            SetField(board, "players", players);

            // Each player's parts are found in its own side of the board first, then in the rest of the scene.
            var all = root.GetComponentsInChildren<MonoBehaviour>(true).ToList();
            foreach (var player in players)
            {
                var own = player.GetComponentsInChildren<MonoBehaviour>(true);
                var sceneObjects = own.Concat(all).ToList();
                foreach (var component in own) FillSerializedFields(component, sceneObjects);
            }
            foreach (var component in all.Where(c => !c.GetComponentInParent<PlayerController>(true))) FillSerializedFields(component, all);
            root.SetActive(true);
            return manager;
        }

        /// <summary>The results scene: the results overlay, its return button wired to Continue as the prefab holds it.</summary>
        public static MatchResultsScreenOverlay BuildMatchResultsScene()
        {
            var root = new GameObject("MatchResults", typeof(RectTransform));
            root.SetActive(false);
            var overlay = root.AddComponent<MatchResultsScreenOverlay>();
            var button = Part<UnityEngine.UI.Button>(root.transform, "returnToMainMenuButton");
            button.onClick.AddListener(overlay.Continue);
            SetField(overlay, "returnToMainMenuButton", button);
            FillSerializedFields(overlay, root.GetComponentsInChildren<MonoBehaviour>(true).ToList());
            root.SetActive(true);
            return overlay;
        }

        private static T Part<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(T) == typeof(UnityEngine.UI.Button) || typeof(RectTransform).IsAssignableFrom(typeof(T)) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
