/*
 * Panel inside a HUBScreenCollectionController that shows or hides itself and then asks its owner
 * to move to it or back, so Initialize must have set the owner first.
 */
using UnityEngine;

public class HUBSubScreen : HUBGroupController
{
    protected HUBScreenCollectionController owner;

    public void Initialize(HUBScreenCollectionController owner)
    {
        base.Initialize();

        this.owner = owner;
    }

    public override void Activate()
    {
        base.Activate();

        owner.GoToScreen(this);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        owner.GoToPreviousScreen();
    }

    public virtual void OnActivated()
    {

    }

    public virtual void OnDeactivated()
    {

    }
}
