// Stand-in for the Unity engine: Resources.Load reading JSON data files shipped under AppContext.BaseDirectory/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            lock (s_Cache)
            {
                var key = (path, systemTypeInstance);
                if (s_Cache.TryGetValue(key, out var cached) && Object.IsAlive(cached)) return cached;
                var asset = LoadFile(path, systemTypeInstance);
                if (asset != null) s_Cache[key] = asset;
                return asset;
            }
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { m_Path = path, m_Type = type };
            Engine.Track(request);
            return request;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        internal static void ClearCache()
        {
            lock (s_Cache) s_Cache.Clear();
        }

        static Object LoadFile(string path, Type type) => LoadFrom(Root, path, type);

        internal static Object LoadFrom(string root, string path, Type type)
        {
            string basePath = Path.Combine(root, path.Replace('\\', '/'));
            string json = basePath + ".json";
            if (type == typeof(TextAsset) || (type == typeof(Object) && !File.Exists(json)))
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllText(basePath + ext)) { name = Path.GetFileName(path) };
                return null;
            }
            if (!File.Exists(json)) return null;
            try
            {
                string text = File.ReadAllText(json);
                Object asset;
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var go = new GameObject(Path.GetFileName(path), type == typeof(RectTransform), false) { m_IsAsset = true };
                    if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)) return go.m_Transform is Component c && type != typeof(GameObject) ? c : (Object)go;
                    var comp = (Component)Activator.CreateInstance(type, true);
                    comp.m_GameObject = go;
                    go.m_Components.Add(comp);
                    JsonConvert.PopulateObject(text, comp, UnityJson.Settings);
                    return comp;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var so = (ScriptableObject)Activator.CreateInstance(type, true);
                    JsonConvert.PopulateObject(text, so, UnityJson.Settings);
                    so.name = Path.GetFileName(path);
                    Engine.Call(so, "Awake");
                    Engine.Call(so, "OnEnable");
                    return so;
                }
                asset = (Object)Activator.CreateInstance(type == typeof(Object) ? typeof(TextAsset) : type, true);
                JsonConvert.PopulateObject(text, asset, UnityJson.Settings);
                if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
                return asset;
            }
            catch (Exception e)
            {
                Debug.LogError($"Resources.Load(\"{path}\", {type.Name}) failed: {e.Message}");
                return null;
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal string m_Path;
        internal Type m_Type;
        Object m_Asset;

        public Object asset { get { if (!m_IsDone) Poll(); return m_Asset; } }

        internal override bool Poll()
        {
            if (!m_IsDone) { m_Asset = Resources.Load(m_Path, m_Type); m_IsDone = true; }
            return true;
        }
    }
}
