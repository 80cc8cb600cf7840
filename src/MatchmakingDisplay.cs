/*
 * Moves a deck display group between a play layout and an overlay layout by reparenting it under
 * placeholder RectTransforms. OpenOverlay carries the group's play-layout position over to the
 * overlay parent and then animates it into the overlay target. CloseOverlay snaps it back to the
 * play target at once.
 */
using System.Collections;
using LANNOLIX.Localization.Impl;
using UnityEngine;

public class MatchmakingDisplay : MonoBehaviour
{
    [SerializeField]
    private RectTransform deckDisplayGroup;
    [SerializeField]
    private RectTransform fullscreenPos_Play;
    [SerializeField]
    private RectTransform targetPos_Play; // initial position
    [SerializeField]
    private RectTransform fullscreenPos_Overlay;
    [SerializeField]
    private RectTransform targetPos_Overlay;

    [SerializeField]
    private AnimatedSetActive successAnimation;

    [SerializeField]
    private AnimationCurve animCurve;
    [SerializeField]
    private float animDuration = 0.5f;
    private Coroutine isAnimating = null;

    public void OpenOverlay()
    {
        if (isAnimating != null)
        {
            StopCoroutine(isAnimating);
        }

        // Parenting to fullscreenPos_Play first reads the position relative to that parent. The
        // same position is then applied under fullscreenPos_Overlay, so the group starts from the
        // matching spot before it moves under targetPos_Overlay.
        deckDisplayGroup.SetParent(fullscreenPos_Play);
        Vector2 previousPos = deckDisplayGroup.anchoredPosition;
        deckDisplayGroup.SetParent(fullscreenPos_Overlay);
        deckDisplayGroup.anchoredPosition = previousPos;
        deckDisplayGroup.SetParent(targetPos_Overlay);

        isAnimating = StartCoroutine(MoveDisplayGroup());
    }

    public void CloseOverlay()
    {
        deckDisplayGroup.SetParent(targetPos_Play);
        deckDisplayGroup.anchoredPosition = Vector2.zero;
        deckDisplayGroup.localScale = Vector3.one;
    }

    public void MatchmakingSuccess()
    {
        successAnimation.Show();
    }

    /// <summary>
    /// Lerps position to the parent's zero and scale to one over animDuration, then sets the end
    /// values exactly because the time step rarely lands on animDuration. Finally it clears
    /// isAnimating so OpenOverlay knows nothing is running.
    /// </summary>
    private IEnumerator MoveDisplayGroup()
    {
        Vector2 startPos = deckDisplayGroup.anchoredPosition;
        Vector2 endPos = Vector2.zero;

        Vector3 startScale = deckDisplayGroup.localScale;
        Vector3 endScale = Vector3.one;

        for (float x = 0f; x < animDuration; x += Time.smoothDeltaTime)
        {
            deckDisplayGroup.anchoredPosition = Vector2.Lerp(startPos, endPos, animCurve.Evaluate(x / animDuration));
            deckDisplayGroup.localScale = Vector3.Lerp(startScale, endScale, animCurve.Evaluate(x / animDuration));
            yield return null;
        }

        deckDisplayGroup.anchoredPosition = endPos;
        deckDisplayGroup.localScale = endScale;

        isAnimating = null;
    }
}
