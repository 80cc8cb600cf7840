using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Serializer for the shop page manifest
/// </summary>
public class ShopPageManifestSerialization : JsonConverter<ShopPagesManifestData>
{
    /// <summary>
    /// Reads a full pages manifest from json.
    /// </summary>
    public override ShopPagesManifestData ReadJson(JsonReader reader, System.Type objectType, ShopPagesManifestData existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject overviewValue = JObject.Load(reader);

        // A new ScriptableObject is created on every read, so existingValue is never reused; the
        // caller owns the returned instance.
        ShopPagesManifestData overviewData = ScriptableObject.CreateInstance<ShopPagesManifestData>();
        JArray pageJson = overviewValue.GetValue("pageIds") as JArray;
        overviewData.livePages.Clear();

        // A missing "pageIds" key leaves pageJson null and this loop throws; an empty array yields
        // an empty livePages list.
        for (int i = 0; i < pageJson.Count; i++)
        {
            ShopPagesManifestData.ShopPageConfig newPage = new ShopPagesManifestData.ShopPageConfig();
            JObject pageDef = pageJson[i] as JObject;

            //read minimal page info for nested config loading later from here
            newPage.configName = pageDef["pageName"].ToString();
            // Only name and version are read here; pageData and pageDataPath stay unset until the
            // page itself is loaded.
            newPage.configVersion = pageDef["pageVersion"].ToString();

            overviewData.livePages.Add(newPage);
        }

        return overviewData;
    }

    /// <summary>
    /// Writes the manifest in the form ReadJson reads: each live page's name and version.
    /// </summary>
    public override void WriteJson(JsonWriter writer, ShopPagesManifestData value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("pageIds");
        writer.WriteStartArray();
        foreach (ShopPagesManifestData.ShopPageConfig page in value.livePages)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("pageName");
            writer.WriteValue(page.configName);
            writer.WritePropertyName("pageVersion");
            writer.WriteValue(page.configVersion);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }
}
