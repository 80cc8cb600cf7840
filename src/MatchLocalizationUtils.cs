// The game's own match text: the older formatter that localizes a match message and fills its {name} placeholders.
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;

public static class MatchLocalizationUtils
{
    /// <summary>
    /// The localized text of the id with each {name} replaced by the parameter of that name (itself localized
    /// when it is an id); an id with no text comes back as it is.
    /// </summary>
    public static string UpdateSelectionLocStrings(string locId, List<Tuple<string, string>> selectionParams)
    {
        return Fill(locId, selectionParams, null);
    }

    /// <summary>
    /// As for selections, with the effect's values also given as {value}, {effect} and {actionName}.
    /// </summary>
    public static string UpdateStatusEffectLocStrings(string locId, MatchLogic.AppliedStatusEffect appliedStatusEffect, bool isPlayer1,
        List<Tuple<string, string>> effectParams)
    {
        Dictionary<string, string> effectValues = new Dictionary<string, string>();
        if (appliedStatusEffect != null)
        {
            effectValues["value"] = appliedStatusEffect.intVal.ToString();
            effectValues["effect"] = appliedStatusEffect.strVal;
            effectValues["actionName"] = appliedStatusEffect.actionName;
        }
        return Fill(locId, effectParams, effectValues);
    }

    private static string Fill(string locId, List<Tuple<string, string>> locParams, Dictionary<string, string> values)
    {
        if (string.IsNullOrEmpty(locId)) return string.Empty;

        LocalizationManager localization = LocalizationManager.Instance;
        if (localization == null || !localization.TryGetString(locId, out string text)) return locId;

        values = values ?? new Dictionary<string, string>();
        if (locParams != null)
        {
            foreach (Tuple<string, string> param in locParams)
            {
                if (param?.Item1 != null) values[param.Item1] = param.Item2;
            }
        }

        foreach (KeyValuePair<string, string> pair in values)
        {
            if (pair.Value == null) continue;
            string value = localization.TryGetString(pair.Value, out string localized) ? localized : pair.Value;
            text = text.Replace("{" + pair.Key + "}", value);
        }
        return text;
    }
}
