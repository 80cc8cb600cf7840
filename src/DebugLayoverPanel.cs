/*
 * Base for panels inside the debug navigation. Visibility is the GameObject's own active flag,
 * header utilities default to an inspector-filled button list, and initialization records the
 * parent group as navigator only when it is a DebugPanelNavigation, otherwise null.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class DebugLayoverPanel : DebugLayoverUiGroup
{
    [SerializeField]
    private List<DebugUtilityButton.SetupParams> panelHeaderUtils = new List<DebugUtilityButton.SetupParams>();

    protected DebugPanelNavigation ParentNavigator { get; private set; }

    protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup)
    {
        ParentNavigator = parentGroup as DebugPanelNavigation;
    }

    public virtual IEnumerable<DebugLayoverUiElementSetup> HeaderUtilities => panelHeaderUtils;

    public override bool IsVisible => gameObject.activeSelf;

    public override void SetVisibility(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }
}
