/*
 * Shop grid cell for one customization item. It shows a thumbnail loaded from an asset bundle, the
 * price from the cached shop offering, ownership, and new and selection markers, and forwards
 * clicks to an IElementSelector. Initialize must set that selector before any click. Setup must
 * run before SetOwned, because SetOwned looks up the price by the id that Setup stored.
 */
using System.Collections;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Services.Query.Responses;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using LANNOLIX.DateValue;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CustomizationItem : MonoBehaviour
{
    /// <summary>
    /// A cost equal to this counts as not purchasable in IsValid.
    /// </summary>
    private const int CANNOT_PURCHASE_COST = 99999;

    public Button mBtn;
    public RawImage previewImageObj;
    public LocText costTxt;
    public GameObject unownedObjs;
    public GameObject selectionMarker;
    public GameObject newFlag;
    public Texture _downloadingTexture;
    public GameObject _buyItemIcon;
    public CanvasGroup CanvasGroup;

    private Coroutine _thumbnailLoadCoroutine;
    private RectTransform _rectTransform;
    protected string itemId = "";

    public RectTransform RectTransform => _rectTransform ? _rectTransform : (_rectTransform = GetComponent<RectTransform>());

    public bool isOwned { get; set; }
    public int Index { get; protected set; }
    public int itemCost { get; protected set; }
    public CurrencyType currencyType { get; protected set; }
	protected IElementSelector DCM;

    protected bool isNew;

    /// <summary>
    /// Awake resets both values to 0, so an item stays invalid until Setup finds a parseable,
    /// non-zero price other than 99999.
    /// </summary>
    public bool IsValid => currencyType != 0 && itemCost != 0 && itemCost != CANNOT_PURCHASE_COST;

    public virtual void Awake()
    {
        // Registered once here, so each click calls ButtonAction.
        mBtn.onClick.AddListener(ButtonAction);
        
        itemCost = 0;
        currencyType = 0;
    }

    public virtual void Initialize(IElementSelector customizationController)
	{
		DCM = customizationController;
	}
    
	public virtual void Setup(string id, int itemIndex)
    {
        // Set preview Image and icon
        if(previewImageObj)
            previewImageObj.texture = _downloadingTexture;

        Index = itemIndex;
        itemId = id;

        // When no price is found the cost is empty and TryParse leaves costInt at 0, so the text
        // is cleared and itemCost becomes 0.
        TryGetItemCost(itemId, out var thisCurrencyType, out var thisItemCost);

        if (int.TryParse(thisItemCost, out int costInt))
        {
            var currencyKey = RainierUIUtility.GetIconAndNumberLocForCurrency(thisCurrencyType);
            costTxt.SetTextByIDFormat(currencyKey, costInt);
        }
            
        else
            costTxt.ClearText();

        currencyType = thisCurrencyType;
        itemCost = costInt;
        
        SetIcon(id);
    }

    /// <summary>
    /// Returns the first price entry with a non-empty value from the cached offering; with no
    /// offering or no such entry it returns false, type 0 and an empty cost.
    /// </summary>
    protected static bool TryGetItemCost(string id, out CurrencyType type, out string cost)
    {
        if (Commerce.TryGetCachedShopOffering(id, out RainierShopOffering prodInfo))
        {
            foreach (var entry in prodInfo.PriceEntry)
            {
                if (!string.IsNullOrEmpty(entry.Value))
                {
                    type = entry.Key;
                    cost = entry.Value;
                    return true;
                }
            }
        }
            
        type = 0;
        cost = "";
        return false;
    }

    public virtual void SetIcon(string id) => LoadThumbnailIcon(id);

    public virtual void LoadThumbnailIcon(string id)
    {
        // Stops any earlier load so that an older, slower request cannot replace the new icon
        // after the item is reused.
        if (_thumbnailLoadCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(_thumbnailLoadCoroutine);
            _thumbnailLoadCoroutine = null;
        }
        // The "-t" suffix goes on the whole id, so "deck:red" loads "deck:red-t".
        _thumbnailLoadCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadIconAsset(id+"-t"));
    }

    protected virtual IEnumerator IE_LoadIconAsset(string obj)
    {
        // An id of the form bundle:asset splits into bundle and asset names; with no colon, the
        // same string names both.
        var assetNameSplit = obj.Split(':');
        string bundleID = assetNameSplit[0];
        string assetID = assetNameSplit.Length > 1 ? assetNameSplit[1] : assetNameSplit[0];
      
        yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = bundleID, bundleName = bundleID, keepAlive = false });
        if (AssetBundleManager.instance.GetLoadedAssetBundle(bundleID) != null)
        {
            AssetBundleManager.AssetRequest<Texture> assetTexture = new AssetBundleManager.AssetRequest<Texture>() { bundleName = bundleID, assetName = assetID };
            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(assetTexture);

            if (assetTexture != null)
            {
                // Reached only when the bundle loaded; otherwise the image keeps its current
                // texture.
                previewImageObj.texture = (Texture)assetTexture.asset;
            }
        }
    }

    public virtual void SetSelection(bool isSelected)
    {
        selectionMarker.SetActive(isSelected);
    }

    public virtual void SetBuyIcon(bool setIcon)
    {
        if (_buyItemIcon)
        {
            _buyItemIcon.SetActive(setIcon);
        }
    }

    public virtual void SetNewFlag(bool isNew)
    {
        newFlag.SetActive(isNew);
    }

    public virtual void SetOwned(bool isOwned)
    {
        this.isOwned = isOwned;
        // The new flag shows only for unowned items with isNew set, and the buy icon is hidden
        // whether or not the item is owned.
        newFlag.SetActive(!isOwned && isNew);
        unownedObjs.SetActive(!isOwned);
        
        if (_buyItemIcon)
            _buyItemIcon.SetActive(false);

        TryGetItemCost(itemId, out var thisCurrencyType, out var thisItemCost);

        // The price is shown only for unowned items with a parseable cost; otherwise the text is
        // cleared.
        if (!isOwned && int.TryParse(thisItemCost, out int costInt))
        {
            var currencyKey = RainierUIUtility.GetIconAndNumberLocForCurrency(thisCurrencyType);
            costTxt.SetTextByIDFormat(currencyKey, costInt);
        }
        else
            costTxt.ClearText();

        //move the position of the image for this option in place if it's owned
        if (previewImageObj)
            previewImageObj.GetComponent<RectTransform>().SetAnchoredPosY(isOwned ? 0f : 40f);
    }

    public virtual void ButtonAction()
    {
        // Passes the grid index, not the item id, with true as the second argument.
        DCM.SelectItemByID(Index, true);
    }
}
