// Replacement for the maker's scene library: scene loading routines over the engine's SceneManager, with load/unload/active-scene callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LANNOLIX.SceneManagement
{
    public class SceneLoad
    {
        private static SceneLoad instance;

        private readonly List<Action<Scene, LoadSceneMode>> onSceneLoad = new List<Action<Scene, LoadSceneMode>>();
        private readonly List<Action<Scene>> onSceneUnload = new List<Action<Scene>>();
        private readonly List<Action<Scene, Scene>> onActiveSceneChanged = new List<Action<Scene, Scene>>();
        private readonly List<Action<string>> onRequestedSceneLoad = new List<Action<string>>();

        // (Re)subscribes on every use, so the callbacks survive the engine clearing SceneManager's events.
        public static SceneLoad Instance => (instance ?? (instance = new SceneLoad())).Subscribed();

        private SceneLoad Subscribed()
        {
            SceneManager.sceneLoaded -= OnLoaded;
            SceneManager.sceneLoaded += OnLoaded;
            SceneManager.sceneUnloaded -= OnUnloaded;
            SceneManager.sceneUnloaded += OnUnloaded;
            SceneManager.activeSceneChanged -= OnActiveChanged;
            SceneManager.activeSceneChanged += OnActiveChanged;
            return this;
        }

        private void OnLoaded(Scene scene, LoadSceneMode mode) => Raise(onSceneLoad, a => a(scene, mode));
        private void OnUnloaded(Scene scene) => Raise(onSceneUnload, a => a(scene));
        private void OnActiveChanged(Scene from, Scene to) => Raise(onActiveSceneChanged, a => a(from, to));

        public void AddOnSceneLoad(Action<Scene, LoadSceneMode> callback) => Add(onSceneLoad, callback);
        public void RemoveOnSceneLoad(Action<Scene, LoadSceneMode> callback) => onSceneLoad.Remove(callback);
        public void AddOnSceneUnload(Action<Scene> callback) => Add(onSceneUnload, callback);
        public void RemoveOnSceneUnload(Action<Scene> callback) => onSceneUnload.Remove(callback);
        public void AddOnActiveSceneChanged(Action<Scene, Scene> callback) => Add(onActiveSceneChanged, callback);
        public void RemoveOnActiveSceneChanged(Action<Scene, Scene> callback) => onActiveSceneChanged.Remove(callback);
        public void AddOnRequestedSceneLoad(Action<string> callback) => Add(onRequestedSceneLoad, callback);
        public void RemoveOnRequestedSceneLoad(Action<string> callback) => onRequestedSceneLoad.Remove(callback);

        /// <summary>Loads the scene in place of the open ones; ends when it is loaded.</summary>
        public IEnumerator LoadSceneAsync(string sceneName) => Load(sceneName, LoadSceneMode.Single);

        public IEnumerator LoadSceneAdditiveAsync(string sceneName) => Load(sceneName, LoadSceneMode.Additive);

        public IEnumerator UnloadSceneAsync(string sceneName)
        {
            AsyncOperation operation = SceneManager.UnloadSceneAsync(sceneName);
            if (operation != null)
                yield return operation;
        }

        private IEnumerator Load(string sceneName, LoadSceneMode mode)
        {
            Raise(onRequestedSceneLoad, a => a(sceneName));
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, mode);
            if (operation != null)
                yield return operation;
        }

        private static void Add<T>(List<T> list, T callback) where T : Delegate
        {
            if (callback != null && !list.Contains(callback))
                list.Add(callback);
        }

        private static void Raise<T>(List<T> list, Action<T> invoke)
        {
            foreach (T callback in list.ToArray())
                invoke(callback);
        }
    }
}
