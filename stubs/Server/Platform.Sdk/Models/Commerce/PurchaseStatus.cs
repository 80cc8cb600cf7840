// Stand-in for the platform SDK commerce models: purchase states and code-card coupon results.
using RainierClientSDK.source.Outfitting;

namespace Platform.Sdk.Models.Commerce
{
    public enum PurchaseStatus
    {
        Unknown,
        SUCCESS,
        COMPLETE,
        Completed,
        Ok,
        FAILED,
        DECLINED,
        Declined,
        DENIED,
        RequestDenied,
        INTERRUPTED,
        PENDING_PURCHASER_ACTION,
        PENDING_RDC,
        PriceChanged,
        Reserved,
        UserNotOwner
    }

    public class CouponStatusData
    {
        public string couponCode;
        public string codeGroupName;
        public string localizedName;
        public string localizedError;
        public int redemptionLimit;
        public int totalAfterRedemption;
    }

    public class CouponRedeemData
    {
        public string couponCode;
        public ItemGrantInvoiceInfo invoice;
        public string localizedError;
    }
}
