/*
 * Runs one player's match clock in the sidebar. It counts locally each frame while enabled and
 * resynchronises to the server's remaining time whenever the match state or the selection state
 * changes. whichPlayer picks which PlayerInfo of the current match the clock follows, and that
 * PlayerInfo's timeActive flag starts or pauses the counting. In count-down mode, each change of
 * the seconds digit checks the configured threshold triggers and steps through fixed music
 * thresholds at 120, 30 and 0 seconds. On reaching zero the clock pauses, is clamped to zero and
 * fires the time-expired event.
 */
using RainierClientSDK;

using System;
using System.Collections.Generic;
using JetBrains.Annotations;

using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;

using UnityEngine;
using UnityEngine.Events;

public class BIO_PlayerClock : BIO_OptionalSidebarElement {
    [SerializeField] string initText = "--:--";

    [SerializeField] MatchManager.MatchState whichPlayer;
    [SerializeField] LocText timeDisplay;
    [SerializeField] UnityEvent timeExpiredCallback;

    public TimeSpan RemainingTime => remainingTime;
    TimeSpan remainingTime;

    [SerializeField] List<CountdownThresholdTrigger> thresholdTriggers = new List<CountdownThresholdTrigger>();
    /// <summary>
    /// Lowest server time accepted so far; starting at MaxValue lets the first server report
    /// through.
    /// </summary>
    [NonSerialized] public float lastServerRemainingTime = float.MaxValue;
    /// <summary>
    /// Seconds component at the last display refresh; the per-second work below runs only when this
    /// changes.
    /// </summary>
    int prev_s;
    double prev_total_s;
    /// <summary>
    /// Smallest value shown so far; UpdateTimeDisplay never shows a larger value than this.
    /// </summary>
    [NonSerialized] public double displayedTimeValue = float.MaxValue;
    /// <summary>
    /// Index of the next entry in thresholdTriggers; entries fire one at a time in list order, so
    /// they need descending secondsRemaining.
    /// </summary>
    int currThresholdIndex;

    /// <summary>
    /// Maps the current music threshold to the seconds at or below which the next one is entered:
    /// 120 enters TwoMinutesRemain, 30 enters ThirtySecondsRemain and 0 enters TimeExpired, whose
    /// negative infinity is never reached, so stepping ends there.
    /// </summary>
    Dictionary<TimerThreshold, float> thresholdTimesDict = new Dictionary<TimerThreshold, float> {
        {TimerThreshold.NoThresholdReached, 2 * 60},
        {TimerThreshold.TwoMinutesRemain, 30},
        {TimerThreshold.ThirtySecondsRemain, 0},
        {TimerThreshold.TimeExpired, float.NegativeInfinity}
    };
    ClockMode currMode;
    bool timerEnabled;

    [Serializable]
    public class ClockStartEvent : UnityEvent {}
    [SerializeField] ClockStartEvent onClockStart;

    [Serializable]
    public class ClockActiveEvent : UnityEvent<bool> {}
    [SerializeField] ClockActiveEvent onClockActiveStateChanged;

    [Serializable]
    public class ClockCountdownEvent : UnityEvent<BIO_PlayerClock> { }
    [Serializable]
    public class CountdownThresholdTrigger
    {
        public double secondsRemaining;
        public ClockCountdownEvent OnThresholdPassed;
    }
    
    private void Awake() {
        timeDisplay.SetTextDirect(initText);
    }

    public void SetupClock(float startVal_min, ClockMode mode = ClockMode.COUNT_DOWN) {
        currThresholdIndex = 0;
        // The value is converted with TimeSpan.FromSeconds, so it is read as seconds.
        remainingTime = TimeSpan.FromSeconds(startVal_min);
        timeDisplay.SetTextDirect(string.Format(@"{0:mm\:ss}", remainingTime));
        currMode = mode;
        
        // A freshly set up clock stays paused until the server reports its player's time as
        // active.
        PauseCountdown();
        if (onClockStart != null) { onClockStart.Invoke(); }
    }

    PlayerInfo LinkedPlayerInfo {
        get {
            // The turn state doubles as a player selector: LocalTurn follows the local player,
            // OpponentTurn follows the opponent, and any other value gives null, which makes every
            // update return early.
            switch (whichPlayer) {
                case MatchManager.MatchState.LocalTurn:
                    return MonoSingleton<MatchManager>.instance.currentMatch.myPlayerInfo;
                case MatchManager.MatchState.OpponentTurn:
                    return MonoSingleton<MatchManager>.instance.currentMatch.opPlayerInfo;
                default:
                    return null;
            }
        }
    }
    
    public void MatchStateChanged(MatchManager.MatchState whoseTurn) => UpdateMatchTimerStateForPlayer(LinkedPlayerInfo);

    void UpdateMatchTimerStateForPlayer([CanBeNull] PlayerInfo targetPlayerInfo) {
        // Early outs
        if (targetPlayerInfo == null || NetworkMatchController.currentMatchInfo == null || !NetworkMatchController.currentMatchInfo.matchStarted) {
            return;
        }

        // Update player's personal clock to server time
        if (lastServerRemainingTime > targetPlayerInfo.matchRemainingTime) {
            lastServerRemainingTime = targetPlayerInfo.matchRemainingTime;
            remainingTime = TimeSpan.FromSeconds(lastServerRemainingTime);
            UpdateTimeDisplay();
        }

        SetCountdownState(targetPlayerInfo.timeActive);
    }

