/*
 * Scales this RectTransform so its size matches sourceRect, blending the width and height ratios
 * by widthOrHeight.
 */
using UnityEngine;
using RainierClientSDK;

[RequireComponent(typeof(RectTransform))]
public class RectResizeScaler : MonoBehaviour {
    RectTransform rectTransform;
    public RectTransform sourceRect;
    [Tooltip("0 = based all on width \n1 = based all on height")]
    [Range(0.0f, 1.0f)] public float widthOrHeight;
    public bool resizeOnStart = true;

    protected void Awake() {
        rectTransform = gameObject.GetComponent<RectTransform>();
    }

    protected void Start() {
        if (resizeOnStart) {
            Resize();
        }
    }

    public void Resize() {
        // The ratios compare against the already scaled size. For example, with a 200x100 source,
        // a 100x100 rect at scale 1 and a blend of 0.5, the width ratio is 2 and the height ratio
        // is 1, giving 1.5. Calling again then yields 1, so the scale stays put.
        float widthRatio = sourceRect.rect.width / (rectTransform.rect.width * rectTransform.localScale.x);
        float heightRatio = sourceRect.rect.height / (rectTransform.rect.height * rectTransform.localScale.y);
        // The width and height ratios are blended by widthOrHeight.
        float ratioToUse = Mathf.Lerp(widthRatio, heightRatio, widthOrHeight);
        // Multiplies all three axes of localScale by the same factor.
        rectTransform.localScale *= ratioToUse;
    }
}
