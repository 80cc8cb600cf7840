// Stand-in for the shared logic library: one keyed value of a config document, kept as JSON text.
using Newtonsoft.Json.Linq;

namespace SharedLogicUtils.DataTypes
{
    public class ConfigData
    {
        public string keyName;
        public JToken content;

        public string contentString => content?.ToString(Newtonsoft.Json.Formatting.None);
    }
}
