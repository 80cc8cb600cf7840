/*
 * In-app purchasing interface. It is initialized with consumable product ids and a fulfillment
 * handler. After that, purchases start by product id, and each outcome is raised as an event
 * carrying a string. Availability and pending fulfillment are queried per product.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.InAppPurchasing.Fulfillment;

namespace LANNOLIX.InAppPurchasing
{
    public interface IInAppPurchasing
    {
        bool IsPurchasingAvailable { get; }
        
        event Action OnPurchasingAvailable;
        event Action<string> OnPurchaseSuccess;
        event Action<string> OnPurchaseCanceled;
        event Action<string> OnPurchaseFailed;
        event Action<string> OnFulfillmentSuccess;
        event Action<string> OnFulfillmentFailed;
        
        bool InitializePurchasing(IEnumerable<string> consumableProductIds, IFulfillmentHandler fulfillmentHandler);
        bool InitiatePurchase(string productId);
    
        bool IsAvailableForPurchase(string productId);
        bool IsPendingFulfillment(string productId);
    
        /// <summary>
        /// The price comes back through the out string, and the bool says whether it was obtained.
        /// </summary>
        bool GetPurchasePrice(string productId, out string price);
    }
}
