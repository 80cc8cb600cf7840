/*
 * Presents a config entry holding a list of item sets as a date range: id is the entry's key name,
 * and fromDate and toDate read its dates.
 */
using Rainier.Configurations;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedLogicUtils.source.DataTypes;

namespace _Rainier.Scripts.Config.Implementations
{
    [Serializable]
    [JsonConverter(typeof(ConfigEntryItemSetDatabaseConverter))]
    public class ConfigEntryItemSetDatabase : ConfigEntry<List<ItemSet>>, IConfigDateRange
    {
        public string id => keyName;
        public string fromDate => dates.from;
        public string toDate => dates.to;
    }
}
