using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;

/// <summary>
/// Serializes the page data into a tree model for json use. Still needs additional information to map pricing information from available products to actual display items.
/// </summary>
public class ShopPageSerialization<T> : JsonConverter<T> where T : ShopPageData
{
    /// <summary>
    /// Pages are only read from the server's json, never written back.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
    {
        throw new System.NotSupportedException("Shop pages are read-only json.");
    }

    /// <summary>
    /// Reads the entire server stored classification data for a shop page
    /// </summary>
    public override T ReadJson(JsonReader reader, System.Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Each read creates a fresh instance of the concrete page type, ignoring existingValue.
        T newPageInfo = ScriptableObject.CreateInstance<T>();
        JObject pageCompleteData = JObject.Load(reader);
        // Page fields live under "pageData", while each collection's products sit at the top level
        // under that collection's keyName.
        JToken pageData = pageCompleteData["pageData"];

        newPageInfo.titleLocID = pageData.Value<string>("titleLocId");
        newPageInfo.color = new ColorJsonConverter().ParseColor(pageData.Value<string>("color"));
        // Subclasses read their extra fields before collections are filled, so those fields are
        // set even if a collection is missing.
        ReadAdditionalPageData(ref newPageInfo, pageData);

        JArray collections = pageData.Value<JArray>("collections") ?? new JArray();
        // The array position i, not the keyName, decides which field a collection fills in
        // FillProductData.
        for (int i = 0; i < collections.Count; i++)
        {
            JToken subPageConfig = collections[i];
            string collectionName = subPageConfig.Value<string>("keyName");

            // A collection listed in pageData but absent at the top level is skipped, leaving that
            // field at its default.
            if (pageCompleteData.ContainsKey(collectionName))
            {
                FillProductData(ref newPageInfo, i, subPageConfig, pageCompleteData[collectionName].Value<JArray>("products"));
            }
            else
            {
                //handle multiple productCollections for the within certain page server configs
                Debug.LogWarning("Collection does not exist for this date range");
            }
        }
        return newPageInfo;
    }

    /// <summary>
    /// Needs to be overriden to parse information properly based on the indexing of the collection array on the server side
    /// </summary>
    protected virtual void FillProductData(ref T existingValue, int index, JToken collectionDataJson, JArray productDataJson)
    {
    }

    /// <summary>
    /// Parses the inner collection's meta and product data
    /// </summary>
    protected virtual ShopProductCollectionData GetCollection(JToken collectionJson, JArray productDataJson)
    {
        ShopProductCollectionData newProductCollection = new ShopProductCollectionData();

        newProductCollection.friendlyName = collectionJson.Value<string>("friendlyName");
        newProductCollection.titleLocID = collectionJson.Value<string>("titleLocId");
        newProductCollection.descriptionLocID = collectionJson.Value<string>("descLocId");

        // The display array is sized to the product count, so an empty products array gives a
        // zero-length array.
        newProductCollection.productDisplays = new ProductDisplay[productDataJson.Count];
        int iter = 0;
        ProductDisplaySerialization productSerialization = new ProductDisplaySerialization();
        foreach (JToken product in productDataJson)
        {
            // A null product token still yields an empty ProductDisplay, keeping every slot
            // filled.
            newProductCollection.productDisplays[iter] = productSerialization.ReadJson(product);
            iter++;
        }

        return newProductCollection;
    }

    protected virtual ShopProductCollectionData[] GetCollectionArray(T pageData)
    {
        return new ShopProductCollectionData[0];
    }

    protected virtual void WriteAdditionalPageData(ref JObject pageDataJson, T pageData)
    {
    }

    protected virtual void ReadAdditionalPageData(ref T pageData, JToken pageDataJson)
    {
    }
}
