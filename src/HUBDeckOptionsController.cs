/*
 * Hub group controller whose Start override only calls the base implementation.
 */
using UnityEngine;

public class HUBDeckOptionsController : HUBGroupController
{
    protected override void Start()
    {
        base.Start();
    }
}
