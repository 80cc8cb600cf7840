/*
 * Orders energy types by a fixed rank table that puts Grass first and Any last.
 */
using MatchLogic;
using System.Collections.Generic;
using System.Linq;

public static class EnergySorting {
    private static Dictionary<EnergyType, int> EnergyTypePublishedOrder = new Dictionary<EnergyType, int> {
        { EnergyType.Grass, 0 },
        { EnergyType.Fire, 1 },
        { EnergyType.Water, 2 },
        { EnergyType.Fairy, 3 },
        { EnergyType.Psychic, 4 },
        { EnergyType.Fighting, 5 },
        { EnergyType.Darkness, 6 },
        { EnergyType.Metal, 7 },
        { EnergyType.Lightning, 8 },
        { EnergyType.Dragon, 9 },
        { EnergyType.Colorless, 10 },
        { EnergyType.Unknown, 11 },
        { EnergyType.Any, 12 }
    };

    /// <summary>
    /// OrderBy is stable, so duplicates keep their input order. Each value must have an entry in
    /// the table, otherwise the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    public static IEnumerable<EnergyType> SortByPublishedOrder(IEnumerable<EnergyType> unsortedEnergy) {
        return unsortedEnergy.OrderBy(x => EnergyTypePublishedOrder[x]);
    }
}
