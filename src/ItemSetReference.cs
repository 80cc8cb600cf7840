/*
 * Refers by id to an item set in ItemSetDatabaseManager and reads its dates, costs and purchase
 * limit from it. The dates come from the item set when useItemSetDate is true and from the custom
 * strings otherwise. Costs and limit always come from the item set. Each property looks the item
 * set up again on every read. When the manager or the id is missing, the dates give "", costs
 * gives default and purchaseLimit gives 0.
 */
using System;
using System.Linq;

using UnityEngine;

using SharedLogicUtils;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;

[Serializable]
public class ItemSetReference
{
    public string itemSetId;
    public bool useItemSetDate = true;

    [SerializeField] public string customFromDate;
    [SerializeField] public string customToDate;

    public string fromDate
    {
        get
        {
            // When useItemSetDate is true and the lookup fails, the result is "" and not the
            // custom date.
            if (useItemSetDate)
            {
                if (TryGetItemSet(out ItemSet itemSet))
                    return itemSet.date.from;
                else
                    return "";
            }
            return customFromDate;
        }
    }

    public string toDate
    {
        get
        {
            if (useItemSetDate)
            {
                if (TryGetItemSet(out ItemSet itemSet))
                    return itemSet.date.to;
                else
                    return "";
            }
            return customToDate;
        }
    }

    public ItemCost costs
    {
        get
        {
            if (TryGetItemSet(out ItemSet itemSet))
                return itemSet.costs;
            else
                return default;
        }
    }

    public int purchaseLimit
    {
        get
        {
            if (TryGetItemSet(out ItemSet itemSet))
                return itemSet.limited;
            else
                return 0;
        }
    }

    bool TryGetItemSet(out ItemSet itemSet)
    {
        // The manager is checked for null first, so an absent database gives false and not an
        // exception.
        if (ManagerSingleton<ItemSetDatabaseManager>.instance != null && ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.ContainsKey(itemSetId))
        {
            itemSet = ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets[itemSetId];
            return true;
        }

        itemSet = default;
        return false;
    }
}
