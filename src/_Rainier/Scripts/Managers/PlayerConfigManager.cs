/*
 * Keeps the player's preferred locale the same in the local localization settings and on the
 * player service. On initialization it reads the current language tag and passes it to
 * SetPreferredLocale, which changes the local language first and then sends the locale to the
 * server. Because that method is async void, Initialize does not wait for the server call.
 * CopyPrefsToClipboard fetches the player info and puts a text dump of its fields on the system
 * clipboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using _Rainier.Scripts.Localization;
using RainierClientSDK.source.Player;
using SharedLogicUtils.DataTypes;
using LANNOLIX.Localization;

namespace _Rainier.Scripts.Managers
{
    public class PlayerConfigManager : ManagerSingleton<PlayerConfigManager>
    {
        public override List<Type> Dependencies => new List<Type>()
        {
            typeof(LocalizationConfigManager),
            typeof(NetworkManager),
        };

        protected override IEnumerator Initialize()
        {
            SetPreferredLocale(LocalizationManager.Instance.localizationSettings.GetLanguageTag());
            yield return null;
        }

        static async Task CopyPrefsToClipboard()
        {
            var prefs = await Player.GetPlayerInfoAsync((response) => { });
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"preferredLocale: {prefs.preferredLocale}");
            builder.AppendLine($"ftueCheckpoint: {prefs.ftueCheckpoint}");
            builder.AppendLine($"hasRandomizedAvatar: {prefs.hasRandomizedAvatar}");
            // Each deck entry becomes its own line, written as activeDeckID: key:value.
            foreach (var pair in prefs.activeDeckIDs)
            {
                builder.AppendLine($"activeDeckID: {pair.Key}:{pair.Value}");
            }

            UnityEngine.GUIUtility.systemCopyBuffer = builder.ToString();
        }

        public static async void SetPreferredLocale(string locale)
        {
            LocalizationManager.Instance.localizationSettings.ChangeLanguage(locale);
            await Player.SetPreferredLocaleAsync(locale, (response) => { });
        }
    }
}
