/*
 * Binds a Toggle to the visibility of the DebugToggleButtonController subgroup in the debug
 * layover's persistent UI: Start shows the stored or default visibility without firing
 * onValueChanged, and ToggleDebugButton applies the toggle's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugToggleSettings : MonoBehaviour
{
    public Toggle debugToggle;

    DebugPersistentUiNavigation PersistentUiNavigation =>
        MonoSingleton<DebugLayover>.instance?.Navigation?.PersistentUi;
    
    private void Start()
    {
        var visible = PersistentUiNavigation.Get<DebugToggleButtonController>()
            .GetVisibilityFromPlayerPrefsOrDefault();
        debugToggle.SetIsOnWithoutNotify(visible);
    }

    public void ToggleDebugButton()
    {
        PersistentUiNavigation.SetSubgroupVisibility<DebugToggleButtonController>(debugToggle.isOn);
    }
}
