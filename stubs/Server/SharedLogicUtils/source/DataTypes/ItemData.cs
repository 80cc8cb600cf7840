// Stand-in for the shared logic library: a granted or offered item (type, ids and amount).
using System;

namespace SharedLogicUtils.source.DataTypes
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            Item,
            Card, CARD, CharacterCard, VanguardCard,
            Booster, BOOSTER, BB_NB_BOOSTER, FULL_RANDOM_MULTI_BOOSTER, Pack, Mystery,
            Deck, DECK, Recipe, BattleRecipe,
            DeckBox, DECKBOX, Coin, DECKCOIN, Sleeve, SLEEVE, CardSleeve, CardBack,
            DeckCosmeticBoxArt, DeckCosmeticBoxTrim, DeckCosmeticEmblem, DeckCosmeticSymbol, EMBLEM,
            DECK_CUSTOMIZATION_BOX, DECK_CUSTOMIZATION_COIN, DECK_CUSTOMIZATION_SLEEVE,
            Avatar, AVATAR_ITEM, ProfilePortrait, Board, PlayMat, Playmat, PlaymatItem,
            Currency, SoftCurrency, SOFT_CURRENCY, COINS, HardCurrency, HARD_CURRENCY, Gem,
            TraderCurrency, TradeCurrency, LPR_CURRENCY, Credit, StandardCurrency, BattleCurrency, AetherAsh, REportCredits,
            XP, Key, DailyPuzzleCharge, DigitalItem, PatchEX, Cutscene
        }

        public ItemType itemType;
        public string clientId;
        public string serviceId;
        public string assetId;
        public string contentLocId;
        public int amount;

        public ItemData()
        {
        }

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
    public class ItemCost
    {
        public int soft;
        public int hard;
        public int trade;
        public string iap;
    }
}
