// Stand-in for the shared logic library: dust tables and the conversion of over-cap items into trader currency.
using System.Collections.Concurrent;
using System.Collections.Generic;
using RainierCompendium;
using SharedLogicUtils.source.Services.Query.Responses;

namespace SharedLogicUtils.source.DataTypes.Dust
{
    public class DustTable_V_0_1
    {
        public string filter;
        public int dustValue;
        public int maxCards;
    }

    public class DustEntry
    {
        public int dustValue;
        public int maxCards;
    }

    public static class DustUtils
    {
        // Copies beyond an item's cap turn into dust: cards by their dust entry (keyed by card id), other items by the item value type.
        public static Dictionary<string, DustResult> ConvertItemsToTraderCurrency(List<string> ownedItems, Compendium cardCompendium,
            Compendium itemCompendium, ConcurrentDictionary<string, DustEntry> dustEntries, DustValueType itemValue, Dictionary<string, int> ownedItemsByGuid)
        {
            var results = new Dictionary<string, DustResult>();
            foreach (var item in ownedItems)
            {
                string guid = null;
                bool isCard = cardCompendium != null && cardCompendium.TryGetGuid(item, out guid);
                if (!isCard)
                {
                    itemCompendium?.TryGetGuid(item, out guid);
                }
                if (guid == null || !ownedItemsByGuid.TryGetValue(guid, out int owned))
                {
                    continue;
                }
                int max, value;
                if (isCard)
                {
                    if (!dustEntries.TryGetValue(item, out var entry))
                    {
                        continue;
                    }
                    max = entry.maxCards;
                    value = entry.dustValue;
                }
                else
                {
                    max = itemValue.maxCards;
                    value = itemValue.dustValue;
                }
                int extra = owned > max ? owned - max : 0;
                results[item] = new DustResult
                {
                    clientId = item,
                    currencyType = CurrencyType.Trader,
                    currentOwned = owned,
                    maximumOwnedItems = max,
                    howManyTurnedToDust = extra,
                    currencyRewarded = extra * value
                };
            }
            return results;
        }
    }
}
