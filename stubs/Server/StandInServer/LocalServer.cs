// Stand-in for the game server: one in-process object holding the local player's state in memory and answering the SDK facades.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Platform.Sdk.Models.Commerce;
using Platform.Sdk.Models.Inbox;
using Platform.Sdk.Models.Migration;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.Player;
using RainierClientSDK.source.Prestige;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using SharedLogicUtils.source.DataTypes.PlayerStats;
using SharedLogicUtils.source.Services.Query.Responses;
using SharedSDKUtils;
using UnityEngine;

namespace StandInServer
{
    public class CardRecord
    {
        public string id;
        public string name;
        public string category;
        public string typing;
        public string stage;
        public string weaknessType;
        public string resistanceType;
        public int hp;
        public int retreatCost;
        public int weaknessAmount;
        public int resistanceAmount;
        public List<string> formats = new List<string>();
        public string baseEvolution;
        public List<CardActionRecord> actions = new List<CardActionRecord>();
    }

    // An attack or effect printed on a card: its cost in the card data's letters ("LC") and its base damage.
    public class CardActionRecord
    {
        public string id;
        public string name;
        public string cost;
        public int damage;
    }

    public partial class LocalServer
    {
        private static LocalServer instance;

        public static LocalServer Instance => instance ?? (instance = new LocalServer());

        // Starts again from the starting state (tests).
        public static void Reset()
        {
            instance = new LocalServer();
        }

        // Store (real-money) purchases are answered unpaid unless a test sets this.
        public bool StorePurchasesPaid { get; set; }

        public string AccountId = "local-player";
        public string PlayerName = "LocalPlayer";
        public string AccessToken;
        // Where the game says the server is: recorded only, nothing connects to it.
        public string ServerAddress;
        public string CardDataBuildDate = "local";
        public TCGOMigrationStatus MigrationStatus = TCGOMigrationStatus.MIGRATION_COMPLETE;
        public IConfigLoader ConfigLoader;

        public readonly Dictionary<string, CardRecord> Cards = new Dictionary<string, CardRecord>();
        public readonly Dictionary<string, int> OwnedCards = new Dictionary<string, int>();
        public readonly Dictionary<string, DeckInfo> Decks = new Dictionary<string, DeckInfo>();
        public readonly Dictionary<string, DeckRecipe> DeckDefinitions = new Dictionary<string, DeckRecipe>();
        public readonly Dictionary<string, Outfit> Outfits = new Dictionary<string, Outfit>();
        public AvatarLookType CurrentLook = AvatarLookType.Male;
        public readonly Dictionary<string, int> OwnedOutfitItems = new Dictionary<string, int>();
        public readonly Dictionary<string, int> DeckCustomizations = new Dictionary<string, int>();
        public readonly Dictionary<string, int> Boosters = new Dictionary<string, int>();
        public readonly Dictionary<CurrencyType, long> Currencies = new Dictionary<CurrencyType, long>();
        /// <summary>Hard-currency price of the expansion pass (key: with plus); a pass with no price here can't be bought.</summary>
        public readonly Dictionary<bool, long> ExpansionPassHardCost = new Dictionary<bool, long>();
        public readonly Dictionary<string, RainierShopOffering> ShopOfferings = new Dictionary<string, RainierShopOffering>();
        public readonly PlayerProfileInfo Profile = new PlayerProfileInfo();
        public readonly FriendStore Friends = new FriendStore();
        public readonly List<InboxMessageInfo> InboxMessages = new List<InboxMessageInfo>();
        public readonly List<BaseQuestData> Quests = new List<BaseQuestData>();
        public readonly SeasonState Season = new SeasonState();
        public readonly PrestigeQuery.PrestigeInfo Prestige = new PrestigeQuery.PrestigeInfo();
        public readonly Dictionary<string, TrackedStats> Stats = new Dictionary<string, TrackedStats>();
        // No expansion challenge runs: the profile names none (an empty id, as a server sends it).
        public readonly ExpansionChallengeProfileData ExpansionProfile = new ExpansionChallengeProfileData { currentExpansionChallengeId = "" };
        public readonly List<string> ClaimedGifts = new List<string>();
        public readonly List<SharedLogicUtils.DataTypes.Consent.ConsentData> Consents = new List<SharedLogicUtils.DataTypes.Consent.ConsentData>();
        public readonly HashSet<string> ReadNews = new HashSet<string>();
        public readonly MatchStore Matches = new MatchStore();
        public int PendingMatchSoftCurrency;
        public const int CardsPerBooster = 6, CardsPerBattleBox = 23, CardCopyCap = 4, ItemCopyCap = 1, DustPerCopy = 1;
        public System.Random Random = new System.Random();

