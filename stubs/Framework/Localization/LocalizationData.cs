// Replacement for the maker's localization library: a language's string table as a data asset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Localization
{
    public class LocalizationData : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string key;
            public string value;
        }

        public string languageID;
        public List<Entry> entries = new List<Entry>();

        /// <summary>Takes rows of a parsed CSV: the first column is the id, the second the text; a header row "id"/"key" is skipped.</summary>
        public void LoadValues(List<string[]> rows)
        {
            entries.Clear();
            if (rows == null)
                return;
            foreach (string[] row in rows)
            {
                if (row == null || row.Length < 2 || string.IsNullOrEmpty(row[0]))
                    continue;
                if (entries.Count == 0 && (row[0] == "id" || row[0] == "key"))
                    continue;
                entries.Add(new Entry { key = row[0], value = row[1] });
            }
        }

        public Dictionary<string, string> ToDictionary()
        {
            var table = new Dictionary<string, string>();
            foreach (Entry e in entries)
            {
                if (e != null && !string.IsNullOrEmpty(e.key))
                    table[e.key] = e.value;
            }
            return table;
        }
    }
}
