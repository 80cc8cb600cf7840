/*
 * One row of ToggleGroupModalOption. Setup sets its label, group, index and owner and applies its
 * starting state; each later change is sent to the owner, and the checkmark follows the on state.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class ToggleGroupModalOptionEntry : ImprovedToggle
{
    //References
    [SerializeField]
    private LocText label;
    [SerializeField]
    private GameObject checkmark;

    //Data
    private ToggleGroupModalOption toggleChangedListener;
    public int Index { get; private set; }

    
    public void Setup(ToggleGroupModalOption Listener, ImprovedToggleGroup toggleGroup, bool isOn, int index, string optionNameLocID)
    {
        this.label.SetTextByID(optionNameLocID);
        this.parentGroup = toggleGroup;
        this.Index = index;
        this.toggleChangedListener = Listener;
        this.SetState_Silent(isOn);
    }

    protected override void OnToggleChanged(bool newValue)
    {
        base.OnToggleChanged(newValue);
        // toggleChangedListener is only assigned in Setup, so Setup must run before the toggle
        // changes.
        toggleChangedListener.ToggleChanged(this, newValue);
    }

    protected override void UpdateToggleGraphics(bool isOn)
    {
        base.UpdateToggleGraphics(isOn);
        checkmark.SetActive(isOn);
    }
}
