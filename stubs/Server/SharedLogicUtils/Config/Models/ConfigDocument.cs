// Stand-in for the shared logic library: a config document (id "name_version", revision and keyed JSON values).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.DataTypes;

namespace SharedLogicUtils.Config.Models
{
    public class ConfigDocument
    {
        public string id;
        public string revision;
        public List<ConfigData> values = new List<ConfigData>();

        private Dictionary<string, ConfigData> keyMap;

        [JsonIgnore]
        public string documentName => id == null || id.LastIndexOf('_') < 0 ? id : id.Substring(0, id.LastIndexOf('_'));

        [JsonIgnore]
        public string version => id == null || id.LastIndexOf('_') < 0 ? null : id.Substring(id.LastIndexOf('_') + 1);

        [JsonIgnore]
        public Dictionary<string, ConfigData> keys => keyMap ??= values?.Where(v => v?.keyName != null).GroupBy(v => v.keyName).ToDictionary(g => g.Key, g => g.Last());

        // The content of the document's first value.
        [JsonIgnore]
        public JToken Data => values?.FirstOrDefault()?.content;

        public bool TryGetValue<T>(string key, out T value, JsonSerializerSettings settings = null)
        {
            value = default;
            if (keys == null || !keys.TryGetValue(key, out var data) || data.content == null)
            {
                return false;
            }
            try
            {
                value = data.content.ToObject<T>(JsonSerializer.CreateDefault(settings));
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }

    // A raw document value as uploaded: its key and its content.
    public class UploadValueDocumentEntry
    {
        public string keyName;
        public object content;
    }

    public class UploadValueDocument
    {
        public string id;
        public List<UploadValueDocumentEntry> values;
    }
}
