/*
 * Shows full debug screens one at a time, starts on the EasyDebugScreen and refuses to hide the
 * last open screen. The header text changes to the title of each screen as it is shown.
 */
using TMPro;

using UnityEngine;

public class DebugScreenNavigation : DebugNavigationGroup<DebugLayoverScreen> {
    [SerializeField]
    private TextMeshProUGUI headerText;

    protected override DebugLayoverScreen DefaultActiveGroup => Get<EasyDebugScreen>();

    public override void SetGroupRootVisibility(bool isVisible) {
        // Debug screens are always prepared.
    }
    
    protected override bool IsGroupRootVisible => true;

    protected override bool AreGroupsMutuallyExclusive => true;

    protected override bool AllowNoActiveGroups => false;

    /// <summary>
    /// Reads FirstActive, which also makes the default screen active, so the header has a title
    /// before any screen is shown explicitly.
    /// </summary>
    protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup) {
        UpdateHeaderUiForScreen(FirstActive);
    }

    protected override void RespondToShownGroup(DebugLayoverScreen shownGroup) {
        base.RespondToShownGroup(shownGroup);
        UpdateHeaderUiForScreen(shownGroup);
    }

    private void UpdateHeaderUiForScreen(DebugLayoverScreen screen) {
        ApplyHeaderTextForScreen(screen);
    }

    private void ApplyHeaderTextForScreen(DebugLayoverScreen screen) {
        headerText.SetText(screen.HeaderTitle);
    }
}
