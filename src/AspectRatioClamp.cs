/*
 * Keeps a RectTransform no wider than maxAspect (width over height) by turning the sibling
 * AspectRatioFitter on when the screen is wider and off otherwise. Awake applies it once, then
 * Update applies it again only on frames where ScreenAspectChanged sees a new screen size, tracked
 * in prevW and prevH.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(AspectRatioFitter))]
public class AspectRatioClamp : MonoBehaviour {
    [SerializeField]
    float maxAspect = 0.5625f;
    AspectRatioFitter fitter;
    int prevH;
    int prevW;

    /// <summary>
    /// Fetches the fitter on first use and caches it in the field, so later reads skip
    /// GetComponent.
    /// </summary>
    public AspectRatioFitter Fitter => fitter == null ? fitter = GetComponent<AspectRatioFitter>() : fitter;

    void Awake() {
        ConstrainAspectRatio();
    }

    void Update() {
        if (ScreenAspectChanged()) ConstrainAspectRatio();
    }

    /// <summary>
    /// Example: 1200x1920 gives 0.625, above the default 0.5625, so the fitter is enabled with
    /// ratio 0.5625; 1080x1920 gives exactly 0.5625, which is not greater, so an enabled fitter is
    /// turned off.
    /// </summary>
    void ConstrainAspectRatio() {
        float aspect = (float)Screen.width / Screen.height;

        if (aspect > maxAspect) {
            Fitter.enabled = true;
            Fitter.aspectRatio = maxAspect;
        } else if (Fitter.enabled) {
            // Zeroing sizeDelta after disabling drops the size the fitter had applied, leaving the
            // rect sized by its anchors alone.
            Fitter.enabled = false;
            (transform as RectTransform).sizeDelta = Vector2.zero;
        }
    }

    bool ScreenAspectChanged() {
        // prevW and prevH start at 0, so the first Update after Awake reports a change and
        // constrains once more.
        if (prevH != Screen.height || prevW != Screen.width) {
            prevH = Screen.height;
            prevW = Screen.width;
            return true;
        }

        return false;
    }
}
