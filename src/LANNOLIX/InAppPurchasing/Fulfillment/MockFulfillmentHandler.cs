/*
 * Simulates fulfillment from a configurable Controller. InitiateIAPFulfillment either ignores the
 * request or builds a response carrying the forced status. It then waits FulfillmentDelay frames
 * through AnywhereCoroutine and raises the success event for Success and the failed event for
 * every other status. Initialize must run first, because Controller is null until then.
 */
using System;

using LANNOLIX.Commands;
using LANNOLIX.Coroutines;

namespace LANNOLIX.InAppPurchasing.Fulfillment
{
	/// <summary>
	/// Fulfillment handler for mock provider.
	/// </summary>
	public class MockFulfillmentHandler : FulfillmentHandlerBase, IDisposable
	{
		/// <summary>
		/// Knobs that tests can flip at runtime; each request reads them afresh.
		/// </summary>
		public class FulfillmentController
		{
			public bool IgnoreFulfillmentRequest;
			public FulfillmentResponse.FulfillmentStatus ForcedFulfillmentStatus = FulfillmentResponse.FulfillmentStatus.Success;
			/// <summary>
			/// With the default of 90, the event fires 90 frames after the request.
			/// </summary>
			public int FulfillmentDelay = 90;
		}

		public FulfillmentController Controller { get; private set; }

		public override void Initialize() {
			Controller = new FulfillmentController();
		}
		
		public override void InitiateIAPFulfillment( FulfillmentRequestInfo fulfillmentRequestInfo ) {
			// An ignored request raises no event at all, so the caller's product stays pending
			// indefinitely.
			if( Controller.IgnoreFulfillmentRequest ) {
				return;
			}

			// The response keeps the forced status. Listeners can therefore tell Retry from Fail
			// even though both arrive on the failed event.
			FulfillmentResponse result = new FulfillmentResponse() {
				ProductId = fulfillmentRequestInfo.ProductId,
				Status = Controller.ForcedFulfillmentStatus,
				Message = "Fulfillment provided by 'Mock'"
			};

			switch( Controller.ForcedFulfillmentStatus ) {
				case FulfillmentResponse.FulfillmentStatus.Success: {
					AnywhereCoroutine.Instance.YieldForFrames( Controller.FulfillmentDelay, true )
					.ThenExecute( Command.Obtain<MockFulfillmentHandler, FulfillmentResponse>( this, result, (self, response) => {
						self.SendFulfillmentSuccessEvent( response );
					} ) );
					break;
				}

				// Pending, Fail and Retry all go out as failures. MockInAppPurchasing keeps a
				// product pending only when the status is Retry.
				case FulfillmentResponse.FulfillmentStatus.Pending:
				case FulfillmentResponse.FulfillmentStatus.Fail:
				case FulfillmentResponse.FulfillmentStatus.Retry:
				{
					AnywhereCoroutine.Instance.YieldForFrames( Controller.FulfillmentDelay, true )
					.ThenExecute( Command.Obtain<MockFulfillmentHandler, FulfillmentResponse>( this, result, ( self, response ) =>
					{
						self.SendFulfillmentFailedEvent( response );
					} ) );
					break;
				}
				
				default:
					throw new NotImplementedException();
			}
		}
	}
}
