/*
 * Listens for the commerce service's in-app purchase fulfillment success and failure events and
 * passes each one on as a FulfillmentResponse through the base class's success or failure send
 * method. Initialize attaches both handlers after the base initializes, and Dispose detaches them
 * before the base disposes. Each handler must be attached once, because a second Initialize would
 * add duplicate handlers and every response would be sent twice. Each incoming response is
 * converted inside a queued main-thread action, which copies the product ID and maps the status
 * one-to-one.
 */
using System;
using LANNOLIX.InAppPurchasing.Fulfillment;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;

namespace Rainier.Commerce.InAppPurchasing.Fulfillment
{
	/// <summary>
    /// A version of `FulfillmentHandlerBase` that makes it easy to send
    /// results back using Rainier's commerce service.
    /// </summary>
	public abstract class CommerceFulfillmentHandlerBase : FulfillmentHandlerBase
	{

		public override void Initialize() 
        {
            base.Initialize();
            // These events are static members, so the subscription keeps this instance reachable
            // until Dispose removes it.
            RainierClientSDK.source.Commerce.Commerce.OnInAppPurchaseFulfillmentSuccess += HandleInAppPurchaseFulfillmentSuccess;
            RainierClientSDK.source.Commerce.Commerce.OnInAppPurchaseFulfillmentFailed += HandleInAppPurchaseFulfillmentFailed;
        }

		public override void Dispose()
        {
            RainierClientSDK.source.Commerce.Commerce.OnInAppPurchaseFulfillmentSuccess -= HandleInAppPurchaseFulfillmentSuccess;
            RainierClientSDK.source.Commerce.Commerce.OnInAppPurchaseFulfillmentFailed -= HandleInAppPurchaseFulfillmentFailed;
            // Handlers are removed before the base disposes, the reverse of the order in
            // Initialize.
            base.Dispose();
        }

        private void HandleInAppPurchaseFulfillmentSuccess(SharedLogicUtils.source.DataTypes.
                                                           InAppPurchaseFulfillmentResponse fulfillmentResponse)
        {
            // hard to say what threading Apple will call from, so just queue it to the
            // main thread no matter what.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                // The conversion runs inside the queued action. A status outside the four handled
                // values therefore throws there, on the main thread, and not in the code that
                // raised the event.
                SendFulfillmentSuccessEvent(CreateIAPFulfillmentResponse(fulfillmentResponse));
            });
        }

        private void HandleInAppPurchaseFulfillmentFailed(SharedLogicUtils.source.DataTypes.
                                                          InAppPurchaseFulfillmentResponse fulfillmentResponse)
        {
            // hard to say what threading Apple will call from, so just queue it to the
            // main thread no matter what.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
               SendFulfillmentFailedEvent(CreateIAPFulfillmentResponse(fulfillmentResponse));
            });
        }

        /// <summary>
        /// Maps a commerce response into the IAP response type. For example, a Fail response with
        /// productId "x" and an errorMessage gives ProductId "x", Status Fail and that message.
        /// Pending and Success keep an empty Message.
        /// </summary>
        private static FulfillmentResponse CreateIAPFulfillmentResponse(InAppPurchaseFulfillmentResponse inAppPurchaseFulfillmentResponse)
        {
            FulfillmentResponse response = new FulfillmentResponse();
            response.ProductId = inAppPurchaseFulfillmentResponse.productId;
            // Message starts empty and is overwritten only for Fail and Retry, which copy the
            // response's errorMessage.
            response.Message = string.Empty;

            switch (inAppPurchaseFulfillmentResponse.fulfillmentStatus)
            {
                case InAppPurchaseFulfillmentResponse.FulfillmentStatus.Pending:
                    response.Status = FulfillmentResponse.FulfillmentStatus.Pending;
                    break;
                case InAppPurchaseFulfillmentResponse.FulfillmentStatus.Success:
                    response.Status = FulfillmentResponse.FulfillmentStatus.Success;
                    break;
                case InAppPurchaseFulfillmentResponse.FulfillmentStatus.Fail:
                    response.Status = FulfillmentResponse.FulfillmentStatus.Fail;
                    response.Message = inAppPurchaseFulfillmentResponse.errorMessage;
                    break;
                case InAppPurchaseFulfillmentResponse.FulfillmentStatus.Retry:
                    response.Status = FulfillmentResponse.FulfillmentStatus.Retry;
                    response.Message = inAppPurchaseFulfillmentResponse.errorMessage;
                    break;
                default:
                    // Any other status value throws, naming the parameter in the exception.
                    throw new ArgumentOutOfRangeException("inAppPurchaseFulfillmentResponse");
            }

            return response;
        }
	}
}