        private readonly Queue<Action> pending = new Queue<Action>();
        private ServerPump pump;

        public LocalServer()
        {
            ConfigLoader = new LocalConfigLoader(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "ServerConfig"), false);
            Currencies[CurrencyType.Soft] = 1000;
            Currencies[CurrencyType.Hard] = 0;
            Currencies[CurrencyType.Trader] = 0;
            LoadCards();
            // The starter deck comes in the red box (a shipped deck box, owned with it) and names no sleeve.
            var starter = new DeckInfo { id = "starter-deck", collectionID = "starter-deck", deckName = "Starter Deck", deckBox = "db_red_001", sleeve = "", coin = "coin_basic", valid = true };
            DeckCustomizations[starter.deckBox] = 1;
            var energies = Cards.Values.Where(c => c.category == "Energy").ToList();
            foreach (var card in Cards.Values.Where(c => c.category != "Energy"))
            {
                starter.cards[card.id] = 4;
            }
            for (int i = 0; energies.Count > 0 && starter.size < 60; i++)
            {
                var id = energies[i % energies.Count].id;
                starter.cards.TryGetValue(id, out int count);
                starter.cards[id] = count + 1;
            }
            foreach (var kvp in starter.cards)
            {
                OwnedCards[kvp.Key] = kvp.Value;
                ShopOfferings[kvp.Key] = new RainierShopOffering
                {
                    shopOfferingId = kvp.Key,
                    name = Cards[kvp.Key].name,
                    PriceEntry = { [CurrencyType.Trader] = "100" },
                    Entry = { items = { [kvp.Key] = 1 } }
                };
            }
            if (starter.cards.Count > 0)
            {
                Decks[starter.id] = starter;
                Profile.activeDeckIDs[MatchLogic.GameMode.Standard.ToString()] = starter.id;
            }
            foreach (AvatarLookType look in new[] { AvatarLookType.Male, AvatarLookType.Female })
            {
                string id = "outfit-" + look.ToString().ToLowerInvariant();
                Outfits[id] = new Outfit { id = id, collectionID = id, look = look };
            }
            LoadItemSetOfferings();
        }

        // The item sets of the shipped item-set databases (the shop's, the card set's and the outfits'): a set priced in soft or
        // hard currency is sold as a shop offering of that id (a currency item grants that currency); an unpriced one is
        // owned by every player from the start.
        private void LoadItemSetOfferings()
        {
            var sets = new[] { "item-set-database_0.0", "item-set-database-st1_0.0", "item-set-database-avatar_0.0" }
                .SelectMany(doc => ConfigLoader.GetCachedValue<Dictionary<string, JObject>>(doc, "itemsets", null) ?? new Dictionary<string, JObject>());
            foreach (var set in sets)
            {
                var contents = (set.Value["itemSet"] ?? new JArray()).ToLookup(item => (string)item["itemType"] == "Currency");
                var items = contents[false].ToDictionary(item => (string)item["serviceId"], item => (int?)item["amount"] ?? 1);
                var currencies = contents[true].ToDictionary(item => Enum.Parse<CurrencyType>((string)item["serviceId"], true), item => (long?)item["amount"] ?? 1);
                var offering = new RainierShopOffering { shopOfferingId = set.Key, name = (string)set.Value["nameLocId"], Entry = { items = items, currencies = currencies } };
                foreach (var (currency, key) in new[] { (CurrencyType.Soft, "soft"), (CurrencyType.Hard, "hard") })
                    if ((int?)set.Value["costs"]?[key] is int price && price > 0)
                        offering.PriceEntry[currency] = price.ToString();
                if (offering.PriceEntry.Count > 0)
                    ShopOfferings[set.Key] = offering;
                else
                    Grant(offering.Entry);
            }
        }

