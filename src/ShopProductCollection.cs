/*
 * Builds one shop section from a ShopProductCollectionData and fills its productHolder with pooled
 * ShopProductController tiles. Initialize stores the data, clears any earlier tiles and sets the
 * header, hiding the section when there is nothing to show. LoadProductGraphics then enables the
 * managed components, optionally orders the displays, and spawns a tile for each display that
 * passes IsValidProductDisplay. UnloadProductGraphics reverses this by despawning the tracked
 * tiles and disabling the components. During the first-time user flow, a coroutine waits for the
 * regular tiles and then appends one extra tile, which DestroyFtueProduct removes again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.UI.ServerData.Products;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ShopProductCollection : HUBGroupController
{
	private enum SortMode
	{
		DEFAULT,
		RELEASEDATE_OLD_TO_NEW,
		RELEASEDATE_NEW_TO_OLD
	}

	[Header("Products")]
	[SerializeField]
	private int productTemplateIndex;

	public Transform productHolder;

	[Header("Header")]
	[SerializeField]
	private Image headerImg;

	[SerializeField]
	private LocText titleText;

	[SerializeField]
	private LocText subtitleText;

	[Header("Optional")]
	public RectTransform optionalHeightReference;

	[FormerlySerializedAs("disableOnLeave")]
	[SerializeField]
	private MonoBehaviour[] managedComponents;

	[Header("Options")]
	public bool showProductAmounts;

	[SerializeField]
	private SortMode sortingMode;

	private List<ShopProductController> currentProducts = new List<ShopProductController>();

	private ShopProductController ftueProductController;

	protected ShopProductCollectionData data { get; private set; }

	private void Awake()
	{
		ClearTestProducts();
	}

	public void Initialize(Color color, ShopProductCollectionData data, string extraTitle = "")
	{
		Initialize();
		this.data = data;
		UnloadProductGraphics();
		if (data == null)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		if (data.productDisplays == null || data.productDisplays.Length == 0)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		if (headerImg != null)
		{
			headerImg.color = color;
		}
		if (titleText != null)
		{
			// An empty titleLocID falls back to friendlyName as the localization ID.
			string titleID = (string.IsNullOrEmpty(data.titleLocID) ? data.friendlyName : data.titleLocID);
			if (string.IsNullOrEmpty(extraTitle))
			{
				titleText.SetTextByID(titleID);
			}
			else
			{
				// The extra title is passed as the format argument of the title string rather than
				// replacing it.
				titleText.SetTextByIDFormat(titleID, extraTitle);
			}
		}
		if (subtitleText != null)
		{
			subtitleText.SetTextByID(data.descriptionLocID);
		}
	}

	public virtual void ClearTestProducts()
	{
		// Awake removes any children already placed under productHolder, so only tiles spawned at
		// runtime remain.
		foreach (Transform placeholder in productHolder)
		{
			UnityEngine.Object.Destroy(placeholder.gameObject);
		}
	}

	public void UpdateHeightFromReference()
	{
		if (optionalHeightReference != null)
		{
			// The layout is rebuilt first so that the reference's sizeDelta reflects its current
			// content before its height is copied.
			LayoutRebuilder.ForceRebuildLayoutImmediate(optionalHeightReference);
			UpdateHeightFromRect(optionalHeightReference);
		}
	}

	public virtual void LoadProductGraphics()
	{
		if (data == null || data.productDisplays == null || data.productDisplays.Length == 0)
		{
			base.gameObject.SetActive(value: false);
			UpdateHeightFromReference();
			return;
		}
		SetComponents(enabled: true);
		if (sortingMode == SortMode.RELEASEDATE_OLD_TO_NEW || sortingMode == SortMode.RELEASEDATE_NEW_TO_OLD)
		{
			// Both release-date modes sort in place using ProductDisplay's own comparison, which
			// reorders data.productDisplays for any later reader; only the iteration direction
			// below differs.
			Array.Sort(data.productDisplays);
		}
		bool anyProductCreated = false;
		for (int i = 0; i < data.productDisplays.Length; i++)
		{
			int displayIndex = i;
			if (sortingMode == SortMode.RELEASEDATE_NEW_TO_OLD)
			{
				// New-to-old walks the sorted array backwards; with 4 displays, i = 0 reads index
				// 3 and i = 3 reads index 0.
				displayIndex = data.productDisplays.Length - 1 - i;
			}
			ProductDisplay productDisplay = data.productDisplays[displayIndex];
			if (IsValidProductDisplay(productDisplay))
			{
				CreateProduct(productDisplay);
				anyProductCreated = true;
			}
		}
		// The section stays hidden when every display failed validation.
		base.gameObject.SetActive(anyProductCreated);
		UpdateHeightFromReference();
	}

	public virtual void UnloadProductGraphics()
	{
		foreach (ShopProductController currentProduct in currentProducts)
		{
			currentProduct.Destroy();
		}
		currentProducts.Clear();
		// The managed components remain disabled until the next LoadProductGraphics call.
		SetComponents(enabled: false);
	}

	private void OnDestroy()
	{
	}

	protected ShopProductController CreateProduct(ProductDisplay productData)
	{
		return CreateProduct(productData, productTemplateIndex, productHolder);
	}

	protected virtual ShopProductController CreateProduct(ProductDisplay productData, int productTemplateIndex, Transform productHolder)
	{
		// Tiles come from the shared shop product pool and are parented to the given holder.
		ShopProductController shopProductController = ManagerSingleton<ResourceManager>.instance.shopProductResources.SpawnPrefab<ShopProductController>(productTemplateIndex, productHolder);
		try
		{
			shopProductController.Initialize(productData, this);
			currentProducts.Add(shopProductController);
			return shopProductController;
		}
		catch (SystemException)
		{
			// If Initialize throws, the spawned tile is still returned but is not added to
			// currentProducts, so GetProduct and UnloadProductGraphics do not see it.
			return shopProductController;
		}
	}

	public void UpdateHeightFromRect(RectTransform rect)
	{
		// Only the height is copied from the reference; this section's own width is kept.
		if (!(rectTransform == null))
		{
			Vector2 sizeDelta = rectTransform.sizeDelta;
			sizeDelta.y = rect.sizeDelta.y;
			rectTransform.sizeDelta = sizeDelta;
		}
	}

	public ShopProductController GetProduct(string id)
	{
		foreach (ShopProductController currentProduct in currentProducts)
		{
			// Returns the first match; tiles without an item set report "", so GetProduct("") can
			// match them.
			if (currentProduct.GetItemSetID() == id)
			{
				return currentProduct;
			}
		}
		return null;
	}

	public void CreateFtueProduct(string itemSetID)
	{
		if (ManagerSingleton<FTUEManager>.instance.runFTUE)
		{
			// The coroutine runs on the AnywhereCoroutine host rather than on this component.
			AnywhereCoroutine.Instance.StartCoroutine(WaitForOtherProducts(itemSetID));
		}
	}

	private IEnumerator WaitForOtherProducts(string itemSetID)
	{
		// Polls once per frame until at least one regular tile exists, so the extra tile is
		// appended after them.
		while (currentProducts.Count == 0)
		{
			yield return null;
		}
		// The item set is only checked for existence; the new display carries just its ID.
		if (ItemSetDatabaseManager.TryGetItemSet(itemSetID, out var itemSet))
		{
			ProductDisplay product = new ProductDisplay();
			product.itemSet = new ItemSetReference
			{
				itemSetId = itemSetID
			};
			// This tile bypasses IsValidProductDisplay, so it is created even without a cached
			// shop offering.
			ftueProductController = CreateProduct(product);
			UpdateHeightFromReference();
			HorizontalOrVerticalLayoutGroup layoutGroup = GetComponentInChildren<HorizontalOrVerticalLayoutGroup>();
			if (layoutGroup)
			{
				// Height control stays on while the extra tile exists and is switched off again in
				// DestroyFtueProduct.
				layoutGroup.childControlHeight = true;
			}
		}
	}

	public void DestroyFtueProduct()
	{
		if (ftueProductController)
		{
			ftueProductController.Destroy();
			// Removing the tile from the list keeps currentProducts from holding an instance that
			// has already been returned to the pool.
			currentProducts.Remove(ftueProductController);
			UpdateHeightFromReference();
			HorizontalOrVerticalLayoutGroup layoutGroup = GetComponentInChildren<HorizontalOrVerticalLayoutGroup>();
			if (layoutGroup)
			{
				layoutGroup.childControlHeight = false;
			}
			ftueProductController = null;
		}
	}

	protected bool IsValidProductDisplay(ProductDisplay productDisplay)
	{
		// A display needs a non-empty item set ID and a cached shop offering to be shown.
		if (productDisplay == null || productDisplay.itemSet == null || string.IsNullOrEmpty(productDisplay.itemSet.itemSetId))
		{
			return false;
		}
		if (!RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(productDisplay.itemSet.itemSetId, out var shopOffering))
		{
			return false;
		}
		// A display is rejected here only when the offering maps to an in-app purchase ID that the
		// store reports as unavailable; offerings without such an ID pass.
		if (ManagerSingleton<CommerceManager>.instance.GetInAppPurchaseProductId(shopOffering, out var iapProductId) && !ManagerSingleton<CommerceManager>.instance.InAppPurchasing.IsAvailableForPurchase(iapProductId))
		{
			return false;
		}
		return true;
	}

	protected void SetComponents(bool enabled)
	{
		// A null array is a no-op, and null entries inside it are skipped.
		if (managedComponents == null)
		{
			return;
		}
		foreach (MonoBehaviour managedComponent in managedComponents)
		{
			if (managedComponent != null)
			{
				managedComponent.enabled = enabled;
			}
		}
	}
}
