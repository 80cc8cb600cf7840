using System.Collections;
using System.Text;
using CardDatabase.DataAccess;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class CardCountStackParts : MonoBehaviour
{
    /// <summary>
    /// These builders are static and shared by every instance. That only works because each one is
    /// cleared and used right away on the main thread.
    /// </summary>
    private static StringBuilder topQuantityBuilder = new StringBuilder();
    private static StringBuilder bottomQuantityBuilder = new StringBuilder();

    public CardDataRow StoredCard { get; private set; }

    [SerializeField] private TextMeshProUGUI cardNameText;
    [SerializeField] private TextMeshProUGUI cardFileText;
    [SerializeField] private TextMeshProUGUI cardInfoText;

    [SerializeField] private LocText bottomCountText;
    [SerializeField] private LocText topCountText;

    //This should only be used for thumbnail versions
    [SerializeField] private AssetBundleGraphicLoader cardImageLoader;

    //This will be the default if an AssetBundleGraphicLoader is set and its a full card version
    //Instead of relying on the serialized field, like inspector card overlay
    private CardBasicGraphicLoader fullCardLoader;

    public void Setup(CardDataRow card, string assetBundleName, bool isThumbnail = false)
    {
        StoredCard = card;
        // Loading text is hidden at the start and shown again only if the load reports an error.
        HideLoadingText();
        
        if (isThumbnail)
        {
            BeginThumbnailCardImageLoad(assetBundleName);
        }
        else
        {
            BeginFullCardImageLoad(assetBundleName, card.IsParallelHolo);
        }
    }
    
    //This is a full card version that is intended to replace any image loaded using the cardImageLoader serialized field
    // instead this will be the main load. 
    public void BeginFullCardImageLoad(string assetBundleName, bool isPH)
    {
        if (fullCardLoader == null)
        {
            // Falls back to the serialized loader when it is a CardBasicGraphicLoader. Any other
            // loader type takes the plain load path below.
            fullCardLoader = cardImageLoader as CardBasicGraphicLoader;
        }
        
        if (fullCardLoader)
        {
            fullCardLoader.StartLoad(assetBundleName, isPH, OnImageFinishLoad, HandleLoadError);
            return;
        }
        
        cardImageLoader.StartLoad(assetBundleName, OnImageFinishLoad, HandleLoadError);
    }
    
    private void BeginThumbnailCardImageLoad(string assetBundleName)
    {
        cardImageLoader.StartLoad(assetBundleName, OnImageFinishLoad, HandleLoadError);
    }


    //If not using the default prefab that contains a serialized field for the cardImageLoader, this allow us assign one on spawn.
    // It will then overwrite the value of the serialized field, and be treated as the main and only image loader the script uses.
    public void AssignGraphicLoader(AssetBundleGraphicLoader cardLoader)
    {
        //Use overwrite the serialized one with the refrence given and this will be used until next assign
        cardImageLoader = cardLoader;
        //attempt to cast the image loader given as the full card type
        fullCardLoader = cardLoader as Card3DGraphicLoader;
    }

    //Will Return AssetBundleGraphicLoader script on prefab if it exist else null ref
    public AssetBundleGraphicLoader GetGraphicLoader()
    {
        return cardImageLoader;
    }

    public void SetTopQuantity(int quantity)
    {
        topQuantityBuilder.Clear();
        if (topCountText)
        {
            // Negative quantities hide the label, although the text is still set.
            topCountText.gameObject.SetActive(quantity >= 0);
            topCountText.SetTextByIDFormat(topCountText.startResourceId, topQuantityBuilder.Append(quantity).ToString());
        }
    }

    public void SetBottomQuantity(int quantity)
    {
        bottomQuantityBuilder.Clear();
        if (bottomCountText)
        {
            bottomCountText.gameObject.SetActive(quantity >= 0);
            bottomCountText.SetTextByIDFormat(bottomCountText.startResourceId, bottomQuantityBuilder.Append(quantity).ToString());
        }
    }

    private IEnumerator OnImageFinishLoad(string bundleName)
    {
        HideLoadingText();
        yield break;
    }

    private void HideLoadingText()
    {
        if (cardNameText && cardFileText && cardInfoText)
        {
            cardNameText.gameObject.SetActive(false);
            cardFileText.gameObject.SetActive(false);
            cardInfoText.gameObject.SetActive(false);
        }
    }

    private void HandleLoadError(string err)
    {
        ShowLoadingText(err);
    }

    private void ShowLoadingText(string err)
    {
        if (cardNameText && cardFileText && cardInfoText)
        {
            cardNameText.gameObject.SetActive(true);
            cardFileText.gameObject.SetActive(true);
            cardInfoText.gameObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
    }
}
