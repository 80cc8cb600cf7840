/*
 * Base class for sidebar elements that can be switched on and off: hiding sets the RectTransform
 * height to zero at once, and showing starts a coroutine on the shared runner that eases the
 * height up to elementHeight along openCurve over openDuration. Initialize must run first so that
 * the RectTransform is cached.
 */
using System.Collections;

using JetBrains.Annotations;

using RainierClientSDK;

using LANNOLIX.Coroutines;

using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class BIO_OptionalSidebarElement : BIO_SidebarElement {
    public string OptionKey => optionKey;
    
    [SerializeField] string optionKey = "";
    [SerializeField] float openDuration = 0.5f;
    [SerializeField] AnimationCurve openCurve;
    
    [SerializeField] float elementHeight = 70;
    
    public bool IsInUse { get; private set; }
    private RectTransform myRect;
    /// <summary>
    /// Incremented on every visibility change; a running open animation stops when it sees a
    /// different value, so a hide or a newer show cancels it.
    /// </summary>
    private int animationVersion;

    public override void Initialize() {
        myRect = transform as RectTransform;
    }

    public void SetElementVisibility(bool isVisible) {
        IsInUse = isVisible;
        animationVersion++;
        if (isVisible) {
            AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(InitializeAnimation());
        }
        else {
            SetElementHeight(0);
        }
    }
    private void SetElementHeight(float newSizeDeltaY) => myRect.SetSizeDeltaY(newSizeDeltaY);
    
    IEnumerator InitializeAnimation() {
        float startPos = 0;
        float endPos = elementHeight;
        int version = animationVersion;
        // Example: with openDuration 0.5 and t at 0.25, the curve is sampled at 0.5 and its result
        // picks the point between 0 and elementHeight.
        for (float t = 0; t < openDuration; t+=Time.smoothDeltaTime) {
            SetElementHeight(Mathf.Lerp(startPos, endPos, openCurve.Evaluate(t/openDuration)));
            
            yield return null;
            if (version != animationVersion) yield break;
        }
        SetElementHeight(endPos);
    }
}
