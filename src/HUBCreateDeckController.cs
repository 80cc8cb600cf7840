/*
 * Hub group controller whose Start and Activate only call the base implementations.
 */
using UnityEngine;

public class HUBCreateDeckController : HUBGroupController
{
    protected override void Start()
    {
        base.Start();
    }

    public override void Activate()
    {
        base.Activate();
    }
}
