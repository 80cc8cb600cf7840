/*
 * Defines item-grant config entries that carry a date range, and a config document whose JSON
 * output comes from a custom write-only converter. WriteJson groups the entries by date range and
 * merges the item arrays of every entry in a group into one combined entry. It then writes an
 * object with id, type and values fields. Reading is not supported and always throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using UnityEngine;

namespace Rainier.Configurations {
    [System.Serializable]
    public class ConfigEntryItemGrantPackage : ConfigEntry<ItemGrantPackage>, IConfigDateRange {
        /// <summary>
        /// Exposes the entry's keyName and date bounds under the member names declared by
        /// IConfigDateRange.
        /// </summary>
        public string id { get => this.keyName; }
        public string fromDate { get => this.dates.from; }
        public string toDate { get => this.dates.to; }
    }

    [CreateAssetMenu(menuName = "SES/Config Document/Item Grants")]
    [JsonConverter(typeof(ItemGrantsConfigConverter))]
    public class ItemGrants : ConfigData {
        public const string KEY_ITEM_GRANTS = "items";

        public ConfigEntryItemGrantPackage[] values;
    }

    public class ItemGrantsConfigConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            ItemGrants itemGrantsConfig = value as ItemGrants;

            JObject jsonObj = new JObject();
            jsonObj.Add("id", ConfigUtils.GetDocumentID(itemGrantsConfig.name, itemGrantsConfig.version));
            jsonObj.Add("type", "configdoc");

            // Each group holds its entries in content, and its dates and keyName are copied into
            // the merged entry below.
            var dateGroups = Utils.SplitValuesByDateRange(ItemGrants.KEY_ITEM_GRANTS, itemGrantsConfig.values.ToList());
            List<ConfigEntry<ItemGrantPackage>> combinedConfigEntryList = new List<ConfigEntry<ItemGrantPackage>>();

            foreach (var group in dateGroups) {
                List<ItemGrant> combinedItemGrants = new List<ItemGrant>();
                foreach (ConfigEntryItemGrantPackage configEntryItemGrant in group.Value.content) {
                    // Items are appended in entry order, so an item that appears in several
                    // entries of the same group appears once for each entry.
                    combinedItemGrants.AddRange(configEntryItemGrant.content.items);
                }

                var combinedConfigEntry = new ConfigEntry<ItemGrantPackage>();
                combinedConfigEntry.content.items = combinedItemGrants.ToArray();
                combinedConfigEntry.dates = group.Value.dates;
                combinedConfigEntry.keyName = group.Value.keyName;

                combinedConfigEntryList.Add(combinedConfigEntry);
            }

            jsonObj.Add("values", JToken.FromObject(combinedConfigEntryList));
            jsonObj.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override bool CanConvert(System.Type objectType) {
            // Matches ItemGrants and any type derived from it.
            return typeof(ItemGrants).IsAssignableFrom(objectType);
        }
    }
}
