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
    }
}
