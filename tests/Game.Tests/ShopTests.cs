using System.Collections.Generic;
using LANNOLIX.Localization;
using LANNOLIX.UI.Screens.ShopScreen;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using StandInServer;
using UnityEngine;
using Newtonsoft.Json;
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

        [Fact]
        public void OnlyOfferingsPricedInPremiumCurrencyGoThroughTheStore()
        {
            var server = LocalServer.Instance;
            server.ShopOfferings["gems"] = new RainierShopOffering { shopOfferingId = "gems", PriceEntry = { [CurrencyType.premium] = "0.99" } };
            server.ShopOfferings["pack"] = new RainierShopOffering { shopOfferingId = "pack", PriceEntry = { [CurrencyType.Soft] = "100" } };
            var commerce = new GameObject("Commerce").AddComponent<CommerceManager>();

            Assert.True(commerce.RequiresInAppPurchase("gems"));
            Assert.True(commerce.GetInAppPurchaseProductId("gems", out string product));
            Assert.Equal("gems", product);
            Assert.True(commerce.GetShopOfferingIdFromInAppPurchaseProductId(product, out string offering));
            Assert.Equal("gems", offering);

            Assert.False(commerce.RequiresInAppPurchase("pack"));
            Assert.False(commerce.GetInAppPurchaseProductId("pack", out product));
            Assert.Equal("", product);
            Assert.False(commerce.RequiresInAppPurchase("unknown"));
            Assert.False(commerce.GetInAppPurchaseProductId("unknown", out product));
        }

        [Fact]
        public void FeaturedPageJsonFillsCollectionsByPositionAndSkipsMissingOnes()
        {
            const string json = @"{
                pageData: { titleLocId: 'shop_featured', color: 'FF000080', collections: [
                    { keyName: 'pass', friendlyName: 'Pass', titleLocId: 'pass_title', descLocId: 'pass_desc' },
                    { keyName: 'featured', titleLocId: 'featured_title' },
                    { keyName: 'specials' } ] },
                pass: { products: [ { itemSetId: 'pass_1', gridCellWidth: 2 } ] },
                featured: { products: [ { itemSetId: 'bundle_1', gridCellWidth: 0 }, { } ] }
            }";

            var page = JsonConvert.DeserializeObject<ShopPageFeaturedData>(json, new ShopPageSerialization_Featured());

            Assert.Equal("shop_featured", page.titleLocID);
            Assert.Equal(new Color(1f, 0f, 0f, 128f / 255f), page.color);
            Assert.Equal(("Pass", "pass_title", "pass_desc"), (page.challengePass.friendlyName, page.challengePass.titleLocID, page.challengePass.descriptionLocID));
            Assert.Equal(("pass_1", 2), (page.challengePass.productDisplays[0].itemSet.itemSetId, page.challengePass.productDisplays[0].gridCellWidth));
            Assert.Equal(2, page.featuredCollection.productDisplays.Length);
            Assert.Equal(("bundle_1", 1), (page.featuredCollection.productDisplays[0].itemSet.itemSetId, page.featuredCollection.productDisplays[0].gridCellWidth));
            Assert.Null(page.featuredCollection.productDisplays[1].itemSet.itemSetId);
            Assert.Null(page.specialsCollection);
        }
    }
}
