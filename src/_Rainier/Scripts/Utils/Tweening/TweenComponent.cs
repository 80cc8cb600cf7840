/*
 * Runs a timed tween as a per-frame state machine and fires UnityEvents at each stage. Play resets
 * the clock and enters either the start delay or playback. Update then moves through start delay,
 * playback and end delay, ending in completion or a new loop; each phase is timed in seconds of
 * Time.deltaTime. Subclasses apply a normalized time from 0 to 1 in UpdateTween.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace _Rainier.Scripts.Utils.Tweening
{
    public class TweenComponent : MonoBehaviour
    {
        public UnityEvent OnStart;
        public UnityEvent OnStartedPlaying;
        public UnityEvent OnFinishedPlaying;
        public UnityEvent OnComplete;
        public UnityEvent OnStop;
        /// <summary>
        /// Relies on the order of TweenState: any state strictly between None and Complete counts
        /// as playing.
        /// </summary>
        public bool IsPlaying => state > TweenState.None && state < TweenState.Complete;

        [SerializeField] private float delayStart;
        [SerializeField] private float duration = 1f;
        [SerializeField] private float delayEnd;
        [SerializeField] private bool loop;
        [SerializeField] private bool preview;

        /// <summary>
        /// Seconds spent in the current phase; it is reset to 0 at each phase change, so any
        /// overshoot is dropped.
        /// </summary>
        private float playTime;
        private TweenState state;


        private void Update()
        {
            // Ticking preview in the inspector plays the tween once and then clears the flag.
            if (preview)
            {
                preview = false;
                Play();
            }

            if (!IsPlaying) return;

            switch (state)
            {
                case TweenState.Start:
                    playTime += Time.deltaTime;
                    if (playTime >= delayStart)
                    {
                        playTime = 0;
                        state = TweenState.Playing;
                        OnStartedPlaying?.Invoke();
                    }

                    break;

                case TweenState.Playing:
                    playTime += Time.deltaTime;
                    // On the last frame this value can exceed 1. For example, duration 1 with 0.3
                    // s frames gives 0.3, 0.6, 0.9 and then 1.2, before the snap to 1 below.
                    UpdateTween(playTime / duration);

                    if (playTime >= duration)
                    {
                        UpdateTween(1f);
                        playTime = 0;
                        state = TweenState.End;
                        OnFinishedPlaying?.Invoke();
                    }

                    break;

                case TweenState.End:
                    playTime += Time.deltaTime;

                    if (playTime >= delayEnd)
                    {
                        playTime = 0;
                        // A loop returns to the start delay without firing OnStart again, while
                        // OnComplete fires at the end of every pass.
                        if (loop)
                            state = TweenState.Start;
                        else
                            state = TweenState.Complete;

                        OnComplete?.Invoke();
                    }

                    break;
            }
        }

        public void Play()
        {
            Play(false);
        }

        public void Play(bool restart)
        {
            if (!restart && IsPlaying)
                return;

            playTime = 0;

            if (delayStart > 0)
            {
                state = TweenState.Start;
                OnStart?.Invoke();
            }
            else
            {
                state = TweenState.Playing;
                OnStart?.Invoke();
                OnStartedPlaying?.Invoke();
            }

            // Applies the first frame at once, even while the start delay is still running.
            UpdateTween(0);
        }

        public void ForceComplete()
        {
            UpdateTween(1);

            // Steps state up by one per pass and fires the event of each skipped stage. From None
            // that means OnStart, OnStartedPlaying, OnFinishedPlaying and then OnComplete; loop is
            // not consulted here.
            while (state < TweenState.Complete)
            {
                switch (state)
                {
                    case TweenState.Start:
                        OnStartedPlaying?.Invoke();
                        break;

                    case TweenState.Playing:
                        OnFinishedPlaying.Invoke();
                        break;

                    case TweenState.End:
                        OnComplete?.Invoke();
                        break;

                    case TweenState.Complete:
                        break;

                    case TweenState.None:
                        OnStart?.Invoke();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                ++state;
            }
        }

        public void Stop()
        {
            // Unlike ForceComplete, this leaves the target where it is and fires only OnStop.
            state = TweenState.Complete;
            OnStop?.Invoke();
        }


        protected virtual void UpdateTween(float normalizedTime)
        {
        }
    }
}
