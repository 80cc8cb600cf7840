using System.Collections.Generic;
using LANNOLIX.InAppPurchasing;
using LANNOLIX.InAppPurchasing.Fulfillment;
using Rainier.Commerce.InAppPurchasing.Fulfillment;
using SharedLogicUtils.source.DataTypes;
using StandInServer;
using UnityEngine;
using Xunit;
using Status = LANNOLIX.InAppPurchasing.Fulfillment.FulfillmentResponse.FulfillmentStatus;
using Result = LANNOLIX.InAppPurchasing.MockInAppPurchasing.PurchaseController.PurchaseResult;

namespace Game.Tests
{
    public class PurchasingTests : EngineTest
    {
        /// <summary>
        /// Records each store event as "&lt;event&gt; &lt;product&gt;" in arrival order;
        /// PurchaseDelay 2 makes outcomes arrive frames after the call.
        /// </summary>
        private static MockInAppPurchasing Store(IFulfillmentHandler handler, List<string> events, params string[] products)
        {
            var store = new MockInAppPurchasing();
            store.OnPurchaseSuccess += id => events.Add("bought " + id);
            store.OnPurchaseCanceled += id => events.Add("canceled " + id);
            store.OnPurchaseFailed += id => events.Add("failed " + id);
            store.OnFulfillmentSuccess += id => events.Add("fulfilled " + id);
            store.OnFulfillmentFailed += id => events.Add("not fulfilled " + id);
            Assert.True(store.InitializePurchasing(products, handler));
            store.Controller.PurchaseDelay = 2;
            return store;
        }

        // A store purchase is fulfilled through shop commerce; the server grants it only once it is paid.
        [Fact]
        public void StorePurchaseIsFulfilledThroughCommerceOnlyWhenPaid()
        {
            var server = LocalServer.Instance;
            // Priced at 0.99 real money and granting 100 Hard currency, under the same id as the
            // store product.
            server.ShopOfferings["gems_100"] = new RainierShopOffering
            {
                shopOfferingId = "gems_100",
                PriceEntry = { [CurrencyType.real_money] = "0.99" },
                Entry = { currencies = { [CurrencyType.Hard] = 100 } }
            };
            var events = new List<string>();
            var handler = new NonValidatedFulfillmentHandler(null, null);
            handler.Initialize();
            var store = Store(handler, events, "gems_100");
            try
            {
                Assert.True(store.InitiatePurchase("gems_100"));
                Engine.RunFrames(5);
                // Unpaid, the store purchase succeeds but fulfillment fails: the product stays
                // pending and no currency is granted.
                Assert.Equal(new[] { "bought gems_100", "not fulfilled gems_100" }, events);
                Assert.True(store.IsPendingFulfillment("gems_100"));
                Assert.Equal(0, server.Currencies[CurrencyType.Hard]);

                server.StorePurchasesPaid = true;
                // A product still pending can be bought again; once paid, that purchase is
                // fulfilled and clears it.
                store.InitiatePurchase("gems_100");
                Engine.RunFrames(5);
                Assert.Equal(new[] { "bought gems_100", "not fulfilled gems_100", "bought gems_100", "fulfilled gems_100" }, events);
                Assert.False(store.IsPendingFulfillment("gems_100"));
                Assert.Equal(100, server.Currencies[CurrencyType.Hard]);
            }
            finally
            {
                // Disposed in finally so both are released even when an assertion throws.
                store.Dispose();
                handler.Dispose();
            }
        }

        [Fact]
        public void MockStoreReportsForcedOutcomesOnALaterFrameAndOnlyForKnownProducts()
        {
            var events = new List<string>();
            var store = Store(null, events, "p");
            // A second initialization is refused and adds no product, so "q" stays unknown.
            Assert.False(store.InitializePurchasing(new[] { "q" }, null));
            Assert.False(store.InitiatePurchase("q"));
            Assert.True(store.GetPurchasePrice("p", out string price));
            // The mock prices every known product at $0.01.
            Assert.Equal("$0.01", price);
            Assert.False(store.GetPurchasePrice("q", out price));

            store.InitiatePurchase("p");
            // Outcomes never arrive on the frame of the call.
            Assert.Empty(events);
            Engine.RunFrames(4);
            store.Controller.ForcedPurchaseResult = Result.Canceled;
            store.InitiatePurchase("p");
            Engine.RunFrames(4);
            store.Controller.ForcedPurchaseResult = Result.Failure;
            store.InitiatePurchase("p");
            Engine.RunFrames(4);

            // With no handler the default success is still reported as fulfilled; forced cancel
            // and failure give no fulfillment event.
            Assert.Equal(new[] { "bought p", "fulfilled p", "canceled p", "failed p" }, events);
            Assert.False(store.IsPendingFulfillment("p"));
        }

        [Fact]
        public void RetryFailureKeepsTheProductPendingOtherFailuresClearIt()
        {
            var events = new List<string>();
            var handler = new MockFulfillmentHandler();
            handler.Initialize();
            handler.Controller.FulfillmentDelay = 1;
            var store = Store(handler, events, "p");

            // Retry leaves the product pending, while Fail clears it.
            handler.Controller.ForcedFulfillmentStatus = Status.Retry;
            store.InitiatePurchase("p");
            Engine.RunFrames(6);
            Assert.True(store.IsPendingFulfillment("p"));

            handler.Controller.ForcedFulfillmentStatus = Status.Fail;
            store.InitiatePurchase("p");
            Engine.RunFrames(6);
            Assert.False(store.IsPendingFulfillment("p"));

            // An ignored request gives no fulfillment event at all, and the product stays pending.
            handler.Controller.IgnoreFulfillmentRequest = true;
            store.InitiatePurchase("p");
            Engine.RunFrames(6);
            Assert.True(store.IsPendingFulfillment("p"));
            Assert.Equal(new[] { "bought p", "not fulfilled p", "bought p", "not fulfilled p", "bought p" }, events);

            // Once disposed, the handler's success no longer reaches the store, so the product
            // stays pending.
            handler.Dispose();
            handler.Controller.IgnoreFulfillmentRequest = false;
            handler.Controller.ForcedFulfillmentStatus = Status.Success;
            handler.InitiateIAPFulfillment(new FulfillmentRequestInfo { ProductId = "p" });
            Engine.RunFrames(6);
            Assert.True(store.IsPendingFulfillment("p"));
        }

        [Fact]
        public void NullStoreOffersNothing()
        {
            var store = new NullInAppPurchasing();
            bool available = false;
            store.OnPurchasingAvailable += () => available = true;
            // The null store refuses initialization even with a handler and never raises
            // availability.
            Assert.False(store.InitializePurchasing(new[] { "p" }, new MockFulfillmentHandler()));
            Assert.False(store.IsPurchasingAvailable || available);
            Assert.False(store.InitiatePurchase("p"));
            Assert.False(store.IsAvailableForPurchase("p"));
            Assert.False(store.GetPurchasePrice("p", out string price));
            // The out price is an empty string, not null.
            Assert.Equal("", price);
        }
    }
}
