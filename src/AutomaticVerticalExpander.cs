// The game's own UI: a panel that animates its height open, retracted or hidden and reports where it is in that motion.
using System;
using System.Collections;
using UnityEngine;

public class AutomaticVerticalExpander : MonoBehaviour
{
    public enum MotionState
    {
        NO_MOVEMENT,
        OPENING,
        OPEN,
        CLOSING,
        CLOSED,
    }

    [SerializeField] private RectTransform target;
    [SerializeField] private float expandedHeight = 600f;
    [SerializeField] private float retractedHeight = 100f;
    [SerializeField] private float hiddenHeight = 0f;
    [SerializeField] private float duration = 0.25f;

    private Coroutine motion;
    /// <summary>
    /// Counts calls to Move, and Finish sets the done state only when its id is still the latest.
    /// For example, if AutoRetract's callback calls AutoExpand, motionId moves on and the state is
    /// OPENING; the retract's Finish then sees an older id and leaves OPENING alone instead of
    /// writing CLOSED.
    /// </summary>
    private int motionId;

    public MotionState CurrMotionState { get; private set; } = MotionState.NO_MOVEMENT;

    private RectTransform Target => target ? target : (RectTransform)transform;

    public void AutoExpand()
    {
        Move(expandedHeight, MotionState.OPENING, MotionState.OPEN, null);
    }

    /// <summary>
    /// Closes to the retracted height; the callback runs when the motion ends, before the state becomes CLOSED.
    /// </summary>
    public void AutoRetract(Action onComplete = null)
    {
        Move(retractedHeight, MotionState.CLOSING, MotionState.CLOSED, onComplete);
    }

    public void AutoHide()
    {
        Move(hiddenHeight, MotionState.CLOSING, MotionState.CLOSED, null);
    }

    private void Move(float height, MotionState moving, MotionState done, Action onComplete)
    {
        // Stopping the running motion means its Finish never runs, so the callback passed to a
        // replaced AutoRetract is dropped.
        if (motion != null) StopCoroutine(motion);
        motion = null;
        int id = ++motionId;
        CurrMotionState = moving;
        // A coroutine can't run on an inactive or disabled behaviour, so here the panel jumps to
        // the height and finishes at once.
        if (!isActiveAndEnabled)
        {
            SetHeight(height);
            Finish(id, moving, done, onComplete);
            return;
        }
        motion = StartCoroutine(Animate(id, height, moving, done, onComplete));
    }

    private IEnumerator Animate(int id, float height, MotionState moving, MotionState done, Action onComplete)
    {
        // The motion starts from the current height, so reversing mid-motion continues smoothly.
        // For example, retracting from 100 to 600 and expanding halfway through starts at 350.
        float start = Target.sizeDelta.y;
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            SetHeight(Mathf.Lerp(start, height, t / duration));
            yield return null;
        }
        // The loop can stop short of the end (and is skipped when duration is 0), so the exact
        // height is set here.
        SetHeight(height);
        // Cleared before Finish, so a Move started from the callback doesn't stop a coroutine that
        // has already ended.
        motion = null;
        Finish(id, moving, done, onComplete);
    }

    private void Finish(int id, MotionState moving, MotionState done, Action onComplete)
    {
        onComplete?.Invoke();
        if (id == motionId && CurrMotionState == moving) CurrMotionState = done;
    }

    private void SetHeight(float height)
    {
        Vector2 size = Target.sizeDelta;
        Target.sizeDelta = new Vector2(size.x, height);
    }
}
