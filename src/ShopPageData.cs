/*
 * Base shop page asset holding a title localization ID and a tint colour that is serialized to
 * JSON as hex. Subclasses override its page type key and collection list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_", menuName = "Main Menu Data/Shop Page Generic",order = 2)]
public class ShopPageData : ShopServerData
{
    [SerializeField]
    public string titleLocID;

    [Newtonsoft.Json.JsonConverter(typeof(ColorJsonConverter))]
    [SerializeField]
    public Color color = Color.white;

    public string colorHex;

    [SerializeField]
    public string shopPageTypeKey;

    public virtual string pageTypeKey
    {
        get;
    }

    public virtual ShopProductCollectionData[] allCollections { get; }
}
