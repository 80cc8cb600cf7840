// Stand-in for the game server's client SDK: commerce (currencies, shop offerings, purchases) answered from the StandInServer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;

namespace RainierClientSDK.source.Commerce
{
    public static class Commerce
    {
        public static event Action<ReadOnlyDictionary<CurrencyType, long>> OnCurrencyUpdated;
        public static event Action<ReadOnlyCollection<RainierShopOffering>> OnPurchaseSuccess;
        // Raised for store (real-money) fulfilments; the stand-in's store never completes one on its own.
        public static event Action<InAppPurchaseFulfillmentResponse> OnInAppPurchaseFulfillmentSuccess;
        public static event Action<InAppPurchaseFulfillmentResponse> OnInAppPurchaseFulfillmentFailed;

        public static ReadOnlyDictionary<CurrencyType, long> GetCachedCurrency()
        {
            return new ReadOnlyDictionary<CurrencyType, long>(new Dictionary<CurrencyType, long>(LocalServer.Instance.Currencies));
        }

        public static Task<ReadOnlyDictionary<CurrencyType, long>> GetCurrencyAsync(Action<ErrorResponse> onError)
        {
            var currencies = GetCachedCurrency();
            OnCurrencyUpdated?.Invoke(currencies);
            return Task.FromResult(currencies);
        }

        public static bool TryGetCachedShopOffering(string shopOfferingId, out RainierShopOffering offering)
        {
            offering = null;
            return shopOfferingId != null && LocalServer.Instance.ShopOfferings.TryGetValue(shopOfferingId, out offering);
        }

        public static Task<RainierPurchaseShopOfferingsResponse> PurchaseAsync(Dictionary<string, int> purchases, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var response = LocalServer.Instance.Purchase(purchases, out var bought);
            if (bought.Count > 0)
            {
                OnPurchaseSuccess?.Invoke(new ReadOnlyCollection<RainierShopOffering>(bought));
                OnCurrencyUpdated?.Invoke(GetCachedCurrency());
            }
            else if (response.error != null)
                onError?.Invoke(new ErrorResponse(400, response.error + ": " + response.message));
            return Task.FromResult(response);
        }
    }
}
