/*
 * Drawer base for modal containers: it holds the motion settings its subclasses animate with and
 * the header type taken from drawer setup data. It activates and shows its controlled rect, and
 * makes the background blocker catch raycasts only while the drawer is visible.
 */
using UnityEngine;

/// <summary>
/// A modal container that slides in from a screen edge; subclasses (ModalDrawer, SideDrawer) do the
/// motion with revealDuration and the open/close curves.
/// </summary>
public abstract class UIDrawer : ModalElementContainer
{
    public enum ModalDrawerHeaderType
    {
        DEFAULT,
        LARGE_LIT,
    }

    [Header("Drawer Motion")]
    [SerializeField] protected float revealDuration = 0.3f;
    /// <summary>
    /// By default both curves are linear from 0 to 1.
    /// </summary>
    [SerializeField] protected AnimationCurve normalizedDrawerOpenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] protected AnimationCurve normalizedDrawerCloseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    protected bool forceShowHeader = true;

    public ModalDrawerHeaderType HeaderType { get; private set; } = ModalDrawerHeaderType.DEFAULT;

    protected override void CustomSetup(ModalContainerSetupData setupDataBase)
    {
        base.CustomSetup(setupDataBase);
        // Other setup data leave HeaderType as it was: DEFAULT at first, otherwise the value from
        // the last drawer setup.
        if (setupDataBase is DrawerSetupData drawerSetup)
        {
            HeaderType = drawerSetup.HeaderType;
        }
    }

    protected override void TurnOnContainerIfDisabled()
    {
        if (!gameObject.activeSelf) gameObject.SetActive(true);
        // Both objects are checked, since either one may have been left inactive by SetVisibility
        // or a close.
        if (controlledRect && !controlledRect.gameObject.activeSelf) controlledRect.gameObject.SetActive(true);
    }

    public override void SetVisibility(bool visible)
    {
        // Only the controlled rect is toggled, so the drawer object stays active while hidden.
        if (controlledRect) controlledRect.gameObject.SetActive(visible);
        if (backgroundBlocker) backgroundBlocker.raycastTarget = visible;
    }
}
