using System;
using System.Collections.Generic;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Commerce;
using System.Collections;
using System.Collections.ObjectModel;
using LANNOLIX.InAppPurchasing;
using LANNOLIX.InAppPurchasing.Fulfillment;
using UnityEngine;

/// <summary>
/// Maps shop offerings to in-app purchase product ids and turns completed purchases into item lists
/// for listeners.
/// </summary>
public class CommerceManager : ManagerSingleton<CommerceManager> {
	public Action<List<ItemData>> OnPurchaseSuccess;

	//Init
	IInAppPurchasing IAPHandler;
	FulfillmentHandlerBase FulfillmentHandler;

	[SerializeField] string[] consumableIAPs;

	public override List<Type> Dependencies {
		get { return new List<Type>() { typeof(NetworkManager), typeof(ItemSetDatabaseManager) }; }
	}

	public IInAppPurchasing InAppPurchasing => IAPHandler;

	/// <summary>
	///  Determines whether a given ShopOffering is an In-App Purchase.
	/// </summary>
	/// <param name="shopOfferingId">ShopOffering identifier</param>
	/// <returns>True if the ShopOffering is an in-app purchase, false if not.</returns>
	public bool RequiresInAppPurchase(string shopOfferingId) {
		if (!Commerce.TryGetCachedShopOffering(shopOfferingId, out RainierShopOffering offering)) {
			return false;
		}

		return RequiresInAppPurchase(offering);
	}

	/// <summary>
	///  Determines whether a given ShopOffering is an In-App Purchase.
	/// </summary>
	/// <param name="shopOffering">The ShopOffering to query.</param>
	/// <returns>True if the ShopOffering is an in-app purchase, false if not.</returns>
	public bool RequiresInAppPurchase(RainierShopOffering shopOffering) {
		// An offering counts as an in-app purchase exactly when one of its prices is in the
		// premium currency.
		if (shopOffering.PriceEntry != null) {
			foreach (KeyValuePair<CurrencyType, string> kvp in shopOffering.PriceEntry) {
				if (kvp.Key == CurrencyType.premium) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the ProductID corresponding to a ShopOffering identifier.
	/// </summary>
	/// <param name="shopOfferingId">ShopOffering identifier</param>
	/// <param name="productId">[out] Output ProductID.</param>
	/// <returns>True if the ShopOffering is an in-app purchase and the productID exists, false otherwise.</returns>
	public bool GetInAppPurchaseProductId(string shopOfferingId, out string productId) {
		if (Commerce.TryGetCachedShopOffering(shopOfferingId, out RainierShopOffering offering)) {
			return GetInAppPurchaseProductId(offering, out productId);
		}

		productId = string.Empty;
		return false;
	}

	/// <summary>
	/// Gets the ProductID corresponding to a ShopOffering.
	/// </summary>
	/// <param name="shopOffering">ShopOffering to convert.</param>
	/// <param name="productId">[out] Output ProductID.</param>
	/// <returns>True if the ShopOffering is an in-app purchase and the productID exists, false otherwise.</returns>
	public bool GetInAppPurchaseProductId(RainierShopOffering shopOffering, out string productId) {
		if (RequiresInAppPurchase(shopOffering)) {
			// The product id is the offering id itself, so the reverse lookup below is an
			// identity.
			productId = shopOffering.shopOfferingId;
			return true;
		}

		productId = string.Empty;
		return false;
	}

	/// <summary>
	/// Gets the ShopOfferingId corresponding to a ProductID.
	/// </summary>
	/// <param name="productId">ProductID</param>
	/// <param name="shopOfferingId">[out] Output ShopOfferingId.</param>
	/// <returns>True, as all product ids will be the shopOfferingID</returns>
	public bool GetShopOfferingIdFromInAppPurchaseProductId(string productId, out string shopOfferingId) {
		shopOfferingId = productId;
		return true;
	}

	protected override IEnumerator Initialize() {

		// Paired with the unsubscribe in OnDestroy so a destroyed manager gets no purchase
		// callbacks.
		Commerce.OnPurchaseSuccess += HandleCommercePurchaseSuccess;

		InitializeInAppPurchasing();
		yield return null;
	}

	/// <summary>
	/// A null handler is kept as the fallback so later calls through InAppPurchasing never hit
	/// null.
	/// </summary>
	private void InitializeInAppPurchasing() {
		// Initialize a null IAP handler if no IAP handler has been created by a subclass of CommerceManager
		if (IAPHandler == null) {
			IAPHandler = new NullInAppPurchasing();
		}

		if (FulfillmentHandler != null) {
			FulfillmentHandler.Initialize();
		}

		IAPHandler.InitializePurchasing(consumableIAPs, FulfillmentHandler);
	}

	public override void CleanUp() {
		base.CleanUp();
	}

	protected override void OnDestroy() {
		Commerce.OnPurchaseSuccess -= HandleCommercePurchaseSuccess;

		// Dispose the IAP handler if it is disposable
		if (IAPHandler is IDisposable disposable) {
			disposable.Dispose();
		}

		if (FulfillmentHandler != null) {
			FulfillmentHandler.Dispose();
		}

		base.OnDestroy();
	}

	/// <summary>
	/// This list is reused and cleared on every purchase, so listeners must copy it if they keep
	/// the items.
	/// </summary>
	private readonly List<ItemData> _itemData = new List<ItemData>(); // to be used as temporary storage

	private void HandleCommercePurchaseSuccess(ReadOnlyCollection<RainierShopOffering> offerings) {

		_itemData.Clear();

		// find ItemSet if there is one
		foreach (RainierShopOffering shopOf in offerings) {
			ItemSet itemSet;
			// A matching item set replaces the offering's own item entries rather than being added
			// to them.
			if (ItemSetDatabaseManager.instance.ItemSets.TryGetValue(shopOf.shopOfferingId, out itemSet)) {
				_itemData.AddRange(itemSet.itemSet);
			} else // just add like normal
			  {
				foreach (KeyValuePair<String, int> shopItem in shopOf.Entry.items) {
					// Each item entry becomes one item keyed by the entry name, with the entry
					// value as its amount.
					ItemData newData = new ItemData() {
						itemType = ItemData.ItemType.Item,
						clientId = shopOf.shopOfferingId,
						assetId = shopOf.shopOfferingId,
						serviceId = shopItem.Key,
						amount = shopItem.Value,
						contentLocId = shopOf.name
					};

					_itemData.Add(newData);
				}
			}
		}

		// send data to anywhere listening
		OnPurchaseSuccess?.Invoke(_itemData);
	}
}
