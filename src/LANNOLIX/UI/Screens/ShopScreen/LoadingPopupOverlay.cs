/*
 * Declares a loading popup overlay that adds nothing to the OverlayScreenGroup it inherits from.
 */
using UnityEngine;

namespace LANNOLIX.UI.Screens.ShopScreen
{
    public class LoadingPopupOverlay : OverlayScreenGroup
    {
        
    }
}
