/*
 * Screen that owns the HUBSubScreen components found on itself and its active children,
 * initializing each with itself as owner before running its own base setup; its navigation hooks
 * do nothing here and are left for subclasses.
 */
using UnityEngine;

public class HUBScreenCollectionController : HUBScreenController
{
    protected HUBSubScreen[] screens;
    protected HUBSubScreen currentScreen;

    public override void Initialize()
    {
        screens = gameObject.GetComponentsInChildren<HUBSubScreen>();

        foreach (var entry in screens)
        {
            entry.Initialize(this);
        }

        base.Initialize();
    }

    public virtual void GoToScreen(HUBSubScreen nextScreen)
    {

    }

    public virtual void GoToPreviousScreen()
    {

    }
}
