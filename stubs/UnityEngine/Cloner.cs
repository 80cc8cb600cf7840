// Stand-in for the Unity engine: Instantiate's copy of a GameObject hierarchy (serialized fields, references into the copy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Engine.Call(copy, "Awake"); Engine.Call(copy, "OnEnable"); }
                return copy;
            }

            var clone = CloneTree(srcGo, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map, 0);
            clone.name = srcGo.name + "(Clone)";

            bool active = srcGo.m_ActiveSelf;
            clone.m_ActiveSelf = false;
            var t = clone.m_Transform;
            var src = srcGo.m_Transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { t.position = src.position; t.rotation = src.rotation; }
            clone.m_ActiveSelf = active;
            Engine.RefreshHierarchy(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.m_Transform is RectTransform, true) { m_ActiveSelf = src.m_ActiveSelf, layer = src.layer };
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (copy is MonoBehaviour mb) Engine.AddBehaviour(mb);
                map[c] = copy;
            }
            foreach (var child in src.m_Transform.m_Children.ToArray())
            {
                var childCopy = CloneTree(child.m_GameObject, map);
                Engine.RemoveRoot(childCopy);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var result)) return result;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsCopied(f, type)) list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        static bool IsCopied(FieldInfo f, Type owner)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == s_Engine && typeof(Object).IsAssignableFrom(owner)) return true;
            bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
            return serialized && IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested arrays and lists pass here when their innermost element type does, while
            // Unity's serializer skips fields of nested collection types.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == s_Engine) return !typeof(Delegate).IsAssignableFrom(t);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return t == typeof(decimal);
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>
        /// A new script object's serialized fields as the serializer leaves them: no null string, array, list or
        /// serializable class (references to engine objects stay null), to the serializer's depth.
        /// </summary>
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.DeclaringType.Assembly == s_Engine || f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
                object value;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                else
                {
                    value = Activator.CreateInstance(t, true);
                    if (!(value is IList) && t.Assembly != s_Engine) FillSerializedDefaults(value, depth + 1);
                }
                f.SetValue(obj, value);
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(src.GetType()))
            {
                var value = CloneValue(f.GetValue(src), map, depth + 1);
                if (value != Skip) f.SetValue(dst, value);
            }
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field of a serializable class stays null in the copy here, while Unity's
            // serializer allows no null there and gives a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (t.IsValueType)
            {
                if (t.Assembly == s_Engine) return v;
                var boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, boxed, map, depth);
                return boxed;
            }
            if (depth > MaxDepth || typeof(Delegate).IsAssignableFrom(t)) return Skip;
            if (v is Array a)
            {
                var arrayCopy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), map, depth + 1); if (e != Skip) arrayCopy.SetValue(e, i); }
                return arrayCopy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var listCopy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = CloneValue(item, map, depth + 1); listCopy.Add(e == Skip ? null : e); }
                return listCopy;
            }
            if (!IsSerializable(t)) return Skip;
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, copy, map, depth);
            return copy;
        }
    }
}
