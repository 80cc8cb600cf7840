// Stand-in for the game server's client SDK: the inventory service (owned cards, items, decks, outfits) answered from the StandInServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RainierClientSDK.source.Inventory;
using RainierClientSDK.source.Inventory.Deck;
using RainierCompendium;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using SharedSDKUtils;
using StandInServer;

namespace RainierClientSDK.Inventory
{
    public enum InventoryStatus
    {
        Unknown,
        Loading,
        Ready
    }

    public class UserAvatarSettings
    {
        public bool hasRandomizedAvatar;
    }

    public class CompendiumLoader
    {
        private readonly Dictionary<string, Compendium> loaded = new Dictionary<string, Compendium>();

        // A compendium is read from StreamingAssets/Compendium/<name>.json when one ships; else there is none.
        public bool TryGetCompendium(string name, out Compendium compendium)
        {
            if (!loaded.TryGetValue(name, out compendium))
            {
                string path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Compendium", name + ".json");
                compendium = File.Exists(path) ? JsonConvert.DeserializeObject<Compendium>(File.ReadAllText(path)) : null;
                loaded[name] = compendium;
            }
            return compendium != null;
        }
    }

    public static class InventoryService
    {
        public static InventoryStatus status { get; internal set; } = InventoryStatus.Unknown;
        public static DeckCollection deck { get; } = new DeckCollection();
        public static OutfitCollection outfits { get; } = new OutfitCollection();
        public static CompendiumLoader compendiumLoader { get; } = new CompendiumLoader();

        public static Dictionary<string, DeckRecipe> deckDefinitions => LocalServer.Instance.DeckDefinitions;

        public static UserAvatarSettings userAvatarSettings => new UserAvatarSettings { hasRandomizedAvatar = LocalServer.Instance.Profile.hasRandomizedAvatar };

        public static Outfit currentOutfit
        {
            get
            {
                outfits.TryGetOutfitOfLook(LocalServer.Instance.CurrentLook, out var outfit);
                return outfit;
            }
        }

        internal static void Load()
        {
            deck.LoadFromServer();
            outfits.LoadFromServer();
            status = InventoryStatus.Ready;
        }

        private static Dictionary<string, int> CopyInto(Dictionary<string, int> target, Dictionary<string, int> source)
        {
            target = target ?? new Dictionary<string, int>();
            target.Clear();
            foreach (var kvp in source)
            {
                target[kvp.Key] = kvp.Value;
            }
            return target;
        }

        public static Task<Dictionary<string, int>> GetOwnedCardsAsync(Dictionary<string, int> ownedCards, Action<ErrorResponse> onError)
        {
            return Task.FromResult(CopyInto(ownedCards, LocalServer.Instance.OwnedCards));
        }

        public static void GetCachedOwnedCards(ref Dictionary<string, int> ownedCards)
        {
            ownedCards = CopyInto(ownedCards, LocalServer.Instance.OwnedCards);
        }

        public static Task<Dictionary<string, int>> GetOwnedOutfitItemsAsync(Dictionary<string, int> items, Action<ErrorResponse> onError)
        {
            return Task.FromResult(CopyInto(items, LocalServer.Instance.OwnedOutfitItems));
        }

        public static void GetCachedOwnedOutfitItems(ref Dictionary<string, int> items)
        {
            items = CopyInto(items, LocalServer.Instance.OwnedOutfitItems);
        }

        public static Task<Dictionary<string, int>> GetDeckCustomizationsAsync(Dictionary<string, int> items, Action<ErrorResponse> onError)
        {
            return Task.FromResult(CopyInto(items, LocalServer.Instance.DeckCustomizations));
        }

        public static void GetCachedDeckCustomizations(ref Dictionary<string, int> items)
        {
            items = CopyInto(items, LocalServer.Instance.DeckCustomizations);
        }

        public static int GetDeckCustomizationCount(string id)
        {
            return id != null && LocalServer.Instance.DeckCustomizations.TryGetValue(id, out int count) ? count : 0;
        }

        public static Task<Dictionary<string, int>> GetBoostersAsync(Dictionary<string, int> boosters, Action<ErrorResponse> onError)
        {
            return Task.FromResult(CopyInto(boosters, LocalServer.Instance.Boosters));
        }

        public static Task<bool> SetHasRandomizedAvatar(bool value, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.Profile.hasRandomizedAvatar = value;
            return Task.FromResult(true);
        }

        public static Task SetLookAsync(AvatarLookType look, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.CurrentLook = look;
            return Task.CompletedTask;
        }

        public static Task<bool> DustItemsAsync(List<string> itemIds, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.DustExcess(itemIds);
            return Task.FromResult(true);
        }

        public static Task<bool> DustAllItemsAsync(ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            server.DustExcess(server.OwnedCards.Keys.Concat(server.OwnedOutfitItems.Keys).Concat(server.DeckCustomizations.Keys).ToList());
            return Task.FromResult(true);
        }

        public static Task<List<List<ItemData>>> OpenBoostersAsync(string boosterId, int count, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            return Task.FromResult(OpenPacks(boosterId, count, LocalServer.CardsPerBooster, onError));
        }

        public static Task<List<List<ItemData>>> OpenBattleBoxesAsync(string battleBoxId, int count, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            return Task.FromResult(OpenPacks(battleBoxId, count, LocalServer.CardsPerBattleBox, onError));
        }

        private static List<List<ItemData>> OpenPacks(string packId, int count, int cardsEach, Action<ErrorResponse> onError)
        {
            var opened = LocalServer.Instance.OpenPacks(packId, count, cardsEach);
            if (opened.Count < count)
            {
                onError?.Invoke(new ErrorResponse(404, $"only {opened.Count} of {count} '{packId}' could be opened"));
            }
            return opened;
        }

        public static Task<DeckInfo> CreateDeckFromItemAsync(string deckItemId, Action<ErrorResponse> onError)
        {
            var deck = LocalServer.Instance.CreateDeckFromItem(deckItemId);
            if (deck == null)
            {
                onError?.Invoke(new ErrorResponse(404, $"no held deck item '{deckItemId}' with a known definition"));
            }
            return Task.FromResult(deck == null ? null : DeckInfo.Copy(deck));
        }

        public static Task<List<DustResult>> DustExcessItemsAsync(List<string> itemIds, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            return Task.FromResult(LocalServer.Instance.DustExcess(itemIds));
        }
    }
}