        private void LoadCards()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "CardDatabase", "cards.json");
            if (!File.Exists(path))
            {
                return;
            }
            var root = JObject.Parse(File.ReadAllText(path));
            foreach (var card in root["cards"] ?? new JArray())
            {
                var record = new CardRecord
                {
                    id = (string)card["cardId"],
                    name = (string)card["en Card Name"],
                    category = (string)card["category"],
                    typing = (string)card["cardTyping"],
                    stage = (string)card["cardStage"]?.FirstOrDefault(),
                    weaknessType = (string)card["weaknessType"],
                    resistanceType = (string)card["resistanceType"],
                    hp = (int?)card["hp"] ?? 0,
                    retreatCost = (int?)card["retreatCost"] ?? 0,
                    weaknessAmount = (int?)card["weaknessAmount"] ?? 0,
                    resistanceAmount = (int?)card["resistanceAmount"] ?? 0,
                    formats = card["cardFormat"]?.ToObject<List<string>>() ?? new List<string>(),
                    baseEvolution = (string)card["baseEvolution"]
                };
                if (record.id != null)
                {
                    Cards[record.id] = record;
                }
            }
            foreach (var action in root["actions"] ?? new JArray())
            {
                if (Cards.TryGetValue((string)action["cardId"] ?? "", out var owner))
                {
                    string damage = new string(((string)action["damage"] ?? "").TakeWhile(char.IsDigit).ToArray());
                    owner.actions.Add(new CardActionRecord { id = (string)action["actionId"], name = (string)action["name"], cost = (string)action["cost"] ?? "", damage = damage.Length > 0 ? int.Parse(damage) : 0 });
                }
            }
        }

        // Sign-in: any local player is accepted.
        public void SignIn(string accessToken, string persistentDataPath)
        {
            AccessToken = accessToken;
            InventoryService.Load();
        }

        // Runs an answer on a later frame, as a real server's reply would arrive.
        public void Later(Action action)
        {
            pending.Enqueue(action);
            if (pump == null)
            {
                var go = new GameObject("StandInServer");
                UnityEngine.Object.DontDestroyOnLoad(go);
                pump = go.AddComponent<ServerPump>();
            }
        }

        // Sends every answer that is due (the pump calls this each frame; tests may call it directly).
        public void RunPending()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++)
            {
                pending.Dequeue()();
            }
        }

        public string CardName(string cardId) => cardId != null && Cards.TryGetValue(cardId, out var card) ? card.name : cardId;

        public void AddItem(string itemId, int quantity)
        {
            // A deck customization (one of the shipped compendium's) is held with the deck customizations.
            var customizations = ConfigLoader.GetCachedValue<Dictionary<string, string>>("deck-customization-compendium_0.0", "compendium", null);
            var store = Cards.ContainsKey(itemId) ? OwnedCards : customizations != null && customizations.ContainsKey(itemId) ? DeckCustomizations : OwnedOutfitItems;
            store.TryGetValue(itemId, out int have);
            store[itemId] = have + quantity;
        }

        // Takes one held copy of an item (a booster, or an item a grant added); false when none is held.
        private bool TakeHeld(string itemId)
        {
            foreach (var store in new[] { Boosters, OwnedOutfitItems })
            {
                if (itemId != null && store.TryGetValue(itemId, out int count) && count > 0)
                {
                    if (count == 1)
                    {
                        store.Remove(itemId);
                    }
                    else
                    {
                        store[itemId] = count - 1;
                    }
                    return true;
                }
            }
            return false;
        }

        // Opens up to count held packs of one id: each is consumed and grants cardsEach cards drawn from the cards of its set; a pack id that names no card set opens none.
        public List<List<ItemData>> OpenPacks(string packId, int count, int cardsEach)
        {
            var opened = new List<List<ItemData>>();
            var pool = Cards.Values.Where(c => packId != null && packId.IndexOf(c.id.Split('_')[0], StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            for (int i = 0; i < count && pool.Count > 0 && TakeHeld(packId); i++)
            {
                var cards = new List<ItemData>();
                for (int j = 0; j < cardsEach; j++)
                {
                    string id = pool[Random.Next(pool.Count)].id;
                    AddItem(id, 1);
                    cards.Add(new ItemData { itemType = ItemData.ItemType.CARD, clientId = id, serviceId = id, amount = 1 });
                }
                opened.Add(cards);
            }
            return opened;
        }

        // Turns a held DECK item into a saved deck of its definition, granting the deck's cards and customizations; null when the item isn't held or its definition is unknown.
        public DeckInfo CreateDeckFromItem(string deckItemId)
        {
            if (deckItemId == null || !DeckDefinitions.TryGetValue(deckItemId, out var recipe) || !TakeHeld(deckItemId))
            {
                return null;
            }
            var deck = new DeckInfo { id = Guid.NewGuid().ToString(), deckDefinitionID = deckItemId, deckName = deckItemId, deckBox = recipe.deckBoxId, sleeve = recipe.sleeveId, coin = recipe.coinId, valid = true };
            deck.collectionID = deck.id;
            foreach (var card in recipe.cards)
            {
                deck.cards[card.Key] = card.Value;
                AddItem(card.Key, card.Value);
            }
            foreach (var id in new[] { recipe.deckBoxId, recipe.sleeveId, recipe.coinId }.Where(id => id != null))
            {
                DeckCustomizations.TryGetValue(id, out int have);
                DeckCustomizations[id] = have + 1;
            }
            Decks[deck.id] = deck;
            return deck;
        }

        // Turns the copies of each item beyond its cap (cards 4, energy cards none, other items 1) into trader currency and reports each item.
        public List<DustResult> DustExcess(List<string> itemIds)
        {
            var results = new List<DustResult>();
            foreach (var id in itemIds.Where(id => id != null).Distinct())
            {
                bool isCard = Cards.TryGetValue(id, out var card);
                int cap = !isCard ? ItemCopyCap : card.category == "Energy" ? -1 : CardCopyCap;
                var store = isCard ? OwnedCards : DeckCustomizations.ContainsKey(id) ? DeckCustomizations : OwnedOutfitItems;
                store.TryGetValue(id, out int owned);
                int extra = cap >= 0 && owned > cap ? owned - cap : 0;
                if (extra > 0)
                {
                    store[id] = cap;
                    Currencies.TryGetValue(CurrencyType.Trader, out long have);
                    Currencies[CurrencyType.Trader] = have + extra * DustPerCopy;
                }
                results.Add(new DustResult { clientId = id, currencyType = CurrencyType.Trader, currencyRewarded = extra * DustPerCopy, currentOwned = owned - extra, maximumOwnedItems = cap, howManyTurnedToDust = extra });
            }
            return results;
        }

        private static bool IsStoreOffering(RainierShopOffering offering)
        {
            return offering.PriceEntry.Count == 0 || offering.PriceEntry.ContainsKey(CurrencyType.Iap);
        }

        // Buys the offerings: priced in held currency they are paid from it; store (real-money) ones are only paid when StorePurchasesPaid.
        public RainierPurchaseShopOfferingsResponse Purchase(Dictionary<string, int> purchases, out List<RainierShopOffering> bought)
        {
            bought = new List<RainierShopOffering>();
            var response = new RainierPurchaseShopOfferingsResponse();
            var cost = new Dictionary<CurrencyType, long>();
            var offerings = new List<(RainierShopOffering offering, int count)>();
            foreach (var kvp in purchases)
            {
                if (!ShopOfferings.TryGetValue(kvp.Key, out var offering))
                {
                    response.purchaseStatus = nameof(PurchaseStatus.DENIED);
                    response.error = "unknown_offering";
                    response.message = "No shop offering " + kvp.Key;
                    return response;
                }
                if (IsStoreOffering(offering) && !StorePurchasesPaid)
                {
                    response.purchaseStatus = nameof(PurchaseStatus.DECLINED);
                    response.error = "not_paid";
                    response.message = "The store purchase was not paid";
                    return response;
                }
                foreach (var price in offering.PriceEntry.Where(p => p.Key != CurrencyType.Iap))
                {
                    cost.TryGetValue(price.Key, out long sum);
                    cost[price.Key] = sum + long.Parse(price.Value) * kvp.Value;
                }
                offerings.Add((offering, kvp.Value));
            }
            foreach (var price in cost)
            {
                Currencies.TryGetValue(price.Key, out long held);
                if (held < price.Value)
                {
                    response.missingFunds[price.Key] = price.Value - held;
                }
            }
            if (response.missingFunds.Count > 0)
            {
                response.purchaseStatus = nameof(com.daldedor.studio.contracts.client_commerce.PurchaseStatus.INSUFFICIENT_FUNDS);
                response.error = "insufficient_funds";
                response.message = "Not enough currency";
                return response;
            }
            foreach (var price in cost)
            {
                Currencies[price.Key] -= price.Value;
            }
            foreach (var (offering, count) in offerings)
            {
                for (int i = 0; i < count; i++)
                {
                    Grant(offering.Entry);
                    bought.Add(offering);
                }
            }
            response.purchaseStatus = nameof(PurchaseStatus.SUCCESS);
            return response;
        }

        private List<ItemData> Grant(RainierShopOffering.OfferingEntry entry)
        {
            var granted = new List<ItemData>();
            foreach (var item in entry.items)
            {
                AddItem(item.Key, item.Value);
                granted.Add(ItemDataFromId(item.Key, item.Value));
            }
            foreach (var currency in entry.currencies)
            {
                Currencies.TryGetValue(currency.Key, out long have);
                Currencies[currency.Key] = have + currency.Value;
                granted.Add(CurrencyItemData(currency.Key.ToString(), currency.Value));
            }
            return granted;
        }

        // Grants an item set the server knows (a shop offering's contents); an unknown set grants nothing.
        public List<ItemData> GrantItemSet(string itemSetId)
        {
            return itemSetId != null && ShopOfferings.TryGetValue(itemSetId, out var offering) ? Grant(offering.Entry) : new List<ItemData>();
        }

        public ItemData ItemDataFromId(string itemId, int quantity)
        {
            return new ItemData
            {
                itemType = Cards.ContainsKey(itemId) ? ItemData.ItemType.Card : ItemData.ItemType.Item,
                clientId = itemId,
                serviceId = itemId,
                amount = quantity
            };
        }

        public ItemData CurrencyItemData(string currencyName, long quantity)
        {
            Enum.TryParse(currencyName, true, out CurrencyType type);
            var itemType = type == CurrencyType.Hard ? ItemData.ItemType.HardCurrency : type == CurrencyType.Trader ? ItemData.ItemType.TraderCurrency : ItemData.ItemType.SoftCurrency;
            return new ItemData { itemType = itemType, clientId = currencyName, serviceId = currencyName, amount = (int)quantity };
        }

        public int ClaimPendingSoftCurrency()
        {
            int amount = PendingMatchSoftCurrency;
            PendingMatchSoftCurrency = 0;
            Currencies.TryGetValue(CurrencyType.Soft, out long have);
            Currencies[CurrencyType.Soft] = have + amount;
            return amount;
        }
    }

    public class SeasonState
    {
        public uint seasonIndex = 1;
        public uint exp;
        public uint highestExp;
        public uint previousMatchExpDelta;
        public uint seasonMatches;
        public readonly List<string> claimedPrizes = new List<string>();
        public readonly List<APIs.source.DataTypes.PrizeInfo> previouslyClaimedPrizes = new List<APIs.source.DataTypes.PrizeInfo>();
    }

    public class ServerPump : MonoBehaviour
    {
        private void Update()
        {
            LocalServer.Instance.RunPending();
        }
    }
}
