/*
 * Hub group controller whose Start override only calls the base implementation.
 */
using UnityEngine;

public class HUBLibraryController : HUBGroupController
{
    protected override void Start()
    {
        base.Start();
    }
}
