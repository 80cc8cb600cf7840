/*
 * Covers the screen with a black canvas group that fades opaque, runs the work, then fades clear.
 * Each call starts its own coroutine and bumps a shared counter that InTransition reads. The
 * counter goes back down when that coroutine finishes, so overlapping transitions keep
 * InTransition true until the last one ends. The cover is built in Awake if none is assigned, and
 * it starts transparent.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen transitions: fades a full-screen cover in over fadeOutTime, runs the action (or the
/// routine to its end) while the screen is covered, then fades the cover away over fadeInTime.
/// </summary>
public class TransitionManager : ManagerSingleton<TransitionManager>
{
    [SerializeField] private CanvasGroup cover;

    protected override void Awake()
    {
        base.Awake();
        if (!cover)
        {
            var go = new GameObject("TransitionCover");
            go.transform.SetParent(transform, false);
            var canvas = go.AddComponent<Canvas>();
            // The highest sorting order a canvas can take, so the cover draws above canvases with
            // lower orders.
            canvas.sortingOrder = short.MaxValue;
            go.AddComponent<Image>().color = Color.black;
            cover = go.AddComponent<CanvasGroup>();
        }
        // Starts clear, with raycasts not blocked and the built cover inactive.
        SetCover(0f);
    }

    public void PerformTransitionAction(TransitionType type, Action action, float fadeOutTime, float fadeInTime)
    {
        // Counted before the coroutine starts, so InTransition is already true when this call
        // returns.
        runningTransitions++;
        StartCoroutine(Transition(type, Run(action), fadeOutTime, fadeInTime));
    }

    public void PerformTransitionAction(TransitionType type, IEnumerator routine, float fadeOutTime, float fadeInTime)
    {
        runningTransitions++;
        StartCoroutine(Transition(type, routine, fadeOutTime, fadeInTime));
    }

    private static IEnumerator Run(Action action)
    {
        // The action runs all at once, while the screen is fully covered.
        action?.Invoke();
        yield break;
    }

    private int runningTransitions;

    public bool InTransition()
    {
        return runningTransitions > 0;
    }

    private IEnumerator Transition(TransitionType type, IEnumerator work, float fadeOutTime, float fadeInTime)
    {
        try
        {
            // With None, both fades are skipped, but the work still runs and is still counted.
            bool fade = type != TransitionType.None;
            if (fade) yield return Fade(0f, 1f, fadeOutTime);
            // The nested routine runs to its end before the cover starts to clear.
            if (work != null) yield return work;
            if (fade) yield return Fade(1f, 0f, fadeInTime);
        }
        finally
        {
            runningTransitions--;
        }
    }

    private IEnumerator Fade(float from, float to, float duration)
    {
        // Unscaled time keeps fades running while Time.timeScale is zero; a duration of zero or
        // less skips the loop and snaps to the end value.
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            SetCover(Mathf.Lerp(from, to, t / duration));
            yield return null;
        }
        SetCover(to);
    }

    private void SetCover(float alpha)
    {
        cover.alpha = alpha;
        cover.blocksRaycasts = alpha > 0f;
        // The cover is deactivated only when it is its own object, so the manager is never
        // switched off.
        if (cover.gameObject != gameObject) cover.gameObject.SetActive(alpha > 0f);
    }
}
