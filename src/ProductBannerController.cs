/*
 * Clicking this product banner opens the challenge pass overlay and does not call the base click
 * handler.
 */
using SharedLogicUtils.DataActions;
using Platform.RainierCommon;
using RainierClientSDK;
using RainierClientSDK.source.Canopy;
using SharedLogicUtils;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using LANNOLIX.UI;

public class ProductBannerController : ShopProductController
{
    public override void OnClick()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.challengePassOverlay.Activate();
    }
}
