/*
 * Holds one screen at a time by reparenting it under this object and remembering its former
 * parent, then fades and scales it with DOTween. SetScreen releases any held screen before taking
 * the new one, and ReleaseScreen returns it to the remembered parent. Animate acts only on the
 * held screen and raises inTransition until its tween finishes.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup), typeof(RectTransform))]
public class MainMenuNavigationScreenHolder : MonoBehaviour {
    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    private Transform previousParent;
    private Vector3 previousPos;

    // Will stop the next screen from being set if true.
    public bool inTransition = false;
    public HUBScreenController currentScreen { get; private set; }
    private void Awake() {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        rectTransform = gameObject.GetComponent<RectTransform>();
    }
    public void SetScreen(HUBScreenController newScreen) {
        if (currentScreen != null) {
            ReleaseScreen();
        }
        currentScreen = newScreen;
        previousParent = newScreen.transform.parent;
        previousPos = newScreen.transform.localPosition;
        newScreen.transform.SetParent(transform);
        newScreen.transform.ClearLocalTransform();
        newScreen.OnShow();
    }
    public void ReleaseScreen() {
        if (currentScreen == null) {
            return;
        }
        currentScreen.transform.SetParent(previousParent);
        currentScreen.transform.ClearLocalTransform();
        currentScreen = null;
    }
    public void Animate(HUBScreenController screen, float durationInSeconds, AnimationCurve alphaCurve, AnimationCurve scaleCurve, bool releaseOnComplete, bool snap = false) {
        // Calls for any screen other than the one currently held are ignored.
        if (screen == null || currentScreen == null) {
            return;
        }
        if (screen != currentScreen) {
            return;
        }
        // Scale goes to the screen's own animation holder when set; alpha always goes to this
        // holder's CanvasGroup.
        var targetTransform = screen.optionalAnimationHolder == null ? rectTransform : screen.optionalAnimationHolder;
        if (!snap) {
            float delta = 0.0f;
 
            // Drives delta from 0 to 1 over the duration and evaluates both curves at it; halfway
            // through, delta is 0.5.
            var tween = DOTween.To(() => delta,
                value => {
                    delta = value;
                    SetLerpValue(alphaCurve.Evaluate(delta), scaleCurve.Evaluate(delta), targetTransform);
                }, 1.0f, durationInSeconds);
            if (releaseOnComplete) {
                // Added before the reset handler below, so the screen is released first.
                tween.onComplete += ReleaseScreen;
            }
            inTransition = true;
            tween.onComplete += () => {
                inTransition = false;
                targetTransform.localScale = Vector3.one;
            };
        } else {
            // Snapping jumps to the curves' end values and neither sets inTransition nor releases
            // the screen.
            SetLerpValue(alphaCurve.Evaluate(1.0f), scaleCurve.Evaluate(1.0f), targetTransform);
        }
    }
    private void SetLerpValue(float alpha, float scale, RectTransform targetTransfrom) {
        this.canvasGroup.alpha = alpha;
        targetTransfrom.localScale = new Vector3(scale, scale, scale);
    }
}
