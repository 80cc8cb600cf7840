// Replacement for the maker's start-up localization helper: a text that shows a start-up string in the chosen language.
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;

namespace LANNOLIXExtensions
{
    public class SetStartupLoc : MonoBehaviour
    {
        public string locId = "";
        public StartupLocalization startupLocalization;

        private void Start()
        {
            SetLocalization();
        }

        public void SetLocalization()
        {
            StartupLocalization loc = startupLocalization ? startupLocalization : FindObjectOfType<StartupLocalization>();
            TMP_Text text = GetComponent<TMP_Text>();
            if (!text || string.IsNullOrEmpty(locId))
                return;
            text.text = loc ? loc.GetString(locId) : LocalizationManager.Instance.GetString(locId);
        }
    }
}
