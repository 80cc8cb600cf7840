/*
 * Base for overlay screens that show and hide through the OverlayManager stack. Activate asks the
 * main menu controller's overlays to open this screen, which is skipped while navigation is busy.
 * The manager then calls OnActivate, which shows the screen through AnimatedSetActive and notifies
 * listeners. Deactivate runs the base deactivation and then asks the manager to close it.
 * OnDeActivate hides the screen and notifies listeners. The public flags tune the manager's blur,
 * input blocking, scale animation and restore parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AnimatedSetActive))]
public class OverlayScreenGroup : HUBGroupController
{
    public bool animateOnPopLayer;
    public bool blurOnOpen = true;
    public bool raycastTarget = true;
    public Transform parentTarget;

    public virtual bool IsExclusiveOverlay => false;
    public virtual bool IgnoresOverlayExclusivity => false;

    private AnimatedSetActive activator;

    public List<Action<OverlayScreenGroup>> OnActivateListeners = new List<Action<OverlayScreenGroup>>();
    public List<Action<OverlayScreenGroup>> OnDeactivateListeners = new List<Action<OverlayScreenGroup>>();

    /// <summary>
    /// Overrides the base Start with nothing, so the base setup does not run.
    /// </summary>
    protected override void Start() { }

    public override void Activate()
    {
        if (ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy)
        {
            return;
        }

        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.OpenOverlay(this);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        if (ManagerSingleton<RainierManager>.instance)
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.CloseOverlay(this);
    }

    public virtual void OnActivate()
    {
        if (activator == null)
        {
            activator = GetComponent<AnimatedSetActive>();
        }
        activator.Show();

        foreach (Action<OverlayScreenGroup> action in OnActivateListeners)
            action.Invoke(this);
    }

    public virtual void OnActivate(OverlayManager manager)
    {
        OnActivate();
    }

    public virtual void OnDeActivate()
    {
        // activator is only assigned in OnActivate, so this expects OnActivate to have run first.
        activator.Hide();

        foreach (Action<OverlayScreenGroup> action in OnDeactivateListeners)
            action.Invoke(this);
    }

    public void EnableBlurDuringFTUEOnly()
    {
        // Read at call time: blur is on only while the FTUE is running.
        blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
    }
}
