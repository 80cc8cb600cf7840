/*
 * Supplies comparison functions for ordering granted items. Two character cards are ordered by the
 * card database's own comparison, and every other pair by a fixed rank per item type.
 */
using CardDatabase.DataAccess;
using LANNOLIX.ComponentManager;
using LANNOLIX.Extensions;
using UnityEngine;
using SharedLogicUtils.source.DataTypes;

public class ContentItemSorting : MonoBehaviour
{
    public static int Compare(ItemData x, ItemData y)
    {
        if (x.itemType == ItemData.ItemType.CharacterCard && y.itemType == ItemData.ItemType.CharacterCard)
        {
            CardDataRow xCard = CardDatabaseManager.instance.TryGetCardFromDatabase(x.clientId);
            CardDataRow yCard = CardDatabaseManager.instance.TryGetCardFromDatabase(y.clientId);

            // When only one card has a database row, that card sorts first.
            if (xCard == null || yCard == null)
            {
                // When both cards are missing this returns 0, so they tie with each other.
                return (xCard != null ? -1 : (yCard != null ? 1 : 0));
            }

            return xCard.Compare(yCard);
        }

        var mySortVal = GetItemDataValue(x.itemType);
        var otherSortVal = GetItemDataValue(y.itemType);

        // Rank difference: Gem (1) against Key (9) gives -8, so Gem comes first. A card paired
        // with a non-card also lands here and uses rank 7.
        return mySortVal - otherSortVal;
    }

    public static int Compare(GrantedItem x, GrantedItem y)
    {

        // Null items sort after non-null ones; when both are null this returns 1.
        if (x == null || y == null)
        {
            return x != null ? -1 : 1;
        }

        return Compare(x.itemData, y.itemData);
    }

    private static int GetItemDataValue(ItemData.ItemType itemType)
    {
        // Mystery ranks -1, so it sorts ahead of every listed type; unlisted types get 0 and tie
        // with Credit.
        switch (itemType)
        {
            case ItemData.ItemType.Credit:
                return 0;
            case ItemData.ItemType.Gem:
                return 1;
            case ItemData.ItemType.PatchEX:
                return 2;
            case ItemData.ItemType.ProfilePortrait:
                return 3;
            case ItemData.ItemType.CardBack:
                return 4;
            case ItemData.ItemType.Board:
                return 5;
            case ItemData.ItemType.PlayMat:
                return 6;
            case ItemData.ItemType.CharacterCard:
                return 7;
            case ItemData.ItemType.AetherAsh:
                return 8;
            case ItemData.ItemType.Key:
                return 9;
            case ItemData.ItemType.Mystery:
                return -1;
        }

        return 0;
    }
}
