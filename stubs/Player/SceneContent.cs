// Stand-in for the engine's player: builds the objects that the start-up scenes would hold, as the engine loads a scene file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// No scene files are written: when a scene the start-up needs is loaded, this creates its objects and
    /// fills their serialized fields, the way the engine deserializes a scene.
    /// </summary>
    public static class SceneContent
    {
        /// <summary>Hooks scene loading and loads the first scene.</summary>
        public static void StartGame()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.LoadScene(GameManager.StartupSceneName);
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Debug.Log($"Player: scene '{scene.name}' loaded");
            if (scene.name == GameManager.StartupSceneName) BuildStartupScene();
            else if (scene.name == GameManager.RestartSceneName) BuildRestartScene();
        }

        /// <summary>The start-up scene: the startup screen, and the GameManager with every start-up manager under it.</summary>
        public static GameManager BuildStartupScene()
        {
            var screen = new GameObject("StartupScreen").AddComponent<StartupScreenText>();
            SetField(screen, "versionText", new GameObject("VersionText").AddComponent<TMPro.TextMeshProUGUI>());
            SetField(screen, "loadingText", new GameObject("LoadingText").AddComponent<TMPro.TextMeshProUGUI>());
            SetField(screen, "_simpleMessage", new GameObject("SimpleMessage").AddComponent<SimpleMessage>());
            screen._startupLoc = new GameObject("StartupLocalization").AddComponent<LANNOLIX.Localization.StartupLocalization>();

            var root = new GameObject("GameManager");
            root.SetActive(false);
            var gameManager = root.AddComponent<GameManager>();
            gameManager.startupScreenText = screen;
            foreach (var type in StartupManagerTypes())
            {
                var child = new GameObject(type.Name);
                child.transform.SetParent(root.transform, false);
                child.AddComponent(type);
            }
            root.SetActive(true);
            return gameManager;
        }

        /// <summary>Every concrete manager of the game's own code, but the GameManager itself.</summary>
        public static IEnumerable<Type> StartupManagerTypes()
        {
            return typeof(GameManager).Assembly.GetTypes()
                .Where(t => typeof(ManagerBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(GameManager))
                .OrderBy(t => t.Name, StringComparer.Ordinal);
        }

        private static void BuildRestartScene()
        {
            var restart = new GameObject("Restart").AddComponent<RestartProject>();
            SetField(restart, "RestartToScene", GameManager.StartupSceneName);
        }

        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
