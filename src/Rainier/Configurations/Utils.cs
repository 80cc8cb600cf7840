using System.Collections.Generic;

namespace Rainier.Configurations
{
    public static class Utils
    {
        /// <summary>
        /// Groups values by their (from, to) dates, in order of first appearance: one entry per range,
        /// named keyName, whose content is the values of that range.
        /// </summary>
        public static Dictionary<string, ConfigEntry<List<T>>> SplitValuesByDateRange<T>(string keyName, List<T> values) where T : IConfigDateRange
        {
            var groups = new Dictionary<string, ConfigEntry<List<T>>>();
            foreach (T value in values)
            {
                string from = value.fromDate ?? "";
                string to = value.toDate ?? "";
                string rangeKey = from + "|" + to;
                if (!groups.TryGetValue(rangeKey, out var entry))
                {
                    entry = new ConfigEntry<List<T>>
                    {
                        keyName = keyName,
                        dates = new DateRange { from = from, to = to },
                        content = new List<T>(),
                    };
                    groups.Add(rangeKey, entry);
                }
                entry.content.Add(value);
            }
            return groups;
        }
    }
}
