/*
 * Reads an expansion shop page in which collection 0 holds decks and collection 1 boosters. The
 * page's own setId, seriesId and maxCards fields are copied to and from the page data.
 */
using Newtonsoft.Json.Linq;

public class ShopPageSerialization_Expansion : ShopPageSerialization<ShopPageExpansionData>
{
    protected override ShopProductCollectionData[] GetCollectionArray(ShopPageExpansionData pageData)
    {
        return new ShopProductCollectionData[] { pageData.deckCollection, pageData.boosterCollection };
    }

    protected override void FillProductData(ref ShopPageExpansionData existingValue, int index, JToken collectionDataJson, JArray productDataJson)
    {
        switch (index)
        {
            case 0:
                existingValue.deckCollection = GetCollection(collectionDataJson, productDataJson);
                break;
            case 1:
                existingValue.boosterCollection = GetCollection(collectionDataJson, productDataJson);
                break;
        }
    }

    protected override void WriteAdditionalPageData(ref JObject pageDataJson, ShopPageExpansionData pageData)
    {
        pageDataJson.Add("setId", pageData.expansionId);
        // The series enum is written as a short so that the short read in ReadAdditionalPageData
        // gives it back unchanged.
        pageDataJson.Add("seriesId", (short)pageData.cardSeriesId);
        pageDataJson.Add("maxCards", pageData.maximumCardCount);
    }

    protected override void ReadAdditionalPageData(ref ShopPageExpansionData pageData, JToken pageDataJson)
    {
        // The base reader calls this before it walks the collections. A missing seriesId or
        // maxCards is read as 0, which gives series value 0 and a card cap of 0.
        pageData.expansionId = pageDataJson.Value<string>("setId");
        pageData.cardSeriesId = (ShopPageExpansionData.CardSeries)pageDataJson.Value<short>("seriesId");
        pageData.maximumCardCount = pageDataJson.Value<int>("maxCards");
    }
}
