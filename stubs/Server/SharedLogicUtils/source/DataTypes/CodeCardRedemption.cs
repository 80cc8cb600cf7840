// Stand-in for the shared logic library: results of verifying and redeeming code cards.
using System.Collections.Generic;
using Status = Platform.Sdk.Models.Status;
using Platform.Sdk.Models.Commerce;
using SharedLogicUtils.DataTypes;

namespace SharedLogicUtils.source.DataTypes.CodeCardRedemption
{
    public class VerifyCouponsResult
    {
        public List<CouponStatusData> couponResults = new List<CouponStatusData>();
    }

    public class RedeemCouponsResult
    {
        public List<CouponRedeemData> redeemCouponResults = new List<CouponRedeemData>();
    }

    public class VerifyResponse
    {
        public enum Validation
        {
            Valid,
            Invalid,
            ServerError
        }

        public Status status;
        public VerifyCouponsResult successResponse;
        public ErrorResponse errorResponse;

        // A coupon the server reports without an error is valid.
        public Validation GetValidationStatus(CouponStatusData data) =>
            data == null ? Validation.ServerError : string.IsNullOrEmpty(data.localizedError) ? Validation.Valid : Validation.Invalid;
    }

    public class RedeemResponse
    {
        public Status status;
        public RedeemCouponsResult successResponse;
        public ErrorResponse errorResponse;
    }
}
