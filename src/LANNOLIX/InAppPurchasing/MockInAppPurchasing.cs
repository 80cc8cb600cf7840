/*
 * Simulates a store. InitializePurchasing records the product ids, subscribes to the fulfillment
 * handler and creates Controller, which is what makes purchasing available. InitiatePurchase
 * schedules the outcome that Controller forces, after PurchaseDelay frames. On success the product
 * joins the pending set and a fulfillment request goes to the handler; with no handler,
 * fulfillment succeeds at once. Handler responses remove the product from the pending set, except
 * for Retry. Dispose unsubscribes and releases the sets.
 */
using System;
using System.Collections.Generic;

using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.InAppPurchasing.Fulfillment;

namespace LANNOLIX.InAppPurchasing
{
	/// <summary>
	/// Simple/mock provider of IAP.
	/// </summary>
	public class MockInAppPurchasing : IInAppPurchasing, IDisposable
	{
		public class PurchaseController
		{
			public enum PurchaseResult
			{
				Success,
				Failure,
				Canceled
			}

			/// <summary>
			/// Starts as Success, because that is the enum's first value and the default.
			/// </summary>
			public PurchaseResult ForcedPurchaseResult;
			public int PurchaseDelay = 90;
		}

		public bool IsPurchasingAvailable
		{
			// Controller is assigned only by InitializePurchasing, so this is false before
			// initialization.
			get { return Controller != null; }
		}

		public PurchaseController Controller { get; private set; }

		public event Action OnPurchasingAvailable;
		public event Action<string> OnPurchaseSuccess;
		public event Action<string> OnPurchaseCanceled;
		public event Action<string> OnPurchaseFailed;

		public event Action<string> OnFulfillmentSuccess;
		public event Action<string> OnFulfillmentFailed;

		private HashSet<string> products = new HashSet<string>();
		private HashSet<string> productsPendingFulfillment = new HashSet<string>();

		private IFulfillmentHandler fulfillmentHandler;
		
		/// <summary>
		/// Initializes the purchasing system.
		/// </summary>
		/// <returns>True if the system was initialized</returns>
		/// <param name="consumableProductIds">The product IDs of the available consumable in-app purchases</param>
		/// <param name="fulfillmentHandler">Fulfillment handler is responsible for implementing the
		/// 	fulfillment of the purchased products. The fulfillment handler is also responsible, if necessary,
		/// 		for the persistence of data related to products awaiting fulfillment.</param>
		public bool InitializePurchasing(IEnumerable<string> consumableProductIds, IFulfillmentHandler fulfillmentHandler) {
			// A second initialization returns false and leaves the first product list and handler
			// in place.
			if( IsPurchasingAvailable ) {
				return false;
			}

			// Duplicate ids collapse into one entry of the set.
			foreach( var productId in consumableProductIds ) {
				products.Add( productId );
			}

			this.fulfillmentHandler = fulfillmentHandler;

			// A null handler is accepted. Purchases then complete fulfillment immediately at the
			// no-handler branch below.
			if( this.fulfillmentHandler != null ) {
				this.fulfillmentHandler.OnFulfillmentSuccess += HandleFulfillmentSuccess;
				this.fulfillmentHandler.OnFulfillmentFailed += HandleFulfillmentFailed;
			}

			// Controller is set after the handler is hooked, so listeners of OnPurchasingAvailable
			// already see IsPurchasingAvailable as true.
			Controller = new PurchaseController();
			if( OnPurchasingAvailable != null ) {
				OnPurchasingAvailable();
			}
			return true;
		}
		
