/*
 * Forwards both IRainierDynamicStringProvider calls unchanged to the static MatchLocalizationUtils
 * methods and keeps no state. The factory returns this provider when the useDynamicStringLibs
 * setting is empty.
 */
using System;
using System.Collections.Generic;

public class DynamicStringProvider_Legacy : IRainierDynamicStringProvider
{
    public string UpdateSelectionLocStrings(string locId, List<Tuple<string, string>> selectionParams)
    {
        return MatchLocalizationUtils.UpdateSelectionLocStrings(locId, selectionParams);
    }

    public string UpdateStatusEffectLocStrings(string locId, MatchLogic.AppliedStatusEffect appliedStatusEffect, bool isPlayer1, List<Tuple<string, string>> effectParams)
    {
        return MatchLocalizationUtils.UpdateStatusEffectLocStrings(locId, appliedStatusEffect, isPlayer1, effectParams);
    }
}
