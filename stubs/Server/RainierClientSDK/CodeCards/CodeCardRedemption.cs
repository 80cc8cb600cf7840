// Stand-in for the game server's client SDK: code-card (coupon) checking and redemption against the StandInServer's code table.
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

        // Each code is valid (no error, with its name), unknown, or already redeemed.
        public static Task<VerifyResponse> VerifyCodeCards(VerifyCouponsRequest request)
        {
            var server = LocalServer.Instance;
            var response = new VerifyResponse { status = Status.DONE, successResponse = new VerifyCouponsResult() };
            response.successResponse.couponResults.AddRange(request.couponCodes.Select(code =>
            {
                string error = server.CodeCardError(code);
                server.CodeCards.TryGetValue(LocalServer.NormalizeCode(code), out var card);
                return new CouponStatusData
                {
                    couponCode = code,
                    codeGroupName = error == null ? card.name : null,
                    localizedName = error == null ? card.name : null,
                    localizedError = error,
                    redemptionLimit = 1,
                    totalAfterRedemption = error == null ? 1 : 0
                };
            }));
            return Task.FromResult(response);
        }

        // Each redeemable code grants its contents once and answers with the invoice; the others answer their error.
        public static Task<RedeemResponse> RedeemCodeCards(RedeemCouponsRequest request, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            currencyBeforeRedemption = new Dictionary<CurrencyType, long>(server.Currencies);
            var response = new RedeemResponse { status = Status.DONE, successResponse = new RedeemCouponsResult() };
            foreach (string code in request.couponCodes)
            {
                string error = server.CodeCardError(code);
                var card = server.RedeemCodeCard(code);
                var data = new CouponRedeemData { couponCode = code, localizedError = error };
                if (card != null)
                {
                    data.invoice = new ItemGrantInvoiceInfo();
                    foreach (var item in card.items)
                    {
                        byte[] bytes = server.ItemGuid(item.Key).ToByteArray();
                        data.invoice.details.grantInventoryItems.Add(new ItemGrantInvoiceItem { hi = BitConverter.ToInt64(bytes, 0), lo = BitConverter.ToInt64(bytes, 8), quantity = item.Value });
                    }
                    foreach (var currency in card.currencies)
                    {
                        data.invoice.details.grantCurrency.Add(new ItemGrantInvoiceCurrency { name = currency.Key.ToString(), quantity = currency.Value });
                    }
                }
                response.successResponse.redeemCouponResults.Add(data);
            }
            return Task.FromResult(response);
        }

        public static ItemInfo TryGetItemDataFromGuid(string guid, int quantity, Action<SharedLogicUtils.DataTypes.ErrorResponse> onError)
        {
            return guid == null
                ? new ItemInfo { status = ItemInfo.Status.NOT_FOUND }
                : new ItemInfo { status = ItemInfo.Status.DONE, itemData = LocalServer.Instance.ItemDataFromId(LocalServer.Instance.ItemIdOfGuid(guid), quantity) };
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
