// Stand-in for the engine's player: the tutorial's battle window and dialogue tap target in the start-up scene, and the console's user who accepts the consent and plays the tutorial.
using System;
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>The fields holding the parts of each orientation, on the FTUEManager and on the DialogueManager.</summary>
        private static readonly string[] OrientationParts = { "portraitParts", "landscapeParts" };

        /// <summary>
        /// The FTUEManager's battle window of each orientation: its Play, Skip this and Skip all buttons call the manager, and the
        /// DialogueManager's tap target of each orientation calls it, as the scene file wires them.
        /// </summary>
        private static void WireBattleWindows(GameObject root)
        {
            var ftue = root.GetComponentInChildren<FTUEManager>(true);
            foreach (var parts in OrientationParts.Select(field => BattleWindow(ftue, field)))
            {
                parts.playButton.onClick.AddListener(ftue.PlayBattle);
                parts.skipThisButton.onClick.AddListener(ftue.SkipThisBattle);
                parts.skipAllButton.onClick.AddListener(ftue.SkipAllBattles);
            }
            // The dialogue's full-screen tap target moves the dialogue on.
            var dialogue = root.GetComponentInChildren<DialogueManager>(true);
            foreach (var field in OrientationParts)
            {
                var parts = GetField<DialogueManagerParts>(dialogue, field);
                parts.invisibleTarget.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(dialogue.NextSpeaker);
            }
        }

        private static FTUEManagerParts BattleWindow(FTUEManager ftue, string field) =>
            GetField<FTUEManagerParts>(ftue, field);

        private static int s_NextTutorialTap;

        private static T ConsentPart<T>(ConsentFlow flow, string field) where T : class =>
            GetField<T>(flow, field);

        /// <summary>The console's user on a first run's consent flow (the tutorial waits for it): ticks both terms and confirms, then accepts all analytics.</summary>
        private static void AnswerConsent()
        {
            var flow = ConsentFlow.consentDone ? null : ConsentFlow.Instance;
            if (!flow || flow.menuIndex < 0 || flow.menuIndex > 1 || !flow.groups[flow.menuIndex].IsOpen) return;
            var confirm = ConsentPart<UnityEngine.UI.Button>(flow, flow.menuIndex == 0 ? "tosConfirm" : "acceptAnalytics");
            if (flow.menuIndex == 0 && !confirm.interactable)
            {
                Console.WriteLine("Player: the user ticks the privacy policy and the terms of use");
                ConsentPart<UnityEngine.UI.Toggle>(flow, "privacy").isOn = true;
                ConsentPart<UnityEngine.UI.Toggle>(flow, "tos").isOn = true;
            }
            else if (confirm.interactable)
            {
                Console.WriteLine(flow.menuIndex == 0 ? "Player: the user confirms the terms" : "Player: the user accepts all analytics");
                confirm.onClick.Invoke();
            }
        }

        /// <summary>
        /// The console's user in the tutorial: taps the dialogue on (a tap shows a typing line whole, the next moves on)
        /// and presses the battle window's Play; one action every 30 frames.
        /// </summary>
        public static void PlayTutorial()
        {
            AnswerConsent();
            var ftue = FTUEManager.instance;
            if (!ftue || !ftue.runFTUE || Time.frameCount < s_NextTutorialTap) return;
            var dialogue = UnityEngine.Object.FindObjectsOfType<DialogueManagerParts>().FirstOrDefault(p => p.floatingChatbox.activeSelf && p.invisibleTarget.raycastTarget);
            var play = OrientationParts.Select(field => BattleWindow(ftue, field)).FirstOrDefault(p => p.playButton.IsActive() && p.playButton.IsInteractable())?.playButton;
            if (dialogue)
            {
                Console.WriteLine("Player: the user taps the tutorial's dialogue");
                Click(dialogue.invisibleTarget.GetComponent<UnityEngine.UI.Button>());
            }
            else if (play)
            {
                Console.WriteLine("Player: the user presses the battle window's Play");
                Click(play);
            }
            else return;
            s_NextTutorialTap = Time.frameCount + 30;
        }
    }
}
