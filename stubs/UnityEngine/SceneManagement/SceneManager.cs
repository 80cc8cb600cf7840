// Stand-in for the Unity engine: scenes as names, loaded and unloaded by SceneManager with its events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneRecord
    {
        public string name;
        public int handle;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        readonly SceneRecord m_Record;
        internal Scene(SceneRecord record) { m_Record = record; }
        internal SceneRecord record => m_Record;

        public string name => m_Record?.name;
        public string path => m_Record == null ? "" : ScenePath(m_Record.name);
        /// <summary>
        /// Every path is built from the name under one fixed folder, unlike Unity, which gives the
        /// scene asset's real path.
        /// </summary>
        internal static string ScenePath(string name) => "Assets/Scenes/" + name + ".unity";
        public int handle => m_Record?.handle ?? 0;
        public bool isLoaded => m_Record != null && m_Record.isLoaded;
        public bool IsValid() => m_Record != null;

        public static bool operator ==(Scene a, Scene b) => a.m_Record == b.m_Record;
        public static bool operator !=(Scene a, Scene b) => a.m_Record != b.m_Record;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        const string FirstSceneName = "initialize";
        static readonly List<SceneRecord> s_Loaded = new List<SceneRecord>();
        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly List<KeyValuePair<SceneLoadOperation, Action>> s_Pending = new List<KeyValuePair<SceneLoadOperation, Action>>();
        static SceneRecord s_Active;
        static SceneRecord s_DontDestroy;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        sealed class SceneLoadOperation : AsyncOperation
        {
            internal override bool Poll() => false;
        }

        internal static SceneRecord ActiveRecord
        {
            get
            {
                // The first active scene is made on first query under a fixed name, whereas Unity
                // starts with the scene at build index 0 already loaded.
                if (s_Active == null) s_Active = NewRecord(FirstSceneName);
                return s_Active;
            }
        }

        internal static SceneRecord DontDestroyScene => s_DontDestroy ?? (s_DontDestroy = new SceneRecord { name = "DontDestroyOnLoad", handle = --s_NextHandle, isLoaded = true });

        static SceneRecord NewRecord(string name)
        {
            // Any name loads here and is added to the build list on first use, unlike Unity, which
            // refuses to load a scene missing from Build Settings.
            if (!s_BuildScenes.Contains(name)) s_BuildScenes.Add(name);
            var r = new SceneRecord { name = name, handle = ++s_NextHandle, isLoaded = true };
            s_Loaded.Add(r);
            return r;
        }

        public static int sceneCount { get { _ = ActiveRecord; return s_Loaded.Count; } }
        public static int sceneCountInBuildSettings { get { _ = ActiveRecord; return s_BuildScenes.Count; } }
        internal static string BuildSceneName(int index) { _ = ActiveRecord; return index >= 0 && index < s_BuildScenes.Count ? s_BuildScenes[index] : null; }

        public static Scene GetActiveScene() => new Scene(ActiveRecord);
        public static Scene GetSceneAt(int index) { _ = ActiveRecord; return new Scene(s_Loaded[index]); }
        /// <summary>
        /// Only the name matches here, unlike Unity, which also accepts a scene's path.
        /// </summary>
        public static Scene GetSceneByName(string name) { _ = ActiveRecord; return new Scene(s_Loaded.Find(r => r.name == name)); }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new SceneLoadOperation { m_Progress = 0.9f };
            s_Pending.Add(new KeyValuePair<SceneLoadOperation, Action>(op, () => Load(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.record == null || !scene.record.isLoaded) return null;
            if (s_Loaded.Count <= 1) { Debug.LogWarning("Unloading the last loaded scene is not supported."); return null; }
            var op = new SceneLoadOperation();
            s_Pending.Add(new KeyValuePair<SceneLoadOperation, Action>(op, () => Unload(scene.record)));
            return op;
        }

        internal static void ProcessPending()
        {
            var pending = s_Pending.ToArray();
            foreach (var p in pending)
            {
                s_Pending.Remove(p);
                p.Value();
                p.Key.Complete();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var old = ActiveRecord;
            if (mode == LoadSceneMode.Single)
                foreach (var r in s_Loaded.ToArray()) Unload(r);
            var record = NewRecord(sceneName);
            Debug.Log($"Scene '{sceneName}' loaded ({mode})");
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.isLoaded)
            {
                s_Active = record;
                if (old != record) Raise(() => activeSceneChanged?.Invoke(new Scene(old), new Scene(record)));
            }
            Raise(() => sceneLoaded?.Invoke(new Scene(record), mode));
        }

        static void Unload(SceneRecord record)
        {
            if (!record.isLoaded) return;
            foreach (var go in record.roots.ToArray())
                if (Object.IsAlive(go)) Engine.DestroyNow(go);
            record.roots.Clear();
            record.isLoaded = false;
            s_Loaded.Remove(record);
            if (s_Active == record) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            Raise(() => sceneUnloaded?.Invoke(new Scene(record)));
        }

        static void Raise(Action raise)
        {
            try { raise(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => MoveToScene(go, scene.record);

        internal static void MoveToScene(GameObject go, SceneRecord record)
        {
            if (go.m_Scene == record) return;
            Engine.RemoveRoot(go);
            go.m_Scene = record;
            Engine.AddRoot(go);
        }

        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_BuildScenes.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_DontDestroy = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
