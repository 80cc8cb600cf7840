using TMPro;
using UnityEngine;

/// <summary>
/// Sub-class of sorting method toggle setting
/// </summary>
public class SortingMethodSettingToggle : SortingSettingToggle
{
    /// <summary>
    /// Label for returning name of sort method
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI methodLabel;

    /// <summary>
    /// Minimum Sort name
    /// </summary>
    public string MinSortName = "LOW";

    /// <summary>
    /// Maximum Sort Name
    /// </summary>
    public string MaxSortName = "HIGH";

    /// <summary>
    /// Sort method string
    /// </summary>
    public string sortMethod = "";
    

    /// <summary>
    /// Get sorting method name
    /// </summary>
    /// <returns></returns>
    public string GetSortingMethodName()
    {
        return this.sortMethod;
    }
}
