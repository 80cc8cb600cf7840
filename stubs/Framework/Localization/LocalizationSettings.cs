// Replacement for the maker's localization library: the language settings asset (current language, language maps, debug display flags).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Localization
{
    public class LocalizationSettings : ScriptableObject
    {
        public const string LanguagePrefKey = "LANNOLIX.Localization.Language";

        [Serializable]
        public class Substitution
        {
            public string context;
            public string languageId;
        }

        [Serializable]
        public class LanguageMap
        {
            public string languageId;
            public List<Substitution> substitutions = new List<Substitution>();
        }

        public string defaultLanguage = "en";
        public List<LanguageMap> languageMaps = new List<LanguageMap> { new LanguageMap { languageId = "en" } };
        public bool displayStringIds;
        public bool displayLanguageTagsInText;

        public static event Action<string> LanguageChanged;

        public string GetLanguageTag()
        {
            return PlayerPrefs.GetString(LanguagePrefKey, defaultLanguage);
        }

        /// <summary>The language a given content kind ("fonts", "asset_manifest", ...) uses for the current language.</summary>
        public string GetSubstitutionLanguageTag(string context)
        {
            string tag = GetLanguageTag();
            LanguageMap map = languageMaps?.Find(m => m != null && m.languageId == tag);
            Substitution sub = map?.substitutions?.Find(s => s != null && s.context == context);
            return string.IsNullOrEmpty(sub?.languageId) ? tag : sub.languageId;
        }

        public void ChangeLanguage(string languageId)
        {
            if (string.IsNullOrEmpty(languageId) || languageId == GetLanguageTag())
                return;
            PlayerPrefs.SetString(LanguagePrefKey, languageId);
            PlayerPrefs.Save();
            LanguageChanged?.Invoke(languageId);
        }
    }
}
