// Stand-in for the shared logic library: a granted or offered item (type, ids and amount).
using System;

namespace SharedLogicUtils.source.DataTypes
{
    [Serializable]
    public struct ItemData
    {
        public enum ItemType
        {
            Item,
            Card, CARD = Card, CharacterCard, VanguardCard,
            Booster, BOOSTER = Booster, BB_NB_BOOSTER, FULL_RANDOM_MULTI_BOOSTER, Pack, Mystery,
            Deck, DECK = Deck, Recipe, BattleRecipe,
            DeckBox, DECKBOX = DeckBox, Coin, DECKCOIN, Sleeve, SLEEVE = Sleeve, CardSleeve, CardBack,
            DeckCosmeticBoxArt, DeckCosmeticBoxTrim, DeckCosmeticEmblem, DeckCosmeticSymbol, EMBLEM,
            DECK_CUSTOMIZATION_BOX, DECK_CUSTOMIZATION_COIN, DECK_CUSTOMIZATION_SLEEVE,
            Avatar, AVATAR_ITEM, ProfilePortrait, Board, PlayMat, Playmat, PlaymatItem,
            Currency, SoftCurrency, SOFT_CURRENCY = SoftCurrency, COINS, HardCurrency, HARD_CURRENCY = HardCurrency, Gem,
            TraderCurrency, TradeCurrency = TraderCurrency, LPR_CURRENCY, Credit, StandardCurrency, BattleCurrency, AetherAsh, REportCredits,
            XP, Key, DailyPuzzleCharge, DigitalItem, PatchEX, Cutscene
        }

        public ItemType itemType;
        public string clientId;
        public string serviceId;
        public string assetId;
        public string contentLocId;
        public int amount;

        public ItemData(ItemData other)
        {
            itemType = other.itemType;
            clientId = other.clientId;
            serviceId = other.serviceId;
            assetId = other.assetId;
            contentLocId = other.contentLocId;
            amount = other.amount;
        }
    }

    [Serializable]
    public struct ItemCost
    {
        public int soft;
        public int hard;
        public int trade;
        public string iap;
    }
}