		/// <summary>
		/// Initiates a purchase for an IAP product.
		/// </summary>
		public bool InitiatePurchase( string productId ) {
			// Unknown ids are rejected, and so is every id before initialization, when the set is
			// still empty. True only means an outcome was scheduled.
			if( !IsAvailableForPurchase( productId ) ) {
				return false;
			}

			switch( Controller.ForcedPurchaseResult ) {
				case PurchaseController.PurchaseResult.Success: {
					// With the default delay of 90, the success path runs 90 frames later and
					// receives the fixed receipt "MockReceipt".
					AnywhereCoroutine.Instance.YieldForFrames( Controller.PurchaseDelay, true )
						.ThenExecute( Command.Obtain<MockInAppPurchasing, string, string>( this, productId, "MockReceipt", ( self, purchasedProductId, receipt ) => {
						    if( self.OnPurchaseSuccess != null ) {
						        self.OnPurchaseSuccess( purchasedProductId );
						    }

						    // Two overlapping purchases of one id share a single pending entry, so
						    // the first fulfillment result clears it for both.
						    if( IsPendingFulfillment( productId ) == false ) {
						        self.productsPendingFulfillment.Add( purchasedProductId );
						    }

						    if( self.fulfillmentHandler != null ) {
						        var request = new FulfillmentRequestInfo {
						            ProductId = purchasedProductId,
						            Receipt = receipt,
						            ActionGroupType = 2
						        };
						        self.fulfillmentHandler.InitiateIAPFulfillment( request );
						    }
						    else {
						        // With no handler, a synthesized Success response clears the
						        // pending entry and raises OnFulfillmentSuccess in the same
						        // callback.
						        self.HandleFulfillmentSuccess( new FulfillmentResponse() { ProductId = productId, Status = FulfillmentResponse.FulfillmentStatus.Success } );
						    }
						} ) );
					break;
				}

				// Cancel and failure only raise their event; nothing is added to the pending set.
				case PurchaseController.PurchaseResult.Canceled: {
					AnywhereCoroutine.Instance.YieldForFrames( Controller.PurchaseDelay, true)
						.ThenExecute( Command.Obtain<MockInAppPurchasing, string>( this, productId, ( self, purchasedProductId ) => {
						    if( self.OnPurchaseCanceled != null ) {
						        self.OnPurchaseCanceled( purchasedProductId );
						    }
						} ) );
					break;
				}

				case PurchaseController.PurchaseResult.Failure: {
					AnywhereCoroutine.Instance.YieldForFrames( Controller.PurchaseDelay, true)
						.ThenExecute( Command.Obtain<MockInAppPurchasing, string>( this, productId, ( self, purchasedProductId ) => {
						    if( self.OnPurchaseFailed != null ) {
						        self.OnPurchaseFailed( purchasedProductId );
						    }
						} ) );
					break;
				}

				default:
					// Reached only by a value outside the three defined results.
					throw new System.NotImplementedException();
			}

			return true;
		}

		/// <summary>
		/// Determines whether the specified product is available for purchase.
		/// </summary>
		/// <returns><c>true</c> if the specified product is available for purchase; otherwise, <c>false</c>.</returns>
		/// <param name="productId">Product identifier.</param>
		public bool IsAvailableForPurchase( string productId ) {
			return products.Contains( productId );
		}
		
		/// <summary>
		/// Checks if the specified product is pending fulfillment.
		/// </summary>
		public bool IsPendingFulfillment( string productId ) {
			return productsPendingFulfillment.Contains( productId );
		}

		/// <summary>
		/// Gets the purchase price for a product.
		/// </summary>
		public bool GetPurchasePrice( string productId, out string price ) {
			// The out parameter is assigned before the check, so an unknown product yields false
			// with an empty price.
			price = string.Empty;
			if( IsAvailableForPurchase( productId ) ) {
				price = "$0.01"; // fake price
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Unsubscribes from the handler so its later responses no longer reach this instance. The
		/// handler itself is not disposed.
		/// </summary>
		public void Dispose() {
			OnPurchasingAvailable = null;
			OnPurchaseSuccess = null;
			OnPurchaseCanceled = null;
			OnPurchaseFailed = null;
			OnFulfillmentSuccess = null;
			OnFulfillmentFailed = null;

			if( fulfillmentHandler != null ) {
				fulfillmentHandler.OnFulfillmentSuccess -= HandleFulfillmentSuccess;
				fulfillmentHandler.OnFulfillmentFailed -= HandleFulfillmentFailed;
			}
			fulfillmentHandler = null;

			productsPendingFulfillment.Clear();
			productsPendingFulfillment = null;

			products.Clear();
			products = null;
		}

		/// <summary>
		/// Removing an id that is not pending does nothing, and subscribers receive only the
		/// product id.
		/// </summary>
		private void HandleFulfillmentSuccess( FulfillmentResponse fulfillmentResponse ) {
			productsPendingFulfillment.Remove( fulfillmentResponse.ProductId );

			if( OnFulfillmentSuccess != null ) {
				OnFulfillmentSuccess( fulfillmentResponse.ProductId );
			}
		}

		private void HandleFulfillmentFailed( FulfillmentResponse fulfillmentResponse ) {
			// For example, a Retry response for "gems" leaves IsPendingFulfillment("gems") true. A
			// Fail or Pending response removes the entry.
			if (fulfillmentResponse.Status != FulfillmentResponse.FulfillmentStatus.Retry)
			{
				productsPendingFulfillment.Remove(fulfillmentResponse.ProductId);
			}

			if( OnFulfillmentFailed != null ) {
				OnFulfillmentFailed( fulfillmentResponse.ProductId );
			}
		}
	}
}
