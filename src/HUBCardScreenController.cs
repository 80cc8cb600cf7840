/*
 * Hub screen controller that enables swiping by overriding _canSwipe to true.
 */
using LANNOLIXTap;
using UnityEngine;

public class HUBCardScreenController : HUBScreenController
{
    
    protected override bool _canSwipe { get { return true; } }
    

}
