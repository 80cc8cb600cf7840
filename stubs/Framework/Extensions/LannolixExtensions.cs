// Replacement for the maker's extension library: string and layout helpers.
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Extensions
{
    public static class LannolixExtensions
    {
        public static bool IsNotNullOrEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        /// <summary>Lays out the group's rectangle again at once.</summary>
        public static void ForceRebuild(this LayoutGroup layoutGroup)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
        }

        /// <summary>The transform's name after up to parentDepth of its parents' names, joined by '/', built in the given builder.</summary>
        public static string GetHierarchyPath(this Transform transform, int parentDepth, System.Text.StringBuilder builder)
        {
            builder.Clear();
            builder.Append(transform.name);
            Transform parent = transform.parent;
            for (int i = 0; i < parentDepth && parent != null; i++, parent = parent.parent)
            {
                builder.Insert(0, parent.name + "/");
            }
            return builder.ToString();
        }
    }
}
