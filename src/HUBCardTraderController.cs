/*
 * Hub screen with both the top and bottom HUD hidden; Start only runs the base setup.
 */
using UnityEngine;

public class HUBCardTraderController : HUBScreenController
{
    protected override bool _showTopHud => false;
    protected override bool _showBottomHud => false;

    protected override void Start()
    {
        base.Start();
    }
}
