/*
 * Shop page data for one card expansion: its ID, card series, maximum card count, rerelease flag,
 * and deck and booster collections. allCollections returns the deck and booster collections in
 * that order.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ShopPage_Expansion_", menuName = "Shop Page Data/Shop Page Expansion",order = 1)]
public class ShopPageExpansionData : ShopPageData
{
    /// <summary>
    /// Each series is its own bit, so values can be combined. All covers only SWSH and SV (16 | 32
    /// = 48), so a HasFlag test against All rejects the older series.
    /// </summary>
    [Flags]
    public enum CardSeries : short {
        HGSS = 1,
        BW = 2,
        XY = 4,
        SM = 8,
        SWSH = 16,
        SV = 32,

        All = SWSH | SV,

        /// <summary>No series chosen: every bit is set, so every series passes a HasFlag filter.</summary>
        SERIES_INVALID = -1
    }

    public string expansionId = "";
    public CardSeries cardSeriesId = CardSeries.SWSH;
    public int maximumCardCount = 255;
    public ShopProductCollectionData deckCollection = new ShopProductCollectionData();
    public ShopProductCollectionData boosterCollection = new ShopProductCollectionData();
    public bool rerelease;

    public override ShopProductCollectionData[] allCollections
    {
        get
        {
            return new ShopProductCollectionData[] { deckCollection, boosterCollection };
        }
    }

    public const string PageTypeKey = "expansion";
    public override string pageTypeKey => PageTypeKey;
}
