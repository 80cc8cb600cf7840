using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Subclass of improved toggle for allowing specification of selected/deselected colors
/// </summary>
public class SortingSettingToggle : ImprovedToggle
{
    /// <summary>
    /// The toggle's background image.
    /// </summary>
    [SerializeField]
    private Image toggleBG;

    /// <summary>
    /// Color to display when this toggle is selected
    /// </summary>
    [SerializeField]
    private Color selectedColor = Color.white;

    /// <summary>
    /// Color to display when not selected
    /// </summary>
    [SerializeField] 
    private Color unselectedColor = Color.black;

    /// <summary>
    /// On toggle status changed
    /// </summary>
    /// <param name="isOn"></param>
    protected override void OnToggleChanged(bool isOn)
    {
        // toggleBG is required; a toggle with no background assigned throws on every change.
        toggleBG.color = isOn ? selectedColor : unselectedColor;
    }
}
