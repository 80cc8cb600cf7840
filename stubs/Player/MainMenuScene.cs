// Stand-in for the engine's player: builds what the main menu scenes (MainMenu_3, MainMenu_3_Landscape) would hold.
using System;
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// The hub: the MainMenuController with its navigation (the landscape one in the _Landscape scene) and its
        /// play screen, the one it shows first, as its active child, the MainMenuManager, and the
        /// objects the main menu's code finds in its scene (among them the restart prompt's subscriber with its message box); their fields filled as for the start-up scene, where a
        /// start-up manager (kept across scenes) is the object a field of its type points at.
        /// </summary>
        public static MainMenuController BuildMainMenuScene(bool landscape)
        {
            var root = new GameObject("MainMenu", typeof(RectTransform));
            root.SetActive(false);
            var menu = root.AddComponent<MainMenuController>();
            var navigation = new GameObject("Navigation", typeof(RectTransform));
            navigation.transform.SetParent(root.transform, false);
            menu.navigation = (MainMenuNavigation_P)navigation.AddComponent(landscape ? typeof(MainMenuNavigation_L) : typeof(MainMenuNavigation_P));
            foreach (var holder in new[] { "screenHolderA", "screenHolderB" })
            {
                var holderObject = new GameObject(holder, typeof(RectTransform));
                holderObject.transform.SetParent(navigation.transform, false);
                SetField(menu.navigation, holder, holderObject.AddComponent<MainMenuNavigationScreenHolder>());
            }
            // The consent flow's steps, in the order it indexes them: terms, analytics, migration prompt, progress.
            var consent = new GameObject(nameof(ConsentFlow), typeof(RectTransform)).AddComponent<ConsentFlow>();
            foreach (var step in new[] { "Terms", "Analytics", "MigratePrompt", "MigrateProgress" })
                new GameObject(step, typeof(RectTransform), typeof(MenuGroup)).transform.SetParent(consent.transform, false);
            // The hub's first screen is the controller's active child; the other screens wait as parts of the scene.
            var playScreen = new GameObject("PlayScreen", typeof(RectTransform));
            playScreen.transform.SetParent(root.transform, false);
            menu.playScreenController = playScreen.AddComponent<HUBPlayScreenController>();
            var others = new[] { typeof(MainMenuManager), typeof(MainMenuLoadOpenBoosters), typeof(GlobalMusicBootstrap), typeof(_Rainier.Scripts.Managers.StartUp.SimpleMessageEventSubscriber) }
                .Select(type => new GameObject(type.Name, typeof(RectTransform)).AddComponent(type)).Append(consent).ToList();
            foreach (var other in others) other.gameObject.SetActive(false);

            var parts = root.GetComponentsInChildren<MonoBehaviour>(true).Concat(others.SelectMany(o => o.GetComponentsInChildren<MonoBehaviour>(true))).ToList();
            var sceneObjects = parts.Concat(GameManager.instance ? GameManager.instance.GetComponentsInChildren<ManagerBase>(true) : Array.Empty<ManagerBase>()).ToList();
            foreach (var part in parts) FillSerializedFields(part, sceneObjects);
            // The consent steps' buttons call the flow, as the scene file wires them.
            foreach (var (button, answer) in new (string, UnityEngine.Events.UnityAction)[] { ("tosConfirm", consent.AcceptTos), ("acceptAnalytics", consent.AcceptAnalyicsAll), ("denyAnalytics", consent.DenyAnalytics), ("migrate", consent.SelectMigrationConfirmation) })
                ((UnityEngine.UI.Button)typeof(ConsentFlow).GetField(button, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(consent)).onClick.AddListener(answer);
            root.SetActive(true);
            foreach (var other in others) other.gameObject.SetActive(true);
            return s_Hub = menu;
        }

        private static MainMenuController s_Hub, s_HubReported;

        /// <summary>Prints, once for each hub built, the screen the hub shows when its navigation has one.</summary>
        public static void ReportHubScreen()
        {
            if (!s_Hub || s_Hub == s_HubReported || !s_Hub.isInitialized || !s_Hub.navigation.currentScreen) return;
            s_HubReported = s_Hub;
            Console.WriteLine($"Player: the hub shows its first screen, {s_Hub.navigation.currentScreen.GetType().Name} ('{s_Hub.navigation.currentScreen.name}'), in language '{LANNOLIX.Localization.LocalizationManager.Instance.GetCurrentLanguage()}'");
        }
    }
}
