namespace LANNOLIX.InAppPurchasing.Fulfillment
{
	/// <summary>
	/// The request info needed to perform fulfillment
	/// </summary>
	public class FulfillmentRequestInfo
	{
		/// <summary>
		/// The unique id the identifies the product being fulfilled
		/// </summary>
		public string ProductId;

		/// <summary>
		/// The platform receipt
		/// </summary>
		public string Receipt;

		/// <summary>
		/// The mock provider always sends 2 here.
		/// </summary>
		public int ActionGroupType;
	}
}
