using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// A momentary toggle that opens a modal drawer instead of holding a state.
/// </summary>
public class StackCardModalDrawerToggle : GraphicColorChangeToggle
{
    [SerializeField] private bool showBuffs;
    public bool ShowBuffs => showBuffs;

    protected override void OnToggleChanged(bool isOn)
    {
        if (isOn)
        {
            // Setting isOn to false raises the change again with isOn false, which this method
            // ignores.
            MyToggle.isOn = false; //Will always toggle back off once pressed - these trigger Modal Drawers
        }
    }
}
