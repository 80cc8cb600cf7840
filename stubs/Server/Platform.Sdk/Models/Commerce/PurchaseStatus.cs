// Stand-in for the platform SDK commerce models: purchase states and code-card coupon results.
using RainierClientSDK.source.Outfitting;

namespace Platform.Sdk.Models.Commerce
{
    // The callers' spellings of one outcome are aliases of one value, so a purchase answer reads the same in each of them.
    public enum PurchaseStatus
    {
        Unknown,
        SUCCESS,
        COMPLETE = SUCCESS,
        Completed = SUCCESS,
        Ok = SUCCESS,
        FAILED,
        DECLINED,
        Declined = DECLINED,
        DENIED = DECLINED,
        RequestDenied = DECLINED,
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
