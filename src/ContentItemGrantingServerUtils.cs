using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RainierClientSDK.Inventory;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using UnityEngine;

/// <summary>
/// The server steps of the granting screen: opening packs and boxes, creating granted decks and
/// turning copies beyond an item's cap into currency.
/// </summary>
public static class ContentItemGrantingServerUtils
{
    private static readonly ItemData.ItemType[] DustableTypes =
    {
        ItemData.ItemType.CARD, ItemData.ItemType.AVATAR_ITEM, ItemData.ItemType.DECKBOX,
        ItemData.ItemType.SLEEVE, ItemData.ItemType.DECKCOIN
    };

    /// <summary>Default items (every player owns them) carry "default" in their client id.</summary>
    public static bool IsDefaultItem(string clientId)
    {
        return clientId != null && clientId.IndexOf("default", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Maps a rarity sort order (0 Common .. 8 Secret Rare) to an effect tier: 0 common/uncommon,
    /// 1 rare/holo, 2 prism star/GX/ultra rare, 3 rainbow/secret rare; -1 for an unknown rarity.
    /// </summary>
    public static int GetRarityTier(int rarity)
    {
        if (rarity < 0 || rarity > 8)
        {
            return -1;
        }
        return rarity < 2 ? 0 : rarity < 4 ? 1 : rarity < 7 ? 2 : 3;
    }

    public static Task GetBoosterItemsAsync(Dictionary<string, int> boosters, _CoreUtils.Ref<List<GrantedItem>> grantedItems, _CoreUtils.Ref<int> total, ActionGroupType actionGroupType)
    {
        return OpenPacksAsync(ItemData.ItemType.BOOSTER, boosters, grantedItems, total,
            (id, count) => InventoryService.OpenBoostersAsync(id, count, actionGroupType, LogError));
    }

    public static Task GetBattleBoxItemsAsync(Dictionary<string, int> battleBoxes, _CoreUtils.Ref<List<GrantedItem>> grantedItems, _CoreUtils.Ref<int> total, ActionGroupType actionGroupType)
    {
        return OpenPacksAsync(ItemData.ItemType.BB_NB_BOOSTER, battleBoxes, grantedItems, total,
            (id, count) => InventoryService.OpenBattleBoxesAsync(id, count, actionGroupType, LogError));
    }

    /// <summary>
    /// Opens the packs of each id on the server; each granted pack entry of that id gets the cards
    /// of one opened pack, and total counts the pack entries.
    /// </summary>
    private static async Task OpenPacksAsync(ItemData.ItemType packType, Dictionary<string, int> packs, _CoreUtils.Ref<List<GrantedItem>> grantedItems, _CoreUtils.Ref<int> total, Func<string, int, Task<List<List<ItemData>>>> open)
    {
        foreach (var pack in packs)
        {
            var entries = grantedItems.Value.Where(g => g.itemData.itemType == packType && g.clientId == pack.Key).ToList();
            total.Value += entries.Count;
            var opened = await open(pack.Key, pack.Value);
            for (int i = 0; i < opened.Count && i < entries.Count; i++)
            {
                entries[i].additionalItems = opened[i].Select(card => new GrantedItem { itemData = card }).ToList();
            }
        }
    }

    /// <summary>
    /// Creates the deck of a granted DECK item on the server and adds its cards and non-default
    /// customizations to the items to show.
    /// </summary>
    public static async Task AddDeckItemsAndCreateDeckAsync(ItemData deckItem, List<ItemData> items)
    {
        var deck = await InventoryService.CreateDeckFromItemAsync(deckItem.clientId, LogError);
        if (deck == null)
        {
            return;
        }
        await InventoryService.deck.GetCollectionsAsync(null, LogError, true);
        foreach (var card in deck.cards)
        {
            items.Add(new ItemData { itemType = ItemData.ItemType.CARD, clientId = card.Key, serviceId = card.Key, amount = card.Value });
        }
        AddCustomization(items, ItemData.ItemType.DECKBOX, deck.deckBox);
        AddCustomization(items, ItemData.ItemType.SLEEVE, deck.sleeve);
        AddCustomization(items, ItemData.ItemType.DECKCOIN, deck.coin);
    }

    private static void AddCustomization(List<ItemData> items, ItemData.ItemType type, string clientId)
    {
        if (clientId != null && !IsDefaultItem(clientId))
        {
            items.Add(new ItemData { itemType = type, clientId = clientId, serviceId = clientId, amount = 1 });
        }
    }

    /// <summary>
    /// Has the server turn copies beyond each granted item's cap into currency, then gives every
    /// entry (packs' cards included) its share: counts before and after it, and the copies of it
    /// that were dusted. Entries that can't be dusted get an empty result.
    /// </summary>
    public static async Task DustAllItems(_CoreUtils.Ref<List<GrantedItem>> grantedItems, ActionGroupType actionGroupType)
    {
        var entries = new List<GrantedItem>();
        foreach (var item in grantedItems.Value)
        {
            entries.Add(item);
            entries.AddRange(item.additionalItems);
        }
        var dustable = entries.Where(IsDustable).ToList();
        var ids = dustable.Select(e => e.clientId).Distinct().ToList();
        var results = ids.Count > 0 ? await InventoryService.DustExcessItemsAsync(ids, actionGroupType, LogError) : new List<DustResult>();
        var resultById = new Dictionary<string, DustResult>();
        var owned = new Dictionary<string, int>();
        foreach (var result in results.Where(r => r?.clientId != null))
        {
            resultById[result.clientId] = result;
            int granted = dustable.Where(e => e.clientId == result.clientId).Sum(e => e.itemData.amount);
            owned[result.clientId] = Mathf.Max(0, result.currentOwned + result.howManyTurnedToDust - granted);
        }

        foreach (var entry in entries)
        {
            if (!IsDustable(entry) || !resultById.TryGetValue(entry.clientId, out var result))
            {
                entry.dustResult = new DustResult { clientId = entry.clientId, currencyType = CurrencyType.NONE, maximumOwnedItems = -1 };
                continue;
            }
            int max = result.maximumOwnedItems;
            bool hasMax = max >= 0;
            int before = owned[entry.clientId];
            int after = before + entry.itemData.amount;
            owned[entry.clientId] = after;
            int dusted = hasMax ? Mathf.Max(0, after - max) - Mathf.Max(0, before - max) : 0;
            int perCopy = result.howManyTurnedToDust > 0 ? result.currencyRewarded / result.howManyTurnedToDust : 0;
            int pre = hasMax ? Mathf.Min(before, max) : before;
            int post = hasMax ? Mathf.Min(after, max) : after;
            var currencyType = dusted > 0 ? result.currencyType : CurrencyType.NONE;
            entry.dustResult = new DustResult
            {
                clientId = entry.clientId, currencyType = currencyType, currencyRewarded = dusted * perCopy,
                currentOwned = post, maximumOwnedItems = max, howManyTurnedToDust = dusted
            };
            entry.uiData = new GrantedItemUIData(currencyType, dusted * perCopy, pre, post, max, dusted > 0,
                hasMax && pre >= max, hasMax && post >= max, hasMax);
        }
    }

    private static bool IsDustable(GrantedItem item)
    {
        return item.clientId != null && !IsDefaultItem(item.clientId) && DustableTypes.Contains(item.itemData.itemType);
    }

    private static void LogError(ErrorResponse error)
    {
        Debug.LogError("Granting: " + error?.errorMessage);
    }
}
