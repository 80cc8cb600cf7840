/*
 * Hub group controller whose Start override only calls the base implementation.
 */
using LANNOLIX.Commands;
using Rainier;
using UnityEngine;

public class HUBFullCardController : HUBGroupController
{
    protected override void Start()
    {
        base.Start();
    }
}
