/*
 * Fires one event when its rect's height reaches minSize and another when it drops below it. The
 * last side is tracked in wasSmall so each crossing fires only once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RectHeightThresholdTrigger : MonoBehaviour
{
    #region Members
    [SerializeField]
    private UnityEvent OnCollectionLarge;

    [SerializeField]
    private UnityEvent OnCollectionSmall;

    [SerializeField]
    private float minSize = 100;

    private bool wasSmall;

    private RectTransform myRect;
    #endregion

    #region Functions
    void Awake()
    {
        myRect = (RectTransform)transform;
        wasSmall = IsSmall();
    }

    void OnRectTransformDimensionsChange()
    {
        // Size changes that arrive before Awake are ignored.
        if(myRect == null)
        {
            return;
        }

        if(wasSmall && !IsSmall())
        {
            OnCollectionLarge?.Invoke();
            wasSmall = false;
        }
        else if(!wasSmall && IsSmall())
        {
            OnCollectionSmall?.Invoke();
            wasSmall = true;
        }
    }

    private bool IsSmall()
    {
        // A height equal to minSize counts as large. With minSize 100, going from 120 to 90 fires
        // OnCollectionSmall, then going from 90 to 80 fires nothing.
        return myRect.rect.height < minSize;
    }
    #endregion
}
