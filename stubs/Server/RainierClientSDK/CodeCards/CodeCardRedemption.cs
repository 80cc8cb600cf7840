// Stand-in for the game server's client SDK: code-card (coupon) checking and redemption; the StandInServer knows no valid codes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Platform.Sdk.Models;
using Platform.Sdk.Models.Commerce;
using RainierClientSDK.source.Outfitting;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.CodeCardRedemption;
using StandInServer;

namespace RainierClientSDK.source.CodeCardRedemption
{
    public static class CodeCardRedemption
    {
        public class ItemInfo
        {
            public enum Status
            {
                DONE,
                NOT_FOUND
            }

            public Status status;
            public ItemData itemData;
        }

        private static Dictionary<CurrencyType, long> currencyBeforeRedemption = new Dictionary<CurrencyType, long>();

        public static Task<VerifyResponse> VerifyCodeCards(VerifyCouponsRequest request)
        {
            var response = new VerifyResponse { status = Status.DONE, successResponse = new VerifyCouponsResult() };
            response.successResponse.couponResults.AddRange(request.couponCodes.Select(code => new CouponStatusData
            {
                couponCode = code,
                localizedError = "code not recognised"
            }));
            return Task.FromResult(response);
        }

        public static Task<RedeemResponse> RedeemCodeCards(RedeemCouponsRequest request, Action<ErrorResponse> onError)
        {
            currencyBeforeRedemption = new Dictionary<CurrencyType, long>(LocalServer.Instance.Currencies);
            var response = new RedeemResponse { status = Status.DONE, successResponse = new RedeemCouponsResult() };
            response.successResponse.redeemCouponResults.AddRange(request.couponCodes.Select(code => new CouponRedeemData
            {
                couponCode = code,
                localizedError = "code not recognised"
            }));
            return Task.FromResult(response);
        }

        public static ItemInfo TryGetItemDataFromGuid(string guid, int quantity, Action<SharedLogicUtils.DataTypes.ErrorResponse> onError)
        {
            return guid == null
                ? new ItemInfo { status = ItemInfo.Status.NOT_FOUND }
                : new ItemInfo { status = ItemInfo.Status.DONE, itemData = LocalServer.Instance.ItemDataFromId(guid, quantity) };
        }

        public static ItemInfo TryGetItemDataFromHiLo(long hi, long lo, int quantity, Action<SharedLogicUtils.DataTypes.ErrorResponse> onError)
        {
            return TryGetItemDataFromGuid(Query.QueryUtils.ItemAmountToGuid(hi, lo), quantity, onError);
        }

        public static ItemData GetCurrencyItemData(string currencyName, long quantity)
        {
            return LocalServer.Instance.CurrencyItemData(currencyName, quantity);
        }

        public static bool TryGetCurrencyDifferenceSinceRedemption(CurrencyType currency, out long before, out long after, out long change)
        {
            currencyBeforeRedemption.TryGetValue(currency, out before);
            bool known = LocalServer.Instance.Currencies.TryGetValue(currency, out after);
            change = after - before;
            return known;
        }
    }
}

namespace RainierClientSDK.source.Query
{
    public static class QueryUtils
    {
        public static string ItemAmountToGuid(long hi, long lo)
        {
            var bytes = BitConverter.GetBytes(hi).Concat(BitConverter.GetBytes(lo)).ToArray();
            return new Guid(bytes).ToString();
        }
    }
}
