/*
 * Fills a featured shop page from the server's collections by position: 0 is the challenge pass, 1
 * the featured collection and 2 the specials. Any further index is left unread.
 */
using Newtonsoft.Json.Linq;

public class ShopPageSerialization_Featured : ShopPageSerialization<ShopPageFeaturedData>
{
    protected override ShopProductCollectionData[] GetCollectionArray(ShopPageFeaturedData pageData)
    {
        return new ShopProductCollectionData[] { pageData.challengePass, pageData.featuredCollection, pageData.specialsCollection };
    }
    protected override void FillProductData(ref ShopPageFeaturedData existingValue, int index, JToken collectionDataJson, JArray productDataJson)
    {
        // The challenge pass is kept as an ordinary product collection and is parsed by the same
        // GetCollection call as the other two.
        switch (index)
        {
            case 0:
                existingValue.challengePass = GetCollection(collectionDataJson, productDataJson);
                break;
            case 1:
                existingValue.featuredCollection = GetCollection(collectionDataJson, productDataJson);
                break;
            case 2:
                existingValue.specialsCollection = GetCollection(collectionDataJson, productDataJson);
                break;
        }
    }
}
