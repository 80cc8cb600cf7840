using System;
using System.Collections.Generic;

using LANNOLIX.InAppPurchasing.Fulfillment;

namespace LANNOLIX.InAppPurchasing
{
	/// <summary>
	/// Null provider of IAP.
	/// </summary>
	public class NullInAppPurchasing : IInAppPurchasing, IDisposable
	{
		/// <summary>
		/// Purchasing is never available, so every query returns false and no events are raised.
		/// </summary>
		public bool IsPurchasingAvailable
		{
			get { return false; }
		}

		public event Action OnPurchasingAvailable;
		public event Action<string> OnPurchaseSuccess;
		public event Action<string> OnPurchaseCanceled;
		public event Action<string> OnPurchaseFailed;

		public event Action<string> OnFulfillmentSuccess;
		public event Action<string> OnFulfillmentFailed;

		/// <summary>
		/// Initializes the purchasing system.
		/// </summary>
		/// <returns>True if the system was initialized</returns>
		/// <param name="consumableProductIds">The product IDs of the available consumable in-app purchases</param>
		/// <param name="fulfillmentHandler">Fulfillment handler is responsible for implementing the
		/// 	fulfillment of the purchased products. The fulfillment handler is also responsible, if necessary,
		/// 		for the persistence of data related to products awaiting fulfillment.</param>
		public bool InitializePurchasing(IEnumerable<string> consumableProductIds, IFulfillmentHandler fulfillmentHandler) {
			// Always refuses to initialize, and the handler is never subscribed.
			return false;
		}

		public bool InitiatePurchase( string productId ) {
			return false;
		}

		/// <summary>
		/// Determines whether the specified product is available for purchase.
		/// </summary>
		/// <returns><c>true</c> if the specified product is available for purchase; otherwise, <c>false</c>.</returns>
		/// <param name="productId">Product identifier.</param>
		public bool IsAvailableForPurchase( string productId ) {
			return false;
		}
		
		/// <summary>
		/// Checks if the specified product is pending fulfillment.
		/// </summary>
		public bool IsPendingFulfillment( string productId ) {
			return false;
		}
		
		/// <summary>
		/// Gets the purchase price for a product.
		/// </summary>
		public bool GetPurchasePrice( string productId, out string price ) {
			// The price is still assigned, as an out parameter requires.
			price = string.Empty;
			return false;
		}
		
		public void Dispose() {
			OnPurchasingAvailable = null;
			OnPurchaseSuccess = null;
			OnPurchaseCanceled = null;
			OnPurchaseFailed = null;
			OnFulfillmentSuccess = null;
			OnFulfillmentFailed = null;
		}
	}
}
