/*
 * A toggle group whose default state is one serialized toggle: resetting it switches that toggle
 * on, and the group reports default while that toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardSelectionValidToggleGroup : ImprovedToggleGroup
{
    [SerializeField]
    private ImprovedToggle defaultOption;

    public override void SetToDefault()
    {
        defaultOption.MyToggle.isOn = true;
    }
    
    public override bool IsDefault()
    {
        return defaultOption.IsOn;
    }
}
