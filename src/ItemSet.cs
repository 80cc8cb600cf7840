using System;
using System.Collections.Generic;
using Rainier.Configurations;
using SharedLogicUtils.source.DataTypes;

/// <summary>
/// An item set of the item set database config: the items it grants, its display texts and art,
/// its price, the dates it is offered between and its purchase limit (0 for none).
/// </summary>
[Serializable]
public struct ItemSet
{
    public string itemSetId;
    public List<ItemData> itemSet;
    public string nameLocId;
    public string descriptionLocId;
    public string assetId;
    public ItemCost costs;
    public DateRange date;
    public int limited;
}
