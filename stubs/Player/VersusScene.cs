// Stand-in for the engine's player: builds what the versus scenes (VersusScreenGroup, VersusScreenGroup_L) would hold.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// The versus screen group, loaded over the hub: its VersusScreenController with the players' name and catchphrase
        /// texts, the versus screen it shows once the avatars are loaded, and the group's Animator with its controller,
        /// whose idle state the screen waits for. The rank, deck and hex-wipe parts are art and stay unset, as the
        /// controller allows.
        /// </summary>
        public static VersusScreenController BuildVersusScene(Scene scene)
        {
            var root = new GameObject("VersusScreenGroup", typeof(RectTransform));
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            var versus = root.AddComponent<VersusScreenController>();
            foreach (var field in new[] { "playerName", "opponentName", "playerCatchphrase", "opponentCatchphrase" })
            {
                var text = new GameObject(field, typeof(RectTransform));
                text.transform.SetParent(root.transform, false);
                text.AddComponent<TextMeshProUGUI>();
                SetField(versus, field, text.AddComponent<LANNOLIX.Localization.LocText>());
            }
            var screen = new GameObject("VersusScreen", typeof(RectTransform));
            screen.transform.SetParent(root.transform, false);
            SetField(versus, "versusScreen", screen);
            var animator = root.AddComponent<Animator>();
            animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("AnimatorControllers/VersusScreenGroup");
            SetField(versus, "animation", animator);
            root.SetActive(true);
            return versus;
        }
    }
}
