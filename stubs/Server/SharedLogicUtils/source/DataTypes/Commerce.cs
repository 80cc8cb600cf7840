// Stand-in for the shared logic library: shop offerings, deck recipes and commerce responses.
using System;
using System.Collections.Generic;
using SharedLogicUtils.DataTypes;

namespace SharedLogicUtils.source.DataTypes
{
    public class RainierShopOffering
    {
        public class OfferingEntry
        {
            public Dictionary<string, int> items = new Dictionary<string, int>();
            public Dictionary<CurrencyType, long> currencies = new Dictionary<CurrencyType, long>();
        }

        public string shopOfferingId;
        public string name;
        public Dictionary<CurrencyType, string> PriceEntry = new Dictionary<CurrencyType, string>();
        public OfferingEntry Entry = new OfferingEntry();
    }

    // A value, as the game treats it (a default recipe has no cards).
    public struct DeckRecipe
    {
        public string id;
        public string featuredCardId;
        public string deckBoxId;
        public string sleeveId;
        public string coinId;
        public Dictionary<string, int> cards;
    }

    [Flags]
    public enum TierRewardType
    {
        None = 0,
        Free = 1,
        Paid = 2
    }

    public class PurchaseTierResponse
    {
        public bool success;
        public int currentXP;
    }

    public class InAppPurchaseFulfillmentResponse
    {
        public enum FulfillmentStatus
        {
            Success,
            Pending,
            Retry,
            Fail
        }

        public string productId;
        public FulfillmentStatus fulfillmentStatus;
        public string errorMessage;
    }

    public struct ARGBColor
    {
        public float a, r, g, b;

        public ARGBColor(float a, float r, float g, float b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    // What a customization item (not a card) is worth in dust, and how many copies are kept.
    public class DustValueType
    {
        public int dustValue;
        public int maxCards = 1;
    }
}
