// Stand-in for the studio's client-commerce service contracts: the purchase states a shop purchase answers with.
namespace com.daldedor.studio.contracts.client_commerce
{
    public enum PurchaseStatus
    {
        Unknown,
        INSUFFICIENT_FUNDS
    }
}
