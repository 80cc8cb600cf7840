/*
 * Converts an item set database config entry to and from JSON, writing its content list as an
 * object keyed by each item set's itemSetId. Newtonsoft picks this converter through CanConvert,
 * then calls WriteJson or ReadJson. Both pass the serializer on, so nested item sets and date
 * ranges use its settings. Reading accepts the keyed object or a plain array; any other or missing
 * content gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rainier.Configurations;

namespace _Rainier.Scripts.Config.Implementations
{
    /// <summary>
    /// Reads and writes an item set database entry with its content as the config service keeps it:
    /// an object of item sets keyed by item set id (a plain array is read as well).
    /// </summary>
    public class ConfigEntryItemSetDatabaseConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(ConfigEntryItemSetDatabase).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var entry = (ConfigEntryItemSetDatabase)value;
            var content = new JObject();
            // A null content list is written as an empty object.
            foreach (ItemSet itemSet in entry.content ?? new List<ItemSet>())
            {
                // Item sets sharing an id overwrite one another, so only the last is written.
                content[itemSet.itemSetId] = JToken.FromObject(itemSet, serializer);
            }
            // A null date range is written as a default one, so the output always has a dates
            // object.
            var entryJson = new JObject
            {
                ["keyName"] = entry.keyName,
                ["dates"] = JToken.FromObject(entry.dates ?? new DateRange(), serializer),
                ["content"] = content,
            };
            entryJson.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject entryJson = JObject.Load(reader);
            // Fills the instance Newtonsoft hands in when there is one.
            var entry = existingValue as ConfigEntryItemSetDatabase ?? new ConfigEntryItemSetDatabase();
            entry.keyName = (string)entryJson["keyName"];
            // A missing or null dates value becomes a default DateRange rather than null.
            entry.dates = entryJson["dates"]?.ToObject<DateRange>(serializer) ?? new DateRange();
            JToken content = entryJson["content"];
            if (content is JObject byId)
            {
                // Property names are not read back; the list takes the values in document order,
                // so {"a":{…},"b":{…}} gives two item sets.
                entry.content = byId.Properties().Select(property => property.Value.ToObject<ItemSet>(serializer)).ToList();
            }
            else if (content is JArray itemSetArray)
            {
                entry.content = itemSetArray.ToObject<List<ItemSet>>(serializer);
            }
            else
            {
                // Covers a missing content key (the indexer gives null) as well as a scalar value.
                entry.content = new List<ItemSet>();
            }
            return entry;
        }
    }
}
