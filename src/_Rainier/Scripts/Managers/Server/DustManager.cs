using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CardDatabase.DataAccess;
using Newtonsoft.Json.Utilities;
using RainierClientSDK.Inventory;
using RainierCompendium;
using SharedLogicUtils;
using SharedLogicUtils.Config;
using SharedLogicUtils.source;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Dust;
using SharedLogicUtils.source.Dust;
using UnityEngine;

namespace _Rainier.Scripts.Managers.Server
{
    /// <summary>
    /// Runs once at startup after its dependencies, converting owned cards and customization items
    /// above their caps into currency.
    /// </summary>
    public class DustManager : ManagerSingleton<DustManager>
    {
        /// <summary>
        /// Keyed by card ID; stays null until the first dust check loads the dust table, and is
        /// replaced wholesale on each load.
        /// </summary>
        private static ConcurrentDictionary<string, DustEntry> dustEntries;

        /// <summary>
        /// Gets the maximum number of cards that can be dusted for a given card ID
        /// </summary>
        /// <param name="cardID"></param>
        /// <returns></returns>
        public static int GetMaxCountForCard(string cardID)
        {
            // -1 means no cap is known, either because the table has not loaded yet or because no
            // dust table filter matched this card.
            if (dustEntries != null && dustEntries.ContainsKey(cardID))
            {
                return dustEntries[cardID].maxCards;
            }
            return -1;
        }

        /// <summary>
        /// The dust check reads config values and the cached inventory, so those managers must be
        /// initialized first.
        /// </summary>
        public override List<Type> Dependencies => new List<Type>
        {
            typeof(NetworkManager),
            typeof(ConfigManager),
            typeof(PlayerInventoryManager)
        };

        /// <summary>
        /// The dust work is started but not awaited, so initialization completes before any items
        /// are dusted.
        /// </summary>
        protected override System.Collections.IEnumerator Initialize()
        {
            // place holder types for aot
            AotHelper.EnsureList<DustTable_V_0_1>();
            PerformDustIfNecessary();
            yield break;
        }

        /// <summary>
        /// Checks for dust
        /// </summary>
        private async void PerformDustIfNecessary()
        {
            var watch = Stopwatch.StartNew();
            
            // get dustable items
            var itemsToDust = await CheckLocalInventoryForDustablesAsync();

            if (itemsToDust is {Count: > 0})
            {
                // Refresh the cached owned cards and the collection only after a dust actually
                // happened; an empty or null list skips all three server calls.
                await InventoryService.DustItemsAsync(itemsToDust, ActionGroupType.SYSTEM_OPERATION, response => {});
                await InventoryService.GetOwnedCardsAsync(null, response => {});
                await PlayerInventoryManager.instance.UpdateCardCollection();
            }
            
            watch.Stop();
        }

        /// <summary>
        /// For each item in the user's inventory, determines if it is above the cap
        /// and should be dusted. Returns a list of GUIDs to dust.
        /// </summary>
        /// <returns></returns>
        private static async Task<List<string>> CheckLocalInventoryForDustablesAsync()
        {
            var watch = Stopwatch.StartNew();
            var itemsToDust = new List<string>();

            // load the compendiums
            InventoryService.compendiumLoader.TryGetCompendium("card-compendium", out var cardCompendium);
            var itemCompendium = GetItemCompendium();
            
            // get dust table
            var taskList = new List<Task>();    
            // Both config reads are started together and awaited as a pair rather than one after
            // the other.
            var dustEntriesTask = ConfigManager.GetValueAsync<DustTable_V_0_1[]>("dust-table_0.1", "tables", response => {});
            taskList.Add(dustEntriesTask);
            
            var dustValueTypeTask = ConfigManager.GetValueAsync<DustValueType>("dust-value-type_0.0", "item", response => {});
            taskList.Add(dustValueTypeTask);
            
            // wait for all tasks to complete
            await Task.WhenAll(taskList);
            var dustTable = dustEntriesTask.Result;
            var dustValueType = dustValueTypeTask.Result;

            if (dustTable != null && dustValueType != null)
            {
                // query the cards and transform into dust entries
                dustEntries = await QueryForDustEntries(dustTable);
            
                // get all of the owned items
                GetAllOwnedItems(cardCompendium, itemCompendium, out var allOwnedItems, out var ownedItemsByGuid);

                // convert to dust values
                var ownedItemsDustValues = DustUtils.ConvertItemsToTraderCurrency(allOwnedItems, cardCompendium, itemCompendium, dustEntries, dustValueTypeTask.Result, ownedItemsByGuid);

                // from all of the items, find the ones to dust
                foreach (var entry in ownedItemsDustValues)
                {
                    // Only items with at least one copy turned to dust are sent; items under their
                    // cap are left alone.
                    if (entry.Value.howManyTurnedToDust > 0)
                    {
                        itemsToDust.Add(entry.Key);
                    }
                }
            }

            watch.Stop();
            return itemsToDust;
        }

