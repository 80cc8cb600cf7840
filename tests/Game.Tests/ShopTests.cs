using System.Collections.Generic;
using LANNOLIX.Localization;
using LANNOLIX.UI.Screens.ShopScreen;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {
        // Job 24, at ShopPageUtils (ShopProductOverlay is not in the build): an unpaid store purchase is refused,
        // nothing is granted, and the refusal is shown as the purchase error.
        [Fact]
        public void UnpaidStorePurchaseIsRefusedAndShownAsPurchaseError()
        {
            var server = LocalServer.Instance;
            server.ShopOfferings["gems_100"] = new RainierShopOffering
            {
                shopOfferingId = "gems_100",
                PriceEntry = { [CurrencyType.premium] = "0.99" },
                Entry = { currencies = { [CurrencyType.Hard] = 100 } }
            };

            var response = Commerce.PurchaseAsync(new Dictionary<string, int> { ["gems_100"] = 1 }, ActionGroupType.Shop, null).Result;
            ShopPageUtils.GetShopPageErrorText(response, out string locId, out string arg, out string action);

            Assert.Equal(0, server.Currencies[CurrencyType.Hard]);
            Assert.Equal("purchase_error", locId);
            Assert.Equal("", arg);
            Assert.Equal("", action);
        }

        [Fact]
        public void InsufficientFundsListsEachMissingCurrencyWithItsHint()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["currency_coins"] = "Coins", ["currency_value_separator"] = "{1} {0}", ["buy_more_coins"] = "Win more coins"
            });
            var response = new RainierPurchaseShopOfferingsResponse
            {
                purchaseStatus = "INSUFFICIENT_FUNDS",
                missingFunds = { [CurrencyType.COINS] = 250, [CurrencyType.IAP_CURRENCY] = 5 }
            };

            ShopPageUtils.GetShopPageErrorText(response, out string locId, out string arg, out string action);

            Assert.Equal("shop_insufficient_funds", locId);
            Assert.Equal("250 Coins\n$5\n", arg.Replace("\r", ""));
            Assert.Equal("Win more coins\n", action.Replace("\r", ""));
        }

        // Job 27, at CardCodeValidator (ShopPageCodeCardScreen is not in the build): typed characters are filtered
        // as the code field does, then the code is validated before it is redeemed.
        [Fact]
        public void TypedCodeIsFilteredThenValidated()
        {
            string text = "";
            foreach (char c in "ab1-c d2!x")
            {
                char kept = CardCodeValidator.OnCodeInputFieldValidate(text, text.Length, c);
                if (kept != '\0') text += kept;
            }

            Assert.Equal("AB1-CD2X", text);
            Assert.True(new CardCodeValidator().Validate(text, out var result, out string pretty));
            Assert.Equal(CardCodeValidator.ValidationResult.Valid, result);
            Assert.Equal(text, pretty);
        }
    }
}
