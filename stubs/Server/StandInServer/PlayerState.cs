// Stand-in for the game server: the rest of the local player's state (code cards, challenge tiers, quest pool, levels), pushed messages and account deletion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Sdk.Models.WebSocket;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes;

namespace StandInServer
{
    /// <summary>A code printed on a code card: it grants its items and currencies once.</summary>
    public class CodeCard
    {
        public string code;
        public string name;
        public Dictionary<string, int> items = new Dictionary<string, int>();
        public Dictionary<CurrencyType, long> currencies = new Dictionary<CurrencyType, long>();
    }

    public partial class LocalServer
    {
        /// <summary>The code cards the server knows, by normalized code (from StreamingAssets/CodeCards/code-cards.json; a test may add one).</summary>
        public readonly Dictionary<string, CodeCard> CodeCards = LoadCodeCards();
        public readonly HashSet<string> RedeemedCodes = new HashSet<string>();
        /// <summary>Price of one expansion-challenge tier, in each currency listed; with no price, tiers can't be bought.</summary>
        public readonly Dictionary<CurrencyType, long> TierPrice = new Dictionary<CurrencyType, long>();
        /// <summary>Quests a rerolled slot is drawn from.</summary>
        public readonly List<BaseQuestData> QuestPool = new List<BaseQuestData>();
        /// <summary>Item sets granted on reaching a level.</summary>
        public readonly Dictionary<int, List<string>> LevelRewardItemSets = new Dictionary<int, List<string>>();
        /// <summary>Rewards of the levels the pending experience reaches, granted when the claim is finalized.</summary>
        public SortedDictionary<int, List<SharedLogicUtils.source.DataTypes.Prestige.LevelRewards>> PendingLevelRewards = new SortedDictionary<int, List<SharedLogicUtils.source.DataTypes.Prestige.LevelRewards>>();
        /// <summary>Raised when the server pushes a global message to the connected client.</summary>
        public event Action<GlobalMessage> GlobalMessageSent;
        /// <summary>Raised when the server drops the client's connection.</summary>
        public event Action ConnectionDropped;

        private readonly Dictionary<string, string> itemsByGuid = new Dictionary<string, string>();

        public static string NormalizeCode(string code) => new string((code ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

        private static Dictionary<string, CodeCard> LoadCodeCards()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "CodeCards", "code-cards.json");
            var cards = File.Exists(path) ? JObject.Parse(File.ReadAllText(path))["codes"]?.ToObject<List<CodeCard>>() : null;
            return (cards ?? new List<CodeCard>()).ToDictionary(c => NormalizeCode(c.code));
        }

        public void AddCodeCard(CodeCard card)
        {
            CodeCards[NormalizeCode(card.code)] = card;
        }

        // Why a code can't be redeemed, or null when it can.
        public string CodeCardError(string code)
        {
            string key = NormalizeCode(code);
            return !CodeCards.ContainsKey(key) ? "code not recognised" : RedeemedCodes.Contains(key) ? "code already redeemed" : null;
        }

        // Grants a redeemable code's contents and marks it used; null when it can't be redeemed.
        public CodeCard RedeemCodeCard(string code)
        {
            if (CodeCardError(code) != null)
            {
                return null;
            }
            string key = NormalizeCode(code);
            RedeemedCodes.Add(key);
            var card = CodeCards[key];
            var entry = new RainierShopOffering.OfferingEntry();
            foreach (var item in card.items) entry.items[item.Key] = item.Value;
            foreach (var currency in card.currencies) entry.currencies[currency.Key] = currency.Value;
            Grant(entry);
            return card;
        }

        // The server's id for a new saved collection (deck or outfit).
        public string NewCollectionId() => Guid.NewGuid().ToString();

        // The GUID an item is known by in grant invoices, and back.
        public Guid ItemGuid(string itemId)
        {
            var guid = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(itemId)));
            itemsByGuid[guid.ToString()] = itemId;
            return guid;
        }

        public string ItemIdOfGuid(string guid) => guid != null && itemsByGuid.TryGetValue(guid, out var id) ? id : guid;

        // Takes a price from the held currencies; false (and what is missing) when funds are short.
        public bool Charge(Dictionary<CurrencyType, long> price, out Dictionary<CurrencyType, long> missing)
        {
            missing = new Dictionary<CurrencyType, long>();
            foreach (var cost in price)
            {
                Currencies.TryGetValue(cost.Key, out long held);
                if (held < cost.Value)
                {
                    missing[cost.Key] = cost.Value - held;
                }
            }
            if (missing.Count > 0)
            {
                return false;
            }
            foreach (var cost in price)
            {
                Currencies[cost.Key] -= cost.Value;
            }
            return true;
        }

        // A copy of a quest, so the client holds its own.
        public static BaseQuestData CopyQuest(BaseQuestData quest) => JsonConvert.DeserializeObject<BaseQuestData>(JsonConvert.SerializeObject(quest));

        // Replaces a rerollable quest with one drawn from the pool that the player doesn't hold; false when there is none.
        public bool RerollQuest(string questEntryId)
        {
            int index = Quests.FindIndex(q => q.questEntryId == questEntryId);
            if (index < 0 || !Quests[index].GetIsRerollable())
            {
                return false;
            }
            var candidates = QuestPool.Where(p => Quests.All(q => q.questName != p.questName && q.questEntryId != p.questEntryId)).ToList();
            if (candidates.Count == 0)
            {
                return false;
            }
            var drawn = CopyQuest(candidates[Random.Next(candidates.Count)]);
            drawn.questEntryId = Guid.NewGuid().ToString();
            drawn.isReroll = true;
            drawn.isClaimed = false;
            drawn.updateTime = Quests[index].updateTime;
            Quests[index] = drawn;
            return true;
        }

        // Pushes a global message to the connected client.
        public void SendGlobalMessage(string messageType, Dictionary<string, string> data = null)
        {
            GlobalMessageSent?.Invoke(new GlobalMessage { messageType = messageType, data = data ?? new Dictionary<string, string>() });
        }

        // Drops the client's connection, as a lost network would.
        public void DropConnection()
        {
            ConnectionDropped?.Invoke();
        }

        // Deletes the signed-in account with all it holds: a new account (a new id, the starting state) replaces it at once.
        public void DeleteAccount()
        {
            if (instance == this)
            {
                instance = new LocalServer { AccountId = "local-player-" + Guid.NewGuid().ToString("N").Substring(0, 8), ConfigLoader = ConfigLoader, pump = pump };
            }
        }
    }
}
