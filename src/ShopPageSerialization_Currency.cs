/*
 * Fills a currency shop page from the server's collections by position: index 0 becomes the soft
 * currency items and index 1 the hard currency items. Any later index is ignored.
 */
using Newtonsoft.Json.Linq;

public class ShopPageSerialization_Currency : ShopPageSerialization<ShopPageCurrencyData>
{
    protected override ShopProductCollectionData[] GetCollectionArray(ShopPageCurrencyData pageData)
    {
        // Soft comes before hard here, the same order the reader uses for indices.
        return new ShopProductCollectionData[] { pageData.SoftCurrencyItems, pageData.HardCurrencyItems };
    }

    protected override void FillProductData(ref ShopPageCurrencyData existingValue, int index, JToken collectionDataJson, JArray productDataJson)
    {
        switch (index)
        {
            case 0:
                existingValue.SoftCurrencyItems = GetCollection(collectionDataJson, productDataJson);
                break;
            case 1:
                existingValue.HardCurrencyItems = GetCollection(collectionDataJson, productDataJson);
                break;
        }
    }
}
