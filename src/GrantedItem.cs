/*
 * Holds a granted item together with its dust result, nested additional items and a read-only
 * bundle of UI values. A GrantedItem can be copied, and the copy gets its own list of additional
 * items.
 */
using System.Collections.Generic;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Services.Query.Responses;

/// <summary>
/// Immutable amounts and flags for showing one granted item: the currency and amount awarded, the
/// amounts owned before and after dusting, and the limit state on each side.
/// </summary>
public readonly struct GrantedItemUIData
{
    public readonly CurrencyType CurrencyType;
    public readonly int CurrencyRewarded;
    public readonly int PreDustAmountOwned;
    public readonly int PostDustAmountOwned;
    public readonly int MaxLimit;
    public readonly bool ItemWasDusted;
    public readonly bool PreDustAtMaxLimit;
    public readonly bool PostDustAtMaxLimit;
    public readonly bool HasAMaxLimit;

    public GrantedItemUIData(
        CurrencyType currencyType,
        int currencyRewarded,
        int preDustAmountOwned,
        int postDustAmountOwned,
        int maxLimit,
        bool itemWasDusted,
        bool preDustAtMaxLimit,
        bool postDustAtMaxLimit,
        bool hasAMaxLimit
    )
    {
        CurrencyType = currencyType;
        CurrencyRewarded = currencyRewarded;
        PreDustAmountOwned = preDustAmountOwned;
        PostDustAmountOwned = postDustAmountOwned;
        MaxLimit = maxLimit;
        ItemWasDusted = itemWasDusted;
        PreDustAtMaxLimit = preDustAtMaxLimit;
        PostDustAtMaxLimit = postDustAtMaxLimit;
        HasAMaxLimit = hasAMaxLimit;
    }
}

public class GrantedItem
{
    public GrantedItem()
    {
    }

    /// <summary>
    /// The additionalItems list is new but holds the same GrantedItem objects, so nested items are
    /// shared with copyRef; uiData is not copied and keeps its default value.
    /// </summary>
    public GrantedItem(GrantedItem copyRef)
    {
        itemData = copyRef.itemData;
        dustResult = copyRef.dustResult;
        additionalItems = new List<GrantedItem>(copyRef.additionalItems);
    }

    public ItemData itemData;
    public DustResult dustResult;
    public List<GrantedItem> additionalItems = new List<GrantedItem>();
    public GrantedItemUIData uiData;

    /// <summary>
    /// Reads through itemData on each access.
    /// </summary>
    public string clientId => itemData.clientId;
    private int index;
}
