/*
 * Hub screen controller whose Initialize does nothing except mark it initialized.
 */
using System.Diagnostics.Tracing;
using UnityEngine;

public class HUBBottomController : HUBScreenController
{
    public override void Initialize()
    {
        _isInitialized = true;
    }

}
