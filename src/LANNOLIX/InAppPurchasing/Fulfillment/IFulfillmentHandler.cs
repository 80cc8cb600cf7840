/*
 * Starts fulfillment from a FulfillmentRequestInfo without returning anything; the outcome arrives
 * only through the success or failure event, each carrying a FulfillmentResponse.
 */
using System;

namespace LANNOLIX.InAppPurchasing.Fulfillment
{
    public interface IFulfillmentHandler
    {
        void InitiateIAPFulfillment(FulfillmentRequestInfo fulfillmentRequestInfo);
        event Action<FulfillmentResponse> OnFulfillmentSuccess;
        event Action<FulfillmentResponse> OnFulfillmentFailed;
    }
}
