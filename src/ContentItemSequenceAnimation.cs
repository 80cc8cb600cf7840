/*
 * Moves a reward's content in and out with DOTween and fades its UI canvas, calling back the owner
 * when the intro and outro finish. Init must run first: it stores the callbacks and, through
 * ResetContent, records the resting Y and parks the content above the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Events;

public class ContentItemSequenceAnimation : MonoBehaviour
{
    private const float animationDuration = 0.35f;

    [Header("References")]
    [SerializeField] private RectTransform contentHolder;
    [SerializeField] private CanvasGroup uiCanvas;

    private Action OnIntroComplete;
    private Action OnOutroComplete;
    private float targetY;

    [SerializeField] private RectTransform screenSizeReference;

    public void Init(Action onIntroComplete, Action onOutroComplete)
    {

        OnIntroComplete = onIntroComplete;
        OnOutroComplete = onOutroComplete;
        // Replaces any serialized reference with this object's own RectTransform.
        screenSizeReference = gameObject.GetComponent<RectTransform>();

        ResetContent();
    }

    public void ResetContent()
    {
        // The resting Y is read from the current position, so this must run while the holder is at
        // rest. With a rect 1920 tall, the holder then starts at Y 2420.
        targetY = contentHolder.anchoredPosition.y;
        contentHolder.SetAnchoredPosY(screenSizeReference.rect.height + 500.0f);
        uiCanvas.alpha = 0;
    }

    public void AnimateIn()
    {
        contentHolder.
            DOAnchorPosY(targetY, animationDuration).
            SetEase(Ease.OutBack).
            OnComplete(() => OnIntroComplete?.Invoke());

        AnywhereCoroutine.Instance.StartCoroutine(AnimateUI(true));


    }

    /// <summary>
    /// Yields every frame until the fade stops, so callers can wait on it with yield return.
    /// </summary>
    public IEnumerator AnimateUI(bool show)
    {
        var uiAnim = uiCanvas.DOFade(show ? 1 : 0, animationDuration);

        while (uiAnim.IsPlaying())
        {
            yield return null;
        }
    }

    public void AnimateOut()
    {
        MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.greenBox);
        // Killing without completing drops the intro tween and its callback, so OnIntroComplete
        // does not fire once the outro has begun.
        contentHolder.DOKill();
        uiCanvas.DOKill();

        contentHolder.DOScale(Vector3.zero, animationDuration).SetEase(Ease.InBack);

        contentHolder
            .DOAnchorPosY(-screenSizeReference.rect.height * 0.5f, animationDuration)
            .SetEase(Ease.InBack)
            .OnComplete(() => OnOutroComplete?.Invoke());

        AnywhereCoroutine.Instance.StartCoroutine(AnimateUI(false));


    }
}
