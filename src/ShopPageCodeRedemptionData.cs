/*
 * Shop page data asset for code redemption, with the key "redemption"; allCollections keeps the
 * base default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_Redemption", menuName = "Shop Page Data/Shop Page Redemption",order = 2)]
public class ShopPageCodeRedemptionData : ShopPageData
{
    public const string PageTypeKey = "redemption";
    public override string pageTypeKey => PageTypeKey;
}
