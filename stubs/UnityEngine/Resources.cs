// Stand-in for the Unity engine: Resources.Load reading JSON data files shipped under AppContext.BaseDirectory/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
                if ((type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && JToken.Parse(text) is JObject node && (node["components"] != null || node["children"] != null))
                {
                    var paths = new List<(object, FieldInfo, string)>();
                    var prefab = BuildPrefab(node, Path.GetFileName(path), null, paths);
                    foreach (var (component, field, partPath) in paths)
                    {
                        if (partPath == null) continue;
                        var part = prefab.m_Transform.Find(partPath) ?? throw new InvalidDataException($"no part '{partPath}' in {path}");
                        if (ListOf(field.FieldType) is Type item)
                        {
                            if (field.FieldType.IsArray)
                            {
                                var parts = (Array)field.GetValue(component) ?? Array.CreateInstance(item, 0);
                                var array = Array.CreateInstance(item, parts.Length + 1);
                                parts.CopyTo(array, 0);
                                array.SetValue(PartOf(part, item), parts.Length);
                                field.SetValue(component, array);
                                continue;
                            }
                            var list = (System.Collections.IList)field.GetValue(component) ?? (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                            list.Add(PartOf(part, item));
                            field.SetValue(component, list);
                        }
                        else field.SetValue(component, PartOf(part, field.FieldType));
                    }
                    LinkParts(prefab, paths.Where(p => p.Item3 == null).Select(p => (p.Item1, p.Item2)).ToList());
                    return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
                }
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var go = new GameObject(Path.GetFileName(path), type == typeof(RectTransform), false) { m_IsAsset = true };
                    if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)) return go.m_Transform is Component c && type != typeof(GameObject) ? c : go;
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
                    Cloner.FillSerializedDefaults(so);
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
        // A prefab's data file: {"name": "...", "components": {"TypeName": {serialized fields}}, "children": [nodes]},
        // each child a node of the same form ("size": [w, h] sizes a UI part's rect). "name" defaults to the file's name, a component's type is named by its
        // class name (or full name), its fields as JSON; the engine's required components come with it. A script's
        // field of a script type that the file leaves unset points at the first part of that type in the prefab, as
        // the prefab's own references would (one the file sets to null stays empty); a GameObject or component field given as a string is the part at that path
        // from the prefab's root (its component of the field's type), a list or array of them given as strings those parts, and so
        // is such a field of the items of a list of serializable objects (e.g. pairs of a value and a part). Only what the code looks up is written: no art.
        static GameObject BuildPrefab(JObject node, string name, Transform parent, List<(object, FieldInfo, string)> paths)
        {
            var go = new GameObject((string)node["name"] ?? name, (bool?)node["rect"] ?? false, false) { m_IsAsset = parent == null };
            if (node["active"] != null) go.m_ActiveSelf = (bool)node["active"];
            if (node["size"] is JArray size && go.m_Transform is RectTransform rect) rect.m_SizeDelta = new Vector2((float)size[0], (float)size[1]);
            if (parent != null) { go.m_Transform.m_Parent = parent; parent.m_Children.Add(go.m_Transform); }
            if (node["components"] is JObject components)
                foreach (var pair in components)
                {
                    var componentType = FindType(pair.Key) ?? throw new InvalidDataException($"no component type '{pair.Key}'");
                    var component = go.GetComponent(componentType) ?? go.AddComponent(componentType);
                    if (!(pair.Value is JObject fields) || fields.Count == 0) continue;
                    PartFields(componentType, component, fields, paths);
                    foreach (var field in fields.Properties().Where(p => p.Value.Type == JTokenType.Array && p.Value.All(v => v.Type == JTokenType.String)).ToList())
                        if (FieldOf(componentType, field.Name) is FieldInfo f && ListOf(f.FieldType) != null)
                        {
                            foreach (var item in field.Value) paths.Add((component, f, (string)item));
                            field.Remove();
                        }
                    foreach (var field in fields.Properties().Where(p => p.Value is JArray items && items.Count > 0 && items.All(v => v.Type == JTokenType.Object)).ToList())
                        if (FieldOf(componentType, field.Name) is FieldInfo f && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                            && !typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                        {
                            var list = (System.Collections.IList)Activator.CreateInstance(f.FieldType);
                            foreach (JObject item in field.Value) list.Add(Serializable(f.FieldType.GetGenericArguments()[0], item, paths));
                            f.SetValue(component, list);
                            field.Remove();
                        }
                    JsonConvert.PopulateObject(fields.ToString(), component, UnityJson.Settings);
                }
            if (node["children"] is JArray children)
                foreach (JObject child in children) BuildPrefab(child, "GameObject", go.m_Transform, paths);
            return go;
        }

        // An item of a list of serializable objects (pairs of a value and a part): its part fields given as strings are the parts at those paths.
        static object Serializable(Type type, JObject fields, List<(object, FieldInfo, string)> paths)
        {
            var item = Activator.CreateInstance(type, true);
            PartFields(type, item, fields, paths);
            JsonConvert.PopulateObject(fields.ToString(), item, UnityJson.Settings);
            return item;
        }

        // The part fields (a GameObject or a component) of an object that the file gives as paths from the prefab's root, or as
        // null for none: taken out of its fields, to be linked once the prefab stands.
        static void PartFields(Type type, object target, JObject fields, List<(object, FieldInfo, string)> paths)
        {
            foreach (var field in fields.Properties().Where(p => p.Value.Type == JTokenType.String || p.Value.Type == JTokenType.Null).ToList())
                if (FieldOf(type, field.Name) is FieldInfo f && IsPart(f.FieldType))
                {
                    paths.Add((target, f, field.Value.Type == JTokenType.Null ? null : (string)field.Value));
                    field.Remove();
                }
        }

        // The component type (or GameObject) a list or array field of parts holds (none for any other field).
        static Type ListOf(Type type) => type.IsArray && IsPart(type.GetElementType()) ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsPart(type.GetGenericArguments()[0]) ? type.GetGenericArguments()[0] : null;

        static bool IsPart(Type type) => type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);

        static object PartOf(Transform part, Type type) => type == typeof(GameObject) ? part.gameObject : part.GetComponent(type);

        static FieldInfo FieldOf(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
            return null;
        }

        static void LinkParts(GameObject root, List<(object, FieldInfo)> empty)
        {
            var parts = root.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var part in parts)
                for (var t = part.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && !Object.IsAlive(f.GetValue(part) as Object) && !empty.Contains((part, f))
                            && parts.FirstOrDefault(f.FieldType.IsInstanceOfType) is MonoBehaviour linked)
                            f.SetValue(part, linked);
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var found)) return found;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                found = types.FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t));
                if (found != null) break;
            }
            return s_Types[name] = found;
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
