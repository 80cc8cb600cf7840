namespace LANNOLIX.InAppPurchasing.Fulfillment
{
	/// <summary>
	/// Contains the result of the fulfillment process.
	/// </summary>
	public class FulfillmentResponse
	{
		/// <summary>
		/// Only Success counts as fulfilled; the mock handler reports Pending, Fail and Retry
		/// through the failure event.
		/// </summary>
		public enum FulfillmentStatus
		{
			// not yet initiated
			Pending,

			// success
			Success,

			// failure - the purchase cannot be fulfilled,
			//			the further fulfillment is canceled
			Fail,

			// retry;
			// on lobby restart:
			//			user can retry the same fulfillment with the same parameters (i.e. handler will be
			// get the same arguments on retry
			Retry
		}

		public string ProductId;
		public FulfillmentStatus Status;
		public string Message;

	/// <summary>
	/// A new response starts as Pending with empty strings, not null.
	/// </summary>
	public FulfillmentResponse() {
	    ProductId = string.Empty;
	    Status = FulfillmentStatus.Pending;
	    Message = string.Empty;
	}
	}
}
