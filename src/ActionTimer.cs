/*
 * Shows a countdown for the local player's remaining operation time and fires callbacks when it
 * runs out. StartTimer reads the remaining time from the current match info. Unless that time is
 * zero, it cancels any running countdown through StopTimer and runs RunActionTimer on the shared
 * AnywhereCoroutine runner rather than on this component. The coroutine stays hidden until only
 * lowTimeThreshold_s seconds remain, then drives the meter, text and audio, flashes on timeout and
 * invokes the callbacks. isTimerAudioVisible records whether timer audio was switched on, so
 * StopTimer knows whether to restore the music state.
 */
using System.Collections;
using _Rainier.Scripts.Decorators;
using LANNOLIX.Coroutines;
using LANNOLIX.Extensions;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ActionTimer : MonoBehaviour 
{
    [SerializeField] private float lowTimeThreshold_s = 15f;
    [SerializeField] private float flashOnDuration = 0.3f;
    [SerializeField] private float flashOffDuration = 0.01f;
    [SerializeField] private int numFlashes = 2;

    private Coroutine actionTimerCoroutine;
    private float forcedTimerDuration = 10.0f;
    [SerializeField] private Animator timerVisibilityController;
    [SerializeField] private Animation timerFlashAnims;
    [SerializeField] private Image actionTimerMeter;
    [SerializeField] private LocText actionTimerText;
    [SerializeField] private CanvasGroup flashUI;

    private bool isTimerAudioVisible;
    
    private int visibilityHash;
    /// <summary>
    /// Animator parameter hash for "Visible", computed on first read and cached; zero marks it as
    /// not yet computed.
    /// </summary>
    public int VisibilityHash
    {
        get
        {
            if (visibilityHash != 0) { return visibilityHash; }
            return visibilityHash = GetVisibilityHash();
        }
    }

    private bool forceEnableTimer;
    private bool forceTimeout;

    void Awake() 
    {
        RegisterDebugCommands_CONDITIONAL();
    }

    private static readonly string TimerDbgPath = "Debug MatchCommands/Timer/{0}";

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    private void RegisterDebugCommands_CONDITIONAL()
    {
    }

    /// <summary>
    /// onTimeExpiredImmediateEvent runs as soon as the display reaches zero, before the flashes.
    /// onTimeExpiredEvent runs after the flashes and is invoked without a null check, so it must
    /// not be null.
    /// </summary>
    public void StartTimer(System.Action onTimeExpiredEvent, System.Action onTimeExpiredImmediateEvent = null)
    {
        isTimerAudioVisible = false;

        var timerSpan = NetworkMatchController.currentMatchInfo.myPlayerInfo.operationRemainingTime;

        // With zero remaining time nothing changes: a countdown already running is left alone and
        // no new one starts.
        if(timerSpan == 0)
        {
            return;
        }

        StopTimer();
        actionTimerCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(RunActionTimer(timerSpan, onTimeExpiredEvent, onTimeExpiredImmediateEvent));
    }

    public void StopTimer()
    {
        // The audio parameter returns to ambient on every call, even when no countdown is running.
        ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();
        
        if (actionTimerCoroutine != null)
        {
            // Music state is restored only if UpdateTimeDisplays had switched the timer audio on.
            if (isTimerAudioVisible)
            {
                GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.instance.initialMatchMusicState);
                GlobalAudioCollection.instance.ResetEOTIfStateInactive(GlobalAudioCollection.EvolutionOrTimerState.Evolution);
            }

            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(actionTimerCoroutine);
        }

        actionTimerCoroutine = null;

        if(timerVisibilityController)
        {
            timerVisibilityController.SetBool(VisibilityHash, false);
        }

        timerFlashAnims.Stop();
    }

    private IEnumerator RunActionTimer(float duration, System.Action onTimeExpiredEvent, System.Action onTimeExpiredImmediateEvent)
    {
        // Wait for the timer to hit lowTimeThreshold_s on the UI (don't start too early)
        float timeBeforeImage = duration - lowTimeThreshold_s;
        // Time accumulates from smoothDeltaTime each frame. Example: a duration of 40 with a
        // threshold of 15 waits about 25 seconds. A duration of 15 or less skips the wait and
        // shows the timer at once.
        for (float t = 0; t < timeBeforeImage; t += Time.smoothDeltaTime)
        {
            yield return null;
        }

        timerVisibilityController.SetBool(VisibilityHash, true);

        if (GlobalAudioCollection.instance.playerPlayedFirstActive)
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFastest);
            if (!GlobalAudioCollection.instance.isMatchFinal30Seconds)
            {
                GlobalAudioCollection.instance.SetEvolutionOrTimerState(GlobalAudioCollection.EvolutionOrTimerState.Timer);
            }
        }

        // Set timer duration
        float totalTime = Mathf.Min(duration, lowTimeThreshold_s);

        // While timer not done, update display for x:xx countdown
        float remainingTime = totalTime;

        timerFlashAnims.Play("ActionTimer_Flash_Idle");

        // The meter starts full because totalTime is min(duration, lowTimeThreshold_s), so a 10
        // second duration counts down from 10 rather than from 15.
        while (remainingTime > 0)
        {
            UpdateTimeDisplays(remainingTime, totalTime);

            yield return null;

            remainingTime -= Time.smoothDeltaTime;
        }

        // Show the 0:00 text
        UpdateTimeDisplays(0, totalTime);
        
        onTimeExpiredImmediateEvent?.Invoke();

        // Flash ui
        yield return PlayTimeExpiredFeedback();

        timerVisibilityController.SetBool(VisibilityHash, false);

        onTimeExpiredEvent();
        // Clearing the handle after completion means a later StopTimer skips stopping the
        // coroutine and resetting the music.
        actionTimerCoroutine = null;
    }

    private int GetVisibilityHash()
    {
        return Animator.StringToHash("Visible");
    }

    private void UpdateTimeDisplays(float remainingTime, float totalTime)
    {
        // this is where we play the timer loop sound
        if (!isTimerAudioVisible && remainingTime < lowTimeThreshold_s)
        {
            // Timer audio is switched on once per countdown. Example: a 40 second timer first
            // calls this with remainingTime 15, which equals the threshold and takes the ambient
            // branch; on the next frame, below 15, it switches to timer audio.
            ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimer(RainierAudioParam.EvolveOrTimerParam.Timer);
            isTimerAudioVisible = true;
        }
        else if (remainingTime >= lowTimeThreshold_s)
        {
            isTimerAudioVisible = false;
            ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();
        }

        // Fill in circle
        float percentTimeLeft = (remainingTime / totalTime);
        // Fraction of the visible countdown left; for example, 7.5 of 15 seconds fills half the
        // meter.
        actionTimerMeter.fillAmount = percentTimeLeft;

        // Update timer text
        actionTimerText.SetTextDirect(string.Format("{0:0.00}", remainingTime));
        
        // Keeps the flash layer fully visible while counting, since the timeout flashes set its
        // alpha to 0.
        flashUI.alpha = 1f;
    }

    /// <summary>
    /// Logic to play the "Time is out" slash effect
    /// </summary>
    private IEnumerator PlayTimeExpiredFeedback()
    {
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.instance.initialMatchMusicState);
        GlobalAudioCollection.instance.ResetEOTIfStateInactive(GlobalAudioCollection.EvolutionOrTimerState.Evolution);
        WaitForSeconds flashOffWait = new WaitForSeconds(flashOffDuration);
        WaitForSeconds flashOnWait = new WaitForSeconds(flashOnDuration);

        timerFlashAnims.Play("ActionTimer_Flash_Timeout");

        int flashCount = 0;
        // Each flash hides flashUI for flashOffDuration and then shows it, pausing flashOnDuration
        // between flashes but not after the last. The defaults of 2 flashes give off 0.01, on 0.3,
        // off 0.01, then visible: about 0.32 seconds.
        while (flashCount < numFlashes)
        {
            flashUI.alpha = 0f;

            yield return flashOffWait;

            flashUI.alpha = 1f;

            if (flashCount < numFlashes - 1)
            {
                yield return flashOnWait;
            }
            flashCount++;
        }
    }
}
