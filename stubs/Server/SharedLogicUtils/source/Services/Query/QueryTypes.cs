// Stand-in for the shared logic library: query-service request contexts and responses.
using System.Collections.Generic;
using MatchLogic;
using SharedLogicUtils.source.DataTypes;
using SharedSDKUtils;

namespace SharedLogicUtils.source.Services.Query.Contexts
{
    public class SignedAccountId
    {
        public string accountId;
    }

    public class FriendDirectMatchContext
    {
        public GameMode gameMode;
        public string deckID;
        public List<string> sets;
        public List<string> cardDatabaseConfigs;
        public string outfitID;
        public string cardDataVersion;
    }

    public class MatchmakingContext : FriendDirectMatchContext
    {
        public GameplayType gameplayType;
        public string lobbyCode;
        public uint currentSeason;
    }

    public class MatchCreated
    {
        public string matchId;
        public PlayerDetails[] players;
    }
}

namespace SharedLogicUtils.source.Services.Query.Responses
{
    public class RainierPurchaseShopOfferingsResponse
    {
        public string purchaseStatus;
        public string error;
        public string message;
        public Dictionary<CurrencyType, long> missingFunds = new Dictionary<CurrencyType, long>();
    }

    public class DustResult
    {
        public string clientId;
        public CurrencyType currencyType;
        public int currencyRewarded;
        public int currentOwned;
        public int maximumOwnedItems;
        public int howManyTurnedToDust;
    }

    public class InboxServiceResponse
    {
        public class ClaimResponseData
        {
            public List<ItemData> grantedItemData = new List<ItemData>();
        }

        public bool success;
        public List<ClaimResponseData> redeemedItemData = new List<ClaimResponseData>();
        public List<DeckInfo> grantedDecks = new List<DeckInfo>();
    }

    public class FTUEVersionResponse
    {
        public string ftueVersion;
        public int ftueCheckpoint;
    }
}
