/*
 * Currency variant that requests the graphic for the item's type and starts the intro at once
 * through OnLoadComplete(true). It then writes the granted amount into the footer with the
 * "global_number" format.
 */
using System;
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

public class ContentItemRewardController_Currency : ContentItemRewardController
{
    [SerializeField] private CurrencyGraphicsLoader graphicsLoader;

    public override void Init(GrantedItem contentItem, ContentItemRenderRig renderRig, Action OnRewardComplete, UnityEngine.Transform vfxStationaryHolder)
    {
        base.Init(contentItem, renderRig, OnRewardComplete, vfxStationaryHolder);
        graphicsLoader.LoadCurrencyGraphic(contentItem.itemData.itemType);
        OnLoadComplete(true);

        ui.SetFooter("global_number", contentItem.itemData.amount);
    }
}
