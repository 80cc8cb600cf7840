/*
 * Cosmetic variant that starts its graphic load with no callbacks and reports success right away,
 * so the intro starts and the base timeout is cancelled without waiting for the graphic.
 */
using System;
using Platform.Sdk.Player;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;

public class ContentItemRewardController_Cosmetic : ContentItemRewardController
{
    [SerializeField] private AssetBundleGraphicLoader graphicsLoader;

    public override void Init(GrantedItem contentItem, ContentItemRenderRig renderRig, Action OnRewardComplete, Transform vfxStationaryHolder)
    {
        base.Init(contentItem, renderRig, OnRewardComplete, vfxStationaryHolder);
        graphicsLoader.StartLoad(contentItem.clientId, null, null, true);
        OnLoadComplete(true);
    }
}
