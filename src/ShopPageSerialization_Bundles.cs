/// <summary>
/// Builds a bundles shop page from the server's collections by their position: 0 is all products, 1
/// popular bundles, 2 new arrivals and 3 leaving soon. GetCollectionArray returns the same four
/// collections in this index order.
/// </summary>
public class ShopPageSerialization_Bundles : ShopPageSerialization<ShopPageBundlesData>
{
    protected override ShopProductCollectionData[] GetCollectionArray(ShopPageBundlesData pageData)
    {
        return new ShopProductCollectionData[] { pageData.allProductsCollection, pageData.popularBundlesCollection, pageData.newArrivalsCollection, pageData.leavingSoonCollection };
    }

    protected override void FillProductData(ref ShopPageBundlesData existingValue, int index, Newtonsoft.Json.Linq.JToken collectionDataJson, Newtonsoft.Json.Linq.JArray productDataJson)
    {
        // An index above 3 matches no case, so any extra server collection is dropped without a
        // warning.
        switch (index)
        {
            case 1:
                existingValue.popularBundlesCollection = GetCollection(collectionDataJson, productDataJson);
                break;
            case 2:
                existingValue.newArrivalsCollection = GetCollection(collectionDataJson, productDataJson);
                break;
            case 3:
                existingValue.leavingSoonCollection = GetCollection(collectionDataJson, productDataJson);
                break;
            case 0:
                existingValue.allProductsCollection = GetCollection(collectionDataJson, productDataJson);
                break;
        }
    }
}
