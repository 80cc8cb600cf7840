/*
 * Fades a CanvasGroup in or out over 0.2 s, and opens professor tooltips for coins, gems and trade
 * credits. SetDisplay interrupts any running fade, while ToggleDisplay ignores calls during a
 * fade. isOn changes only when a fade completes. Tooltips are suppressed when a top HUD is
 * assigned and its allow flag is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayCurrencyDisplay : MonoBehaviour
{

    /// <summary>
    /// Starts true, so the first ToggleDisplay fades out.
    /// </summary>
    private bool isOn = true;
    [Header("Optional References")]
    [SerializeField]
    public HUBTopController_L topHud = null;
    private CanvasGroup mCG;    // Main canvas group
    private Coroutine isAnimating;

    void Start()
    {
        mCG = GetComponent<CanvasGroup>();
    }

    public void SetDisplay(bool isOn)
    {
        if (isAnimating != null) StopCoroutine(isAnimating);
        // The new fade starts from the current alpha, so an interrupted fade continues smoothly
        // from where it stopped.
        isAnimating = StartCoroutine(FadeAnim(isOn));
    }

    public void ToggleDisplay()
    {
        if (isAnimating != null) return;
        isAnimating = StartCoroutine(FadeAnim(!isOn));
    }

    IEnumerator FadeAnim(bool toOn)
    {
        float startA = mCG.alpha;
        float endA = (toOn) ? 1 : 0;
        float duration = 0.2f;
        // Start animation
        mCG.interactable = false;
        for(float t=0; t<duration; t+=Time.smoothDeltaTime)
        {
            // For example, fading out from alpha 1 halfway through 0.2 s gives alpha 0.5.
            mCG.alpha = Mathf.Lerp(startA, endA, t / duration);
            yield return null;
        }
        // End animation, set to end state.
        mCG.alpha = endA;
        if (toOn) mCG.interactable = true;
        isOn = toOn;
        isAnimating = null;
    }

    public void ActivateCoinTooltip()
    {
        if (topHud != null && !topHud.allow) return;
        OverlayManager.instance.professorTooltip.ActivateWithText("tooltip_coins");
    }

    public void ActivateGemTooltip()
    {
        if (topHud != null && !topHud.allow) return;
        OverlayManager.instance.professorTooltip.ActivateWithText("tooltip_gems");
    }

    public void ActivateTraderTooltip()
    {
        if (topHud != null && !topHud.allow) return;
        OverlayManager.instance.professorTooltip.ActivateWithText("tooltip_tradecredits");
    }
}
