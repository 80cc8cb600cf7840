using System.Collections.Generic;
using SharedLogicUtils.source.DataTypes;

/// <summary>
/// Lookup from item set ID to its set.
/// </summary>
[System.Serializable]
public class ItemSetDatabase
{
    // Maps ProductID (a.k.a ItemSetID) to a list of ClassItems in the set.
    public Dictionary<string, ItemSet> itemSetDatabase = new Dictionary<string, ItemSet> ();

    /// <summary>
    /// Returns null when the ID is missing.
    /// </summary>
    public ItemSet GetItemSetById(string itemSetID)
    {
        itemSetDatabase.TryGetValue(itemSetID, out var result);
        return result;
    }

    public bool TryGetItemSetById(string itemSetID, out ItemSet itemSet)
    {
        return itemSetDatabase.TryGetValue(itemSetID, out itemSet);
    }
}
