/*
 * Converts a ProductDisplay to and from a small JSON object with its item set id and, only when
 * wider than one cell, its grid cell width. The public JToken overload of ReadJson lets callers
 * that already hold a parsed token use the same parsing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;

public class ProductDisplaySerialization: JsonConverter<ProductDisplay>
{
    public override void WriteJson(JsonWriter writer, ProductDisplay value, JsonSerializer serializer)
    {
        JObject productObject = new JObject();

        // A width of 1 is left out when writing. On reading, a missing width comes back as 0 and
        // Mathf.Max turns it into 1 again.
        if(value.gridCellWidth > 1)
            productObject.Add("gridCellWidth", value.gridCellWidth);

        productObject.Add("itemSetId", value.itemSet.itemSetId);
        productObject.WriteTo(writer);
    }

    public override ProductDisplay ReadJson(JsonReader reader, System.Type objectType, ProductDisplay existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null gives back an empty ProductDisplay with no item set, not a null reference.
        return ReadJson(reader.TokenType == JsonToken.Null ? null : JToken.Load(reader));
    }

    //made this public so we can read them a hair differently
    public ProductDisplay ReadJson(JToken productJson)
    {
        ProductDisplay newDisplayProduct = new ProductDisplay();

        if(productJson == null)
            return newDisplayProduct;

        newDisplayProduct.itemSet = new ItemSetReference();

        newDisplayProduct.itemSet.itemSetId = productJson.Value<string>("itemSetId");

        newDisplayProduct.gridCellWidth = Mathf.Max(1, productJson.Value<int>("gridCellWidth"));

        return newDisplayProduct;
    }
}
