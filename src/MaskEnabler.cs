/*
 * In play mode only, enables the RectMask2D found on the same GameObject when the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskEnabler : MonoBehaviour
{
    RectMask2D _localRectMask;

    public void Awake()
    {
        if (Application.isPlaying) {
            _localRectMask = GetComponent<RectMask2D>();
            _localRectMask.enabled = true;
        }
    }
}
