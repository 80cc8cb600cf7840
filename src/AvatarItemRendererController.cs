/*
 * Maps AvatarItemRenderers values to Renderers assigned in the Inspector, and GetRenderer looks
 * one up by type.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AvatarItemRendererController : MonoBehaviour
{
    [System.Serializable]
    public class ItemRenderer
    {
        public AvatarItemRenderers _type;
        public Renderer _localRenderer;
    }

    [SerializeField]
    public List<ItemRenderer> _itemRenderers = new List<ItemRenderer>();

    public Renderer GetRenderer(AvatarItemRenderers item)
    {
        // List.Find returns the earliest matching entry, so a duplicate type resolves to the first
        // one, and a missing type gives null.
        var renderer = _itemRenderers.Find((val) => val._type == item);
        if (renderer != null)
        {
            return renderer._localRenderer;
        }

        return null;
    }
}
