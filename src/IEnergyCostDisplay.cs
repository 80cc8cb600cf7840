/*
 * Declares one setup call that receives an energy cost as ordered type-count pairs, attachment and
 * overcharge flags, an icon color, and an optional fill flag.
 */
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public interface IEnergyCostDisplay
{
    void Setup(List<KeyValuePair<EnergyType, int>> energyCost, string attachedEnergy, bool showOverchargePlus, bool isOverchargePowered, Color iconColor, bool alwaysFill = false);
}
