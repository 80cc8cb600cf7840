// The game's own debug overlay: the always-on-screen debug UI groups, shown while the overlay is closed.
using UnityEngine;

public class DebugPersistentUiNavigation : DebugNavigationGroup<DebugLayoverUiGroup>
{
    [SerializeField] private GameObject groupRoot;

    protected override DebugLayoverUiGroup DefaultActiveGroup => null;

    public override void SetGroupRootVisibility(bool isVisible)
    {
        if (groupRoot) groupRoot.SetActive(isVisible);
    }

    protected override bool IsGroupRootVisible => !groupRoot || groupRoot.activeSelf;

    protected override bool AreGroupsMutuallyExclusive => false;

    protected override bool AllowNoActiveGroups => true;

    /// <summary>
    /// Groups that remember their visibility start as they were left.
    /// </summary>
    protected override void InitializeChildren(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup)
    {
        base.InitializeChildren(layover, pool, parentGroup);
        foreach (DebugLayoverUiGroup group in All)
        {
            if (group is DebugToggleButtonController controller)
            {
                if (controller.GetVisibilityFromPlayerPrefsOrDefault())
                {
                    Show(group);
                }
                else
                {
                    group.SetVisibility(false);
                }
            }
        }
    }
}
