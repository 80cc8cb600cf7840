using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace _Rainier.Scripts.Utils
{
    /// <summary>
    /// Hierarchy, material, particle and toggle helpers shared by the views. Also reachable under
    /// the global name _CoreUtils.
    /// </summary>
    public class CoreUtils
    {
        /// <summary>A value box, so an async method can hand a result back to its caller.</summary>
        public class Ref<T>
        {
            public T Value;

            public Ref(T value)
            {
                Value = value;
            }
        }

        /// <summary>Makes child a child of parent with an identity local position, rotation and scale.</summary>
        public static void ParentAndClear(Transform parent, Transform child)
        {
            if (!child) return;
            child.SetParent(parent, false);
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
            child.localScale = Vector3.one;
        }

        /// <summary>The first descendant of root (depth first, root excluded) with the given name, or null.</summary>
        public static Transform FindTransformChildByName(GameObject root, string name)
        {
            if (!root) return null;
            return FindInChildren(root.transform, name);
        }

        public static GameObject FindChildByName(GameObject root, string name)
        {
            Transform found = FindTransformChildByName(root, name);
            return found ? found.gameObject : null;
        }

        private static Transform FindInChildren(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name) return child;
                Transform found = FindInChildren(child, name);
                if (found) return found;
            }
            return null;
        }

        public static Material GetMaterial(GameObject go, int index)
        {
            Renderer renderer = go ? go.GetComponent<Renderer>() : null;
            if (!renderer) return null;
            Material[] materials = renderer.materials;
            return index >= 0 && index < materials.Length ? materials[index] : null;
        }

        public static Material GetSharedMaterial(GameObject go, int index)
        {
            Renderer renderer = go ? go.GetComponent<Renderer>() : null;
            if (!renderer) return null;
            Material[] materials = renderer.sharedMaterials;
            return index >= 0 && index < materials.Length ? materials[index] : null;
        }

        /// <summary>Tweens the alpha of a material of the named descendant of root to alpha over duration seconds.</summary>
        public static void TweenMaterialAlpha(Transform root, string childName, int materialIndex, float alpha, float duration)
        {
            if (!root) return;
            Transform child = FindInChildren(root, childName);
            Material material = child ? GetMaterial(child.gameObject, materialIndex) : null;
            if (!material) return;
            DOTween.To(() => material.color.a, a =>
            {
                Color c = material.color;
                c.a = a;
                material.color = c;
            }, alpha, duration);
        }

        public static void PlayParticleSystems(List<ParticleSystem> systems)
        {
            if (systems == null) return;
            foreach (ParticleSystem system in systems)
            {
                if (system) system.Play();
            }
        }

        public static void StopParticleSystems(List<ParticleSystem> systems)
        {
            if (systems == null) return;
            foreach (ParticleSystem system in systems)
            {
                if (system) system.Stop();
            }
        }

        /// <summary>Maps value from [fromMin, fromMax] onto [toMin, toMax] (not clamped).</summary>
        public static float MapRange(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            if (Mathf.Approximately(fromMax, fromMin)) return toMin;
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        /// <summary>Turns on the toggle at index among the toggles that belong to group.</summary>
        public static void ActivateAtIndex(ToggleGroup group, int index)
        {
            List<Toggle> toggles = GetToggles(group);
            if (index >= 0 && index < toggles.Count) toggles[index].isOn = true;
        }

        /// <summary>Turns on the toggle after the one that is on, wrapping to the first.</summary>
        public static void ActivateNext(ToggleGroup group)
        {
            List<Toggle> toggles = GetToggles(group);
            if (toggles.Count == 0) return;
            int current = toggles.FindIndex(t => t.isOn);
            toggles[(current + 1) % toggles.Count].isOn = true;
        }

        private static List<Toggle> GetToggles(ToggleGroup group)
        {
            var toggles = new List<Toggle>();
            if (!group) return toggles;
            foreach (Toggle toggle in group.GetComponentsInChildren<Toggle>(true))
            {
                if (toggle.group == group) toggles.Add(toggle);
            }
            return toggles;
        }
    }
}
