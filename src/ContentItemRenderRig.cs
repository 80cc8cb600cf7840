// The game's own reward screen: the rig that holds and shows the 3D asset of the item being granted.
using System;
using UnityEngine;

public class ContentItemRenderRig : MonoBehaviour
{
    [SerializeField] private Transform assetHolder;

    public ContentItem3DAsset currentAsset { get; private set; }

    /// <summary>
    /// Replaces the shown asset with a new one from the template and loads the item into it; the callback
    /// gets whether loading succeeded and the asset.
    /// </summary>
    public void Load(GrantedItem item, ContentItem3DAsset assetTemplate, Action<bool, ContentItem3DAsset> onLoadComplete)
    {
        Unload();
        currentAsset = Instantiate(assetTemplate, assetHolder ? assetHolder : transform, false);
        ContentItem3DAsset asset = currentAsset;
        asset.Load(item, successful => onLoadComplete?.Invoke(successful, asset));
    }

    public void Unload()
    {
        if (currentAsset)
        {
            Destroy(currentAsset.gameObject);
        }
        currentAsset = null;
    }
}
