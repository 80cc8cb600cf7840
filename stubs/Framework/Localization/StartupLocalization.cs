// Replacement for the maker's localization library: the strings shown before the remote tables load, in every language.
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Localization
{
    /// <summary>Reads Resources/StartupLocalization/&lt;language&gt; (a LocalizationData asset); strings it lacks come from the LocalizationManager, then show as their id.</summary>
    public class StartupLocalization : MonoBehaviour
    {
        public bool DisplayLocIDs;

        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

        public string GetString(string id)
        {
            return GetString(id, LocalizationManager.Instance.GetCurrentLanguage());
        }

        public string GetString(string id, string language)
        {
            if (string.IsNullOrEmpty(id))
                return "";
            if (DisplayLocIDs)
                return id;
            if (!string.IsNullOrEmpty(language) && GetTable(language).TryGetValue(id, out string text))
                return text;
            return LocalizationManager.Instance.GetString(id);
        }

        private Dictionary<string, string> GetTable(string language)
        {
            if (!tables.TryGetValue(language, out var table))
            {
                LocalizationData data = Resources.Load<LocalizationData>("StartupLocalization/" + language);
                table = data ? data.ToDictionary() : new Dictionary<string, string>();
                tables[language] = table;
            }
            return table;
        }
    }
}
