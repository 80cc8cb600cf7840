// Replacement for the maker's parsing library: CSV reading and the language/font load options.
using System.Collections.Generic;
using System.Text;
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.Parsing
{
    public static class CSVParser
    {
        /// <summary>Rows of fields; quoted fields may hold commas, doubled quotes and line breaks.</summary>
        public static List<string[]> LoadFromString(string text)
        {
            var rows = new List<string[]>();
            if (string.IsNullOrEmpty(text))
                return rows;
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row.ToArray());
                    row.Clear();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row.ToArray());
            }
            return rows;
        }
    }

    /// <summary>Font id to the name of the bundle holding that font.</summary>
    public class FontDict : Dictionary<string, string>
    {
    }

    public class FontMap : ScriptableObject
    {
        public Dictionary<string, FontDict> fontTable = new Dictionary<string, FontDict>();
    }

    public class LoadLanguageOptions
    {
        public string resourcesPath = "";
        public LocalizationData overridelocalizationData;
    }

    public class LoadFontsOptions
    {
        public string resourcesPath = "";
        public FontDict fontBundleNamesForFontIDs;
    }
}
