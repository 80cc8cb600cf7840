/*
 * Shows and hides a header by tweening its RectTransform height with DOTween. Deactivate saves the
 * current nonzero height and tweens to 0, and Activate tweens back to the saved height, which is
 * 100 before the first Deactivate.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MainMenuHeader : HUBGroupController
{
    public float animatoinDurationInSeconds = 0.2f;

    float lastKnownHeight = 100f;

    protected override void Awake()
    {        
        base.Awake();
        rectTransform = GetComponent<RectTransform>();
    }

    public override void Activate()
    {                       
        SetHeight(lastKnownHeight);
    }

    public override void Deactivate()
    {              
        // The height is saved only while it is positive, so a second Deactivate keeps the earlier
        // height instead of saving 0.
        if (rectTransform.sizeDelta.y > 0)
            lastKnownHeight = rectTransform.sizeDelta.y;
        SetHeight(0);
    }

    public void SetHeight(float pixelHeight)
    {
        // The getter reads the live height, so each tween starts from wherever the header
        // currently is.
        DOTween.To(
            () => rectTransform.sizeDelta.y,
            x => {
                var newSize = rectTransform.sizeDelta;
                newSize.y = x;
                rectTransform.sizeDelta = newSize;
            },
            pixelHeight,
            animatoinDurationInSeconds
        );
    }
}
