/*
 * Defines the shared plumbing for fulfillment handlers. Subclasses implement
 * InitiateIAPFulfillment and report each outcome through the protected Send methods, which raise
 * the success or failure event only when something is subscribed. Initialize is an empty hook that
 * subclasses can override, and Dispose drops every subscriber.
 */
using System;

namespace LANNOLIX.InAppPurchasing.Fulfillment
{
	/// <summary>
	/// Base class for all fulfillment handlers
	/// </summary>
	public abstract class FulfillmentHandlerBase : IFulfillmentHandler, IDisposable
	{
		public event Action<FulfillmentResponse> OnFulfillmentSuccess;
		public event Action<FulfillmentResponse> OnFulfillmentFailed;

		public abstract void InitiateIAPFulfillment( FulfillmentRequestInfo fulfillmentRequestInfo );

		/// <summary>
		/// Drops every subscriber, so a handler that still finishes work after Dispose raises
		/// nothing.
		/// </summary>
		public virtual void Dispose()
		{
			OnFulfillmentSuccess = null;
			OnFulfillmentFailed = null;
		}

		public virtual void Initialize() { }

		protected void SendFulfillmentSuccessEvent( FulfillmentResponse fulfillmentResponse )
		{
			if( OnFulfillmentSuccess != null ) {
				OnFulfillmentSuccess( fulfillmentResponse );
			}
		}

		protected void SendFulfillmentFailedEvent( FulfillmentResponse fulfillmentResponse )
		{
			if( OnFulfillmentFailed != null ) {
				OnFulfillmentFailed( fulfillmentResponse );
			}
		}
	}
}
