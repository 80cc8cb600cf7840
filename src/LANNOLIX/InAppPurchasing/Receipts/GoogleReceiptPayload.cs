/*
 * Data holder for a Google receipt's package name, product id and purchase token, each defaulting
 * to an empty string.
 */
namespace LANNOLIX.InAppPurchasing.Receipts
{
	public class GoogleReceiptPayload
	{
		public string PackageName;
		public string ProductId;
		public string PurchaseToken;

		public GoogleReceiptPayload() {
		    PackageName = string.Empty;
		    ProductId = string.Empty;
		    PurchaseToken = string.Empty;
		}
	}
}
