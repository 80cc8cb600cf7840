/*
 * Shows a single card by handing its client id and the load callback straight to the card graphic.
 */
using RainierClientSDK;
using UnityEngine;

public class ContentItem3DAsset_Card : ContentItem3DAsset
{
    public CardBasic basicCard;

    public override void Load(GrantedItem itemData, System.Action<bool> OnLoadComplete)
    {
        basicCard.Init(itemData.clientId, -1, OnLoadComplete);
    }
}
