// Stand-in for the shared logic library: a booster's card slots and each slot's drop-table chances.
using System.Collections.Generic;

namespace SharedLogicUtils.source.Booster
{
    public class DropTableChance
    {
        public string locId;
        public float chance;
    }

    public class BoosterEntry
    {
        public List<DropTableChance> dropTables = new List<DropTableChance>();
    }

    public class BoosterDefinition
    {
        public string expansionId;
        public List<BoosterEntry> entries = new List<BoosterEntry>();
    }
}

namespace SharedLogicUtils.DataAccessServices.CardServices
{
    public enum CoinFlipOutcome
    {
        FirstHeads,
        SecondHeads,
        Tails
    }
}