    public void OnSelectionStateChanged(PlayerID player, bool isSelecting) => UpdateMatchTimerStateForPlayer(LinkedPlayerInfo);
    
    void SetCountdownState(bool isCounting) {
        timerEnabled = isCounting;
        // Disabling the component also stops Unity from calling Update, so a paused clock does no
        // per-frame work.
        enabled = isCounting;
        onClockActiveStateChanged?.Invoke(isCounting);
    }

    public void ResumeCountdown() { SetCountdownState(true); }
    
    public void PauseCountdown() { SetCountdownState(false); }
    
    public void AddTimeExpiredCallback(UnityAction onTimeExpired) {
        timeExpiredCallback.AddListener(onTimeExpired);
    }
    public void RemoveTimeExpiredCallback(UnityAction removeCallback) {
        timeExpiredCallback.RemoveListener(removeCallback);
    }

    /// <summary>
    /// Switches to the thirty-seconds music state, then back to the match's base music state five
    /// seconds later.
    /// </summary>
    void Play30SecondsRemainingStingerDelay()
    {
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_30sLeft);
        AnywhereCoroutine.Instance.YieldForSeconds(5f, true).ThenExecute(Command.Obtain(()=>
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.instance.initialMatchMusicState);
        }));
    }

    void Update() {
        if (!timerEnabled) { return; }

        // Unscaled delta time keeps the clock at real speed whatever Time.timeScale is.
        remainingTime = currMode == ClockMode.COUNT_DOWN ? 
            remainingTime.Subtract(TimeSpan.FromSeconds(Time.unscaledDeltaTime)) : 
            remainingTime.Add(TimeSpan.FromSeconds(Time.unscaledDeltaTime));
        if (prev_s != remainingTime.Seconds) {
            if (currMode == ClockMode.COUNT_DOWN)
            {
                double total_s = remainingTime.TotalSeconds;
                if (currThresholdIndex < thresholdTriggers.Count)
                {
                    var nextThreshold = thresholdTriggers[currThresholdIndex].secondsRemaining;
                    // Fires only when this tick crosses the threshold from above; example:
                    // threshold 10, previous total 10.02 and current 9.99 fire it.
                    if (prev_total_s > nextThreshold && total_s <= nextThreshold)
                    {
                        thresholdTriggers[currThresholdIndex].OnThresholdPassed.Invoke(this);
                        ++currThresholdIndex;
                    }

                    prev_total_s = total_s;
                }
                // Example: at 119.9 s in NoThresholdReached, 119.9 <= 120 advances to
                // TwoMinutesRemain and switches the music to the faster state.
                if (total_s <= thresholdTimesDict[currTimerThreshold])
                {
                    ++currTimerThreshold;
                    switch (currTimerThreshold) {
                        case TimerThreshold.TwoMinutesRemain:
                            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFaster);
                            GlobalAudioCollection.instance.initialMatchMusicState = GlobalAudioCollection.MusicState.BattleFaster;
                            break;
                        
                        case TimerThreshold.ThirtySecondsRemain:
                            Play30SecondsRemainingStingerDelay();
                            GlobalAudioCollection.instance.SetFinal30SecondsState(1);
                            GlobalAudioCollection.instance.isMatchFinal30Seconds = true;
                            break;
                        
                        case TimerThreshold.TimeExpired:
                            GlobalAudioCollection.instance.SetFinal30SecondsState(0);
                            break;
                    }
                }

                // Pausing also disables Update, so this block runs once per expiry.
                if (total_s <= 0) {
                    PauseCountdown();
                    remainingTime = TimeSpan.Zero;
                    timeExpiredCallback.Invoke();
                    if (whichPlayer == MatchManager.MatchState.OpponentTurn) {
                        UpdateTimeDisplay();
                    }
                }
            }
            prev_s = remainingTime.Seconds;
            UpdateTimeDisplay();
        }
    }

    void UpdateTimeDisplay() {
        // Example: after 45 s has been shown, a resync to 47 s changes remainingTime but the text
        // stays at 45.
        if (remainingTime.TotalSeconds <= displayedTimeValue) {
            displayedTimeValue = remainingTime.TotalSeconds;
            timeDisplay.SetTextDirect(string.Format(@"{0:mm\:ss}", remainingTime));
        }
    }

    private enum TimerThreshold
    {
        NoThresholdReached,    // > 2 minutes remaining; (120, ...]
        TwoMinutesRemain,               // < 2 minutes remaining; (30, 120]
        ThirtySecondsRemain,            // < 30 seconds remaining; (0, 30]
        TimeExpired            // < 0 seconds remaining; (-infinity, 0]
    }

    TimerThreshold currTimerThreshold = TimerThreshold.NoThresholdReached;

    public enum ClockMode {
        COUNT_DOWN,
        COUNT_UP,
    }
}
