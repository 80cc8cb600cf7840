/*
 * Colours a player's turn indicator along a gradient, easing toward the end at 1 when it becomes
 * that player's turn and toward 0 otherwise. Each turn change stops any running colour coroutine
 * and restarts from the current progress, so a reversal midway continues from the colour already
 * shown. The glow animation is enabled with its alpha reset to zero, and is enabled again once the
 * colour reaches the turn end.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class BIO_TurnIndicator : BIO_SidebarElement {
    [SerializeField] float duration;
    [SerializeField] Gradient colorChangeGradient;
    
    [SerializeField] Graphic turnIndicator;

    [SerializeField] MatchManager.MatchState whichPlayer;
    [SerializeField] Animation turnIndicatorGlow;

    Coroutine colorShiftAnim;
    float gradientProgress;
    
    Image indicatorGlowImg;

    public override void Initialize() {
        indicatorGlowImg = turnIndicatorGlow.GetComponent<Image>();
        SetIndicatorGlowVisibility(false);
    }

    public void MatchStateChanged(MatchManager.MatchState whoseTurn) {
        // The Setup state counts as nobody's turn, even when whichPlayer is set to Setup.
        SetTurn(this.whichPlayer == whoseTurn && whoseTurn != MatchManager.MatchState.Setup);
    }

    public void SetTurn(bool isPlayerTurn) {
        if (colorShiftAnim != null) { StopCoroutine(colorShiftAnim); }

        SetIndicatorGlowVisibility(isPlayerTurn);
        colorShiftAnim = StartCoroutine(ChangeColor(isPlayerTurn ? 1f : 0f));
    }

    void SetIndicatorGlowVisibility(bool isActive) {
        if (indicatorGlowImg == null) { return; }
        turnIndicatorGlow.enabled = isActive;
        indicatorGlowImg.SetAlpha(0);
    }

    IEnumerator ChangeColor(float gradientTarget) {
        float startGradientTime = gradientProgress;
        var clampedGradientTarget = Mathf.Clamp01(gradientTarget);
        // Time scales with the distance left: with duration 1 and progress 0.3 moving to 1, the
        // change takes 0.7 s, and zero distance skips the loop and sets the final colour at once.
        float transitionDuration = duration * Mathf.Abs(gradientProgress - clampedGradientTarget);


        for (float t = 0; t < transitionDuration; t+=Time.deltaTime) {
            gradientProgress = Mathf.Lerp(startGradientTime, clampedGradientTarget, t/transitionDuration);
            
            turnIndicator.color = colorChangeGradient.Evaluate(gradientProgress);
            yield return null;
        }
        turnIndicator.color = colorChangeGradient.Evaluate(clampedGradientTarget);
        colorShiftAnim = null;

        if (Mathf.Approximately(clampedGradientTarget, 1f)) {
            SetIndicatorGlowVisibility(true);
        }
    }
}
