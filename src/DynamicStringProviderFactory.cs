using System;
using LANNOLIX.Localization;
using UnityEngine;

public static class DynamicStringProviderFactory
{
    /// <summary>
    /// The legacy provider is chosen when the setting string is empty. The local variable is
    /// assigned the result of GetValue, so the setting decides which provider is picked.
    /// </summary>
    public static IRainierDynamicStringProvider CreateDynamicStringProvider(
        LocalizationManager localizationManager,
        CardDatabaseManager cardDatabaseManager,
        GameSettingsEndpoint gameSettingsEndpoint) 
    {
        String useDynamicStringLibs = "";
        useDynamicStringLibs = gameSettingsEndpoint.GetValue("useDynamicStringLibs", "");

        bool preferLegacyProvider = string.IsNullOrEmpty(useDynamicStringLibs);

        return CreateDynamicStringProvider(localizationManager, cardDatabaseManager, preferLegacyProvider);
    }

    public static IRainierDynamicStringProvider CreateDynamicStringProvider(
        LocalizationManager localizationManager,
        CardDatabaseManager cardDatabaseManager,
        bool preferLegacyProvider)
    {
        // Legacy delegates to static utility methods and does not use the localization or card
        // database managers.
        if (preferLegacyProvider)
        {
            return new DynamicStringProvider_Legacy();
        }

        return new DynamicStringProvider(localizationManager, cardDatabaseManager);
    }
}
