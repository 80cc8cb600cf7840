// Replacement for the maker's localization library: the manager holding the string tables of the current language.
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.EventDispatch;
using LANNOLIX.Parsing;
using UnityEngine;

namespace LANNOLIX.Localization
{
    public class LocalizationManager : MonoBehaviour
    {
        public enum LoadLocalizationDataFrom
        {
            Resources,
            OverridePath
        }

        private static LocalizationManager instance;

        [SerializeField]
        private LocalizationSettings _localizationSettings;

        public FontMap fontMap;
        public bool loadLocalizationInternally = true;
        public LoadLocalizationDataFrom loadLocalizationDataFrom = LoadLocalizationDataFrom.Resources;
        public FontDict loadedFontBundles = new FontDict();

        private Dictionary<string, string> table = new Dictionary<string, string>();
        private Dictionary<string, string> fallbackTable = new Dictionary<string, string>();
        private readonly Dictionary<LocalizationEvent, List<IParamCommand<CommandEvent<LocalizationEvent>>>> listeners =
            new Dictionary<LocalizationEvent, List<IParamCommand<CommandEvent<LocalizationEvent>>>>();

        /// <summary>The registered manager; one is made on a kept hidden object when none exists yet.</summary>
        public static LocalizationManager Instance
        {
            get
            {
                if (!instance)
                {
                    var go = new GameObject("LocalizationManager");
                    DontDestroyOnLoad(go);
                    go.AddComponent<LocalizationManager>();
                }
                return instance;
            }
        }

        public LocalizationSettings localizationSettings
        {
            get
            {
                if (!_localizationSettings)
                {
                    _localizationSettings = Resources.Load<LocalizationSettings>("LocalizationSettings");
                    if (!_localizationSettings)
                        _localizationSettings = ScriptableObject.CreateInstance<LocalizationSettings>();
                }
                return _localizationSettings;
            }
            set => _localizationSettings = value;
        }

        protected virtual void Awake()
        {
            if (!instance)
                instance = this;
            LocalizationSettings.LanguageChanged += OnLanguageChanged;
        }

        protected virtual void OnDestroy()
        {
            LocalizationSettings.LanguageChanged -= OnLanguageChanged;
            if (instance == this)
                instance = null;
        }

        public string GetCurrentLanguage() => localizationSettings.GetLanguageTag();

        public string GetSubstitutionLanguage(string context) => localizationSettings.GetSubstitutionLanguageTag(context);

        public void SetLocalizationTable(Dictionary<string, string> localizations)
        {
            table = localizations ?? new Dictionary<string, string>();
            Raise(LocalizationEvent.LOCALE_CHANGE);
        }

        public void SetFallbackLocalizationTable(Dictionary<string, string> localizations)
        {
            fallbackTable = localizations ?? new Dictionary<string, string>();
            Raise(LocalizationEvent.LOCALE_CHANGE);
        }

        public bool HasString(string resourceId)
        {
            return !string.IsNullOrEmpty(resourceId) && (table.ContainsKey(resourceId) || fallbackTable.ContainsKey(resourceId));
        }

        public bool TryGetString(string resourceId, out string result)
        {
            result = null;
            if (string.IsNullOrEmpty(resourceId))
                return false;
            if (!table.TryGetValue(resourceId, out result) && !fallbackTable.TryGetValue(resourceId, out result))
                return false;
            if (localizationSettings.displayStringIds)
                result = resourceId;
            else if (localizationSettings.displayLanguageTagsInText)
                result = "[" + GetCurrentLanguage() + "]" + result;
            return true;
        }

        /// <summary>The text for an id; an id with no entry shows as itself.</summary>
        public string GetString(string resourceId)
        {
            if (string.IsNullOrEmpty(resourceId))
                return "";
            return TryGetString(resourceId, out string result) ? result : resourceId;
        }

        /// <summary>Loads the current language's table from a data asset under the options' Resources path, unless tables were handed in already.</summary>
        public IEnumerator LoadLanguage(LoadLanguageOptions languageOptions, LoadFontsOptions fontsOptions = null)
        {
            LocalizationData data = languageOptions?.overridelocalizationData;
            if (!data && loadLocalizationInternally)
                data = Resources.Load<LocalizationData>((languageOptions?.resourcesPath ?? "") + GetCurrentLanguage());
            if (data)
                SetLocalizationTable(data.ToDictionary());
            if (fontsOptions?.fontBundleNamesForFontIDs != null)
            {
                foreach (KeyValuePair<string, string> pair in fontsOptions.fontBundleNamesForFontIDs)
                    loadedFontBundles[pair.Key] = pair.Value;
            }
            yield break;
        }

        public void Subscribe(LocalizationEvent type, IParamCommand<CommandEvent<LocalizationEvent>> listener)
        {
            if (listener == null)
                return;
            if (!listeners.TryGetValue(type, out var list))
                listeners[type] = list = new List<IParamCommand<CommandEvent<LocalizationEvent>>>();
            if (!list.Contains(listener))
                list.Add(listener);
        }

        public void Unsubscribe(LocalizationEvent type, IParamCommand<CommandEvent<LocalizationEvent>> listener)
        {
            if (listeners.TryGetValue(type, out var list))
                list.Remove(listener);
        }

        private void OnLanguageChanged(string languageId)
        {
            Raise(LocalizationEvent.LOCALE_CHANGE);
        }

        private void Raise(LocalizationEvent type)
        {
            LocaleChanged?.Invoke();
            if (!listeners.TryGetValue(type, out var list))
                return;
            var evt = new CommandEvent<LocalizationEvent>(type);
            foreach (var listener in list.ToArray())
                listener.Execute(evt);
        }

        /// <summary>Raised whenever the shown strings may have changed (new table, new language).</summary>
        public static event System.Action LocaleChanged;
    }
}
