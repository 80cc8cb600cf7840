using System;
using LANNOLIX.InAppPurchasing.Fulfillment;
using System.Collections.Generic;
using RainierClientSDK.source.Commerce;
using System.Linq;
using SharedLogicUtils.source.DataTypes.Analytics;
using System.Collections.ObjectModel;
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

namespace Rainier.Commerce.InAppPurchasing.Fulfillment
{
	/// <summary>
	/// An In App Purchasing fulfillment implementer that uses the Rainier Shop Commerce API to
	/// make custom fulfillment. This allows us to pass additional data to the API that could not 
	/// be passed through Apple, so that we can handle the fulfillment ourselves. 
	/// This also allows us to grant any arbitrary item via Shop Commerce, which may not be possible
	/// via the normal IAP fulfillment.
	/// </summary>
	public class NonValidatedFulfillmentHandler : CommerceFulfillmentHandlerBase
	{
		/// <summary>
		/// A function that converts _vm.PlatformSDK.Store product IDs_ into _shopOfferingIDs_. 
		/// This is what we get in the `FulfillmentRequestInfo.ProductId` parameter and will be passed
		/// to `InitiateIAPfulfillment`. If it is null, no conversion will be performed. In this case,
		/// using `shopOfferingIDToProductID` to generate a different sending mechanism from the incoming
		/// mechanism is likely the right call.
		/// 
		/// This is primarily for cases where there may be multiple IAP names referring to the same product.
		/// </summary>
		private Func<string, string> productIdToShopOfferingId;
		/// <summary>
		/// A function that converts shopOfferingIDs into `_vm.PlatformSDK.Store product ids_`. This is what we send
		/// with `LANNOLIX.InAppPurchasing.Fulfillment.FulfillmentHandlerBase.SendFulfillmentSuccessEvent`. If it is null,
		/// no conversion will be performed.
		/// 
		/// This is primarily for cases where there may be multiple IAP names referring to the same product.
		/// </summary>
		private Func<string, string> shopOfferingIdToProductId;

		/// <summary>
		/// Either converter may be null, in which case IDs pass through unchanged.
		/// </summary>
		public NonValidatedFulfillmentHandler(Func<string, string> productIdToShopOfferingId, Func<string, string> shopOfferingIdToProductId) 
        {
            this.productIdToShopOfferingId = productIdToShopOfferingId;
            this.shopOfferingIdToProductId = shopOfferingIdToProductId;
        }

		public override void InitiateIAPFulfillment(FulfillmentRequestInfo fulfillmentRequestInfo) 
        {
            // Fire-and-forget: the async void call returns at once and the result comes later
            // through events.
            InitiateIAPFulfillmentAsync(fulfillmentRequestInfo);
        }

		public override void Initialize() 
        {
            base.Initialize();
            RainierClientSDK.source.Commerce.Commerce.OnPurchaseSuccess += HandleCommercePurchaseSuccess;
        }

		public override void Dispose()
		{
            // Cleared before unsubscribing, so an event arriving in between sends IDs unconverted.
            productIdToShopOfferingId = null;
            shopOfferingIdToProductId = null;
            RainierClientSDK.source.Commerce.Commerce.OnPurchaseSuccess -= HandleCommercePurchaseSuccess;
			base.Dispose();
		}

        private async void InitiateIAPFulfillmentAsync(FulfillmentRequestInfo fulfillmentRequestInfo) 
        {
            // Convert products into shopOfferingID if needed.
            string shopOfferingID = productIdToShopOfferingId != null ? productIdToShopOfferingId(fulfillmentRequestInfo.ProductId) : fulfillmentRequestInfo.ProductId;
            // Buy the purchase through shop commerce, so that the server knows about the purchase
            await RainierClientSDK.source.Commerce.Commerce.PurchaseAsync(new Dictionary<string, int>() { { shopOfferingID, 1 } }, (ActionGroupType)fulfillmentRequestInfo.ActionGroupType, errorResponse =>
            {
                FulfillmentResponse response = new FulfillmentResponse
                {
                    ProductId = fulfillmentRequestInfo.ProductId,
                    Status = FulfillmentResponse.FulfillmentStatus.Retry,
                    Message = errorResponse.FirstError.message
                };

                // The error callback may run off the main thread, so the event is sent from the
                // Unity main thread.
                UnityMainThreadDispatcher.Instance().Enqueue(() => 
                {
                    SendFulfillmentFailedEvent(response);
                });
            });
        }
        
        private void HandleCommercePurchaseSuccess(ReadOnlyCollection<RainierShopOffering> offerings)
        {
            foreach (RainierShopOffering offering in offerings)
            {
                // Only real currency offerings are fulfilled through IAP
				if (offering.PriceEntry.FirstOrDefault().Key == CurrencyType.real_money) 
                {
                    // Convert shopOfferingIDs into products as IAP will expect if needed.
                    string productId = shopOfferingIdToProductId != null ? shopOfferingIdToProductId(offering.shopOfferingId) : offering.shopOfferingId;
                    // Sent on the calling thread, unlike the failure path.
                    SendFulfillmentSuccessEvent(new FulfillmentResponse 
                    {
                        ProductId = productId,
                        Status = FulfillmentResponse.FulfillmentStatus.Success
                    });
                }
            }
        }
	}
}
