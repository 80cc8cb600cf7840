/*
 * Builds strings from a loc id and a list of string pairs. One method serves selections, and the
 * other serves an applied status effect, for which it also takes a flag saying whether that effect
 * belongs to player one.
 */
using System.Collections.Generic;
using MatchLogic;

public interface IRainierDynamicStringProvider
{
    public string UpdateSelectionLocStrings(string locId, List<System.Tuple<string, string>> selectionParams);

    public string UpdateStatusEffectLocStrings(string locId, AppliedStatusEffect appliedStatusEffect, bool isPlayer1, List<System.Tuple<string, string>> effectParams);
}
