using LANNOLIX.Localization;
using UnityEngine;

/// <summary>
/// Subtype of toggle for settings intended to specify sort direction, includes logic for adapting description
/// </summary>
public class SortingDirectionSettingToggle : SortingSettingToggle
{
    /// <summary>
    /// Text object where current descriptor textt gets filled in
    /// </summary>
    [SerializeField]
    private LocText directionText;

    /// <summary>
    /// Caches current left text ID
    /// </summary>
    private string leftTextLocID;

    /// <summary>
    /// Caches current right text ID
    /// </summary>
    private string rightTextLocID;

    /// <summary>
    /// Sets the description of this class
    /// </summary>
    /// <param name="leftTextLocID"></param>
    /// <param name="rightTextLocID"></param>
    public void SetDirectionText(string leftTextLocID, string rightTextLocID)
    {
        this.leftTextLocID = leftTextLocID;
        this.rightTextLocID = rightTextLocID;
    
        // Both IDs are passed as format arguments to the "sort_min_max_format" entry, so the label
        // shows them in the order given.
        directionText.SetTextByIDFormatIDs("sort_min_max_format", new string[] { leftTextLocID,rightTextLocID });
    }

    /// <summary>
    /// Gets the description of this sort direction
    /// </summary>
    /// <param name="leftLocID"></param>
    /// <param name="rightLocID"></param>
    public void GetDirectionText(out string leftLocID,out string rightLocID)
    {
        leftLocID = this.leftTextLocID;
        rightLocID = this.rightTextLocID;
    }
}
