/*
 * Editor helpers for item-set configuration: one splits a list of item sets into config entries by
 * their date ranges, and the other lazily loads an item-set dictionary from local JSON config
 * files under ConfigFilesStream beside the project. LoadItemSet first runs the async typed load to
 * completion, discarding its result, and then fills the cached dictionary through the raw loader.
 */
using Newtonsoft.Json;
using Rainier.Configurations;
using RainierClientSDK.Config;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Utils = Rainier.Configurations.Utils;

public static class RainierEditorUtils
{
    static Dictionary<string, ItemSet> _itemSet;

    public static List<ConfigEntry<Dictionary<string, ItemSet>>> SplitItemSetsByDateRange(string keyName, List<ItemSet> initialValues)
    {
        // Each item set is wrapped so the shared date splitter can read its id and from and to
        // dates.
        var datedItemSets = new List<ItemSetDateValue>();
        foreach (var itemSet in initialValues)
            datedItemSets.Add(new ItemSetDateValue()
            {
                itemSet = itemSet
            });

        var entriesByRange = Utils.SplitValuesByDateRange(keyName, datedItemSets);
        var itemSetEntries = new List<ConfigEntry<Dictionary<string, ItemSet>>>();
        foreach (var entry in entriesByRange.Values)
        {
            var itemSetDictionary = new Dictionary<string, ItemSet>();
            foreach (var datedItemSet in entry.content)
                itemSetDictionary.Add(datedItemSet.id, datedItemSet.itemSet);

            itemSetEntries.Add(new ConfigEntry<Dictionary<string, ItemSet>>
            {
                content = itemSetDictionary,
                dates = entry.dates,
                keyName = entry.keyName
            });
        }

        return itemSetEntries;
    }

    public struct ItemSetDateValue : IConfigDateRange
    {
        public ItemSet itemSet;

        public string id => itemSet.itemSetId;
        public string fromDate => itemSet.date.from;
        public string toDate => itemSet.date.to;
    }
    /// <summary>
    /// Loading reruns on each access while the cache is null or empty, so a database that loads
    /// with no entries is retried every time.
    /// </summary>
    public static Dictionary<string, ItemSet> itemSet
    {
        get
        {
            if (_itemSet == null || _itemSet.Count == 0)
            {
                LoadItemSet();
            }
            return _itemSet;
        }
        private set => _itemSet = value;
    }

    public static void LoadItemSet()
    {
        try
        {
            // Wait blocks the caller until the async load finishes.
            LoadItemSetDatabaseFromConfigFileAsync().Wait();

            // _itemSet is the out argument, so the raw loader replaces the cache with a new
            // dictionary and fills it directly.
            if (!TryLoadItemSetDatabaseRaw(out _itemSet))
            {
                Debug.LogError("Unable to load item set database from editor");
            }
        }
        catch (SystemException) { }
    }

    static bool TryLoadItemSetDatabaseRaw(out Dictionary<string, ItemSet> itemSets)
    {
        string editorConfigDocID = ConfigUtils.GetDocumentID("item-set-database", "0.0");

        // The path climbs two levels above Application.dataPath, the Assets folder, before
        // descending into ConfigFilesStream.
        string dataPath = Path.Combine(Application.dataPath, "..", "..", "ConfigFilesStream", "Rainier", "0.0");
        Debug.Log(dataPath);
        Debug.Log(editorConfigDocID);
        itemSets = new Dictionary<string, ItemSet>();

        LocalConfigLoader loader = new LocalConfigLoader(dataPath, false);
        var configDoc = loader.GetRawConfigDoc(editorConfigDocID, error =>
        {
            Debug.LogError(error.ToString());
        });

        if (configDoc.values == null)
        {
            Debug.LogError($"failed to get doc values '{configDoc.id}'");
            return false;
        }

        foreach (var entry in configDoc.values)
        {
            // Each value entry's content is expected to be a string-keyed dictionary, and the cast
            // throws otherwise.
            var dict = (Dictionary<string, object>)entry.content;
            foreach (var itemSetEntry in dict)
            {
                var json = itemSetEntry.Value.ToString();
                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                {
                    DateParseHandling = DateParseHandling.None,
                };
                var itemSet = JsonConvert.DeserializeObject<ItemSet>(json, jsonSerializerSettings);
                if (itemSet.itemSetId == null)
                {
                    Debug.LogError($"item set '{itemSetEntry.Key}' from '{configDoc.id}' has no itemSetID and is invalid!");
                    // An item set without an id stops loading and returns false, leaving earlier
                    // entries already in the dictionary.
                    return false;
                }
                // A later item set with the same id replaces the earlier one.
                itemSets[itemSet.itemSetId] = itemSet;
            }
        }

        return true;
    }

    static async Task<Dictionary<string, ItemSet>> LoadItemSetDatabaseFromConfigFileAsync()
    {
        string editorConfigDocID = ConfigUtils.GetDocumentID("item-set-database", "0.0");
        var path = Path.Combine(Application.dataPath, "..", "..", "ConfigFilesStream", "Rainier", "0.0", editorConfigDocID + ".json");
        Debug.Log(path);
        IConfigLoader loader = new LocalConfigLoader(Path.GetDirectoryName(path), false);
        var loadedItemSets = await loader.GetValueAsync<Dictionary<string, ItemSet>>(editorConfigDocID, "itemsets", error =>
        {
            Debug.LogError(error.ToString());
        });

        if (loadedItemSets == null)
        {
            Debug.LogWarning("failed to load database");
            // A failed load yields an empty dictionary, not null.
            return new Dictionary<string, ItemSet>();
        }

        Debug.Log(string.Format("loaded database with '{0}' entries", loadedItemSets.Count));
        return loadedItemSets;
    }
}
