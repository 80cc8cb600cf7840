/*
 * Rebuilds its horizontal layout group synchronously each time the object is enabled, caching the
 * group on first use.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
public class HorizontalLayoutForceRebuildOnEnable : MonoBehaviour {
    private HorizontalLayoutGroup hlg;

    void OnEnable()
    {
        if(hlg == null)
        {
            hlg = GetComponent<HorizontalLayoutGroup>();
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(hlg.transform as RectTransform);
    }
}
