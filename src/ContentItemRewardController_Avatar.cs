/*
 * Avatar variant that, after the base setup, loads a thumbnail bundle under the item's client id
 * with "-t" appended. A successful load reports true through the coroutine and a failed one
 * reports false through the lambda, so either outcome cancels the base timeout and starts the
 * intro.
 */
using System;
using System.Collections;
using Platform.Sdk.Player;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;

public class ContentItemRewardController_Avatar : ContentItemRewardController
{
    [SerializeField] private ThumbnailAssetBundleLoader graphicsLoader;

    public override void Init(GrantedItem contentItem, ContentItemRenderRig renderRig, Action OnRewardComplete, Transform vfxStationaryHolder)
    {
        base.Init(contentItem, renderRig, OnRewardComplete, vfxStationaryHolder);
        graphicsLoader.StartLoad(contentItem.clientId  + "-t", OnLoadSuccess, (id) => { OnLoadComplete(false); }, true);
    }

    private IEnumerator OnLoadSuccess(string bundle)
    {      
        OnLoadComplete(true);
        yield break;        
    }
}