        /// <summary>
        /// Merges cards, outfit items and deck customizations into one list of owned keys plus a
        /// guid-to-count map.
        /// </summary>
        private static void GetAllOwnedItems(Compendium cardCompendium, Compendium itemCompendium, out List<string> allOwnedItems, out Dictionary<string, int> ownedItemsByGuid)
        {
            var watch = Stopwatch.StartNew();
            allOwnedItems = new List<string>();
            ownedItemsByGuid = new Dictionary<string, int>();
            
            // get all of the owned cards
            var ownedCards = new Dictionary<string, int>();
            InventoryService.GetCachedOwnedCards(ref ownedCards);
            foreach (var entry in ownedCards)
            {
                // add the entries, converting the guid to clientID
                if (!cardCompendium.TryGetGuid(entry.Key, out var guid))
                {
                    continue;
                }
                // Dictionary.Add throws on a duplicate guid, so two owned keys mapping to the same
                // guid, across or within the three sources, would abort the whole dust check.
                ownedItemsByGuid.Add(guid, entry.Value);
                allOwnedItems.Add(entry.Key);
            }
            
            // get all of the owned customization items
            var ownedCustomizationItems = new Dictionary<string, int>();
            InventoryService.GetCachedOwnedOutfitItems(ref ownedCustomizationItems);
            foreach (var entry in ownedCustomizationItems)
            {
                // add the entries, converting the guid to clientID
                if (!itemCompendium.TryGetGuid(entry.Key, out var guid))
                {
                    continue;
                }
                ownedItemsByGuid.Add(guid, entry.Value);
                allOwnedItems.Add(entry.Key);
            }
            
            // get all of the owned deck customizations
            var ownedDeckCustomizationItems = new Dictionary<string, int>();
            InventoryService.GetCachedDeckCustomizations(ref ownedDeckCustomizationItems);
            foreach (var entry in ownedDeckCustomizationItems)
            {
                // add the entries, converting the guid to clientID
                if (!itemCompendium.TryGetGuid(entry.Key, out var guid))
                {
                    continue;
                }
                ownedItemsByGuid.Add(guid, entry.Value);
                allOwnedItems.Add(entry.Key);
            }
            watch.Stop();
        }

        /// <summary>
        /// Returns a compendium with all of the customization items
        /// </summary>
        /// <returns></returns>
        private static Compendium GetItemCompendium()
        {
            var watch = Stopwatch.StartNew();
            var compendium = new Compendium();
            InventoryService.compendiumLoader.TryGetCompendium("avatar-compendium_0.0", out var avatarCompendium);
            InventoryService.compendiumLoader.TryGetCompendium("deck-customization-compendium_0.0", out var deckCustomizationCompendium);
            foreach (var tuple in avatarCompendium.ToClientServiceDictionary())
            {
                compendium.SetPair(tuple.Key, tuple.Value);
            }            
            foreach (var tuple in deckCustomizationCompendium.ToClientServiceDictionary())
            {
                compendium.SetPair(tuple.Key, tuple.Value);
            }
            watch.Stop();
            return compendium;
        }

        /// <summary>
        /// Queries the card database for card based upon the dust table entry.
        /// Returns a dictionary of cardID to dust entry
        /// </summary>
        /// <param name="dustTables"></param>
        /// <returns></returns>
        private static async Task<ConcurrentDictionary<string, DustEntry>> QueryForDustEntries(DustTable_V_0_1[] dustTables)
        {
            
            // wait for card database to be ready
            while (CardDatabaseManager.instance == null || !CardDatabaseManager.instance.cardDatabaseInitialized)
            {
                await Task.Yield();
            }
            
            var watch = Stopwatch.StartNew();

            var dustEntries = new ConcurrentDictionary<string, DustEntry>();
            foreach (var dustTable in dustTables)
            {
                var selectTask = CardDatabaseManager.instance.SelectAsync(dustTable.filter, true);
                // Tables are queried one at a time, in array order.
                await Task.WhenAny(selectTask);

                // A faulted query contributes no cards instead of stopping the remaining tables.
                var cards = selectTask.IsFaulted ? new CardDataRow[0] : selectTask.Result;

                foreach (var card in cards)
                {
                    var newDustEntry = new DustEntry
                    {
                        dustValue = dustTable.dustValue,
                        maxCards = dustTable.maxCards
                    };
                    // TryAdd keeps the first match, so when a card fits several table filters, the
                    // earliest table in the array sets its value and cap.
                    dustEntries.TryAdd(card.CardID, newDustEntry);
                }
            }

            watch.Stop();
            return dustEntries;
        }
        
       
    }
}
