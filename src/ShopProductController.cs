/*
 * Represents one shop tile for a single ProductDisplay. Initialize(ProductDisplay) looks up the
 * item set, runs the CustomInit hook, and then Initialize(ItemSet) loads the graphics and fills
 * the amount, title, description and price texts. Destroy releases the pooled graphics loader and
 * returns the tile to the shop pool. OnClick opens the product overlay for the stored display.
 */
using System.Linq;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;

public class ShopProductController : HUBGroupController
{
	public enum ProductGraphicsMode
	{
		AllProducts,
		FirstIcon
	}

	[Header("References")]
	public LocText titleText;

	public LocText amountText;

	public LocText descriptionTxt;

	public LocText costTxt;

	[Header("Variables")]
	public ProductGraphicsMode productGraphicsMode;

	[Header("All Products Resources")]
	[SerializeField]
	private Transform allProductsGraphicsHolder;

	private ItemSetGraphicsLoader graphicsLoader;

	protected ShopProductCollection collection;

	public ProductDisplay productDisplay { get; private set; }

	public void Initialize(ProductDisplay product, ShopProductCollection collection = null)
	{
		productDisplay = product;
		this.collection = collection;
		// The display and collection are stored before these checks, so GetItemSetID and OnClick
		// still work on a tile that returns early.
		if (product == null || product.itemSet == null || string.IsNullOrEmpty(product.itemSet.itemSetId))
		{
			return;
		}
		if (!ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(product.itemSet.itemSetId, out var itemSet))
		{
			return;
		}
		// CustomInit runs before any graphics or texts are set, so subclass setup is done by then.
		CustomInit(product, collection);
		Initialize(itemSet);
	}

	public void Initialize(ItemSet data)
	{
		LoadProductGraphics(data);
		if (amountText)
		{
			if (collection && collection.showProductAmounts)
			{
				// A set with 3 entries shows 3; a set with a single entry of amount 500 shows 500;
				// an empty set shows 0.
				int shownAmount = ((data.itemSet.Count != 1) ? data.itemSet.Count : data.itemSet[0].amount);
				amountText.gameObject.SetActive(value: true);
				// The outer branch has already checked showProductAmounts, so the formatted value
				// is always shownAmount.
				amountText.SetTextByIDFormat(amountText.startResourceId, (collection != null && collection.showProductAmounts) ? shownAmount.ToString() : "");
			}
			else
			{
				amountText.gameObject.SetActive(value: false);
			}
		}
		// The title is set only when no amount is displayed.
		bool amountShown = amountText && amountText.gameObject.activeSelf;
		if (titleText != null && !amountShown)
		{
			titleText.SetTextByID(data.itemSetId);
		}
		if (descriptionTxt != null)
		{
			descriptionTxt.SetTextByID(data.descriptionLocId);
		}
		try
		{
			// Without a cached offering, "MISSING" is formatted into costTxt's own starting
			// string.
			if (!RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(data.itemSetId, out var shopOffering))
			{
				if (costTxt != null)
				{
					costTxt.SetTextByIDFormat(costTxt.startResourceId, "MISSING");
				}
			}
			else if (ManagerSingleton<CommerceManager>.instance.RequiresInAppPurchase(shopOffering))
			{
				// In-app prices come from the store as a ready-made string and are shown
				// unformatted.
				ManagerSingleton<CommerceManager>.instance.GetInAppPurchaseProductId(shopOffering.shopOfferingId, out var iapProductID);
				ManagerSingleton<CommerceManager>.instance.InAppPurchasing.GetPurchasePrice(iapProductID, out var price);
				costTxt?.SetTextDirect(price);
			}
			else
			{
				var priceEntry = shopOffering.PriceEntry.FirstOrDefault();
				// A VECTOR price is skipped in favor of the second entry when another entry
				// exists; for example, with entries [VECTOR, X] the X price is used.
				if (priceEntry.Key == CurrencyType.VECTOR && shopOffering.PriceEntry.Count > 1)
				{
					priceEntry = shopOffering.PriceEntry.ElementAtOrDefault(1);
				}
				// A price value that does not parse as an integer shows "NO PRICE".
				if (int.TryParse(priceEntry.Value, out var priceValue))
				{
					string priceLocID = RainierUIUtility.GetIconAndNumberLocForCurrency(priceEntry.Key);
					costTxt?.SetTextByIDFormat(priceLocID, priceValue);
				}
				else
				{
					costTxt?.SetTextDirect("NO PRICE");
				}
			}
		}
		catch
		{
			// Any exception during the price lookup falls back to the same "MISSING" text.
			if (costTxt != null)
			{
				costTxt.SetTextByIDFormat(costTxt.startResourceId, "MISSING");
			}
		}
	}

	public virtual void Destroy()
	{
		// The graphics loader is released before the tile itself is despawned, so each goes back
		// to its own pool.
		Clear();
		ManagerSingleton<ResourceManager>.instance.shopProductResources.DespawnPrefabAndReturnToPool(base.transform);
	}

	public void Clear()
	{
		if (graphicsLoader != null)
		{
			graphicsLoader.Unload();
			// Clearing the reference makes the next load spawn a new loader.
			MonoSingleton<ItemSetGraphicTemplates>.instance.DespawnItemSetGraphicLoaderAndReturnToPool(graphicsLoader.transform);
			graphicsLoader = null;
		}
	}

	private void OnDestroy()
	{
	}

	protected virtual void CustomInit(ProductDisplay product, ShopProductCollection collection)
	{
	}

	private void LoadProductGraphics(ItemSet data)
	{
		// FirstIcon mode loads no graphics here.
		if (productGraphicsMode == ProductGraphicsMode.AllProducts)
		{
			LoadAllProductItems(data);
		}
	}

	private void LoadAllProductItems(ItemSet data)
	{
		// An existing loader is reused when the tile is initialized again and only re-initialized
		// with the new set.
		if (graphicsLoader == null)
		{
			graphicsLoader = MonoSingleton<ItemSetGraphicTemplates>.instance.SpawnItemSetGraphicLoader(data, allProductsGraphicsHolder);
		}
		if (graphicsLoader != null)
		{
			graphicsLoader.Initialize(data);
		}
	}

	public virtual void OnClick()
	{
		ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.productOverlay.Activate(productDisplay);
	}

	public string GetItemSetID()
	{
		// Returns "" when the display, its item set or its ID is missing.
		return productDisplay?.itemSet?.itemSetId ?? "";
	}
}
