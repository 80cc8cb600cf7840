/*
 * Runs the end-of-match presentation. Show picks the winner and catchphrase, fills the stats
 * screen and starts a background fetch of end-game rewards. It then drives PlayOutroAnimation, a
 * coroutine that steps through the result banner, the victor's pose and catchphrase, the stats
 * page and the reward view, with each step waiting on a timer or a tap. The reward fetch and the
 * animation run side by side and meet through cached fields that the Set methods fill and push to
 * the reward view as values arrive. Continue ends the sequence by starting a transition to the
 * main menu, at most once per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using Newtonsoft.Json;
using RainierClientSDK.source.EndGameStats;
using RainierClientSDK.source.ExpansionChallenge;
using RainierClientSDK.source.Match;
using RainierClientSDK.source.PlayerController;
using RainierClientSDK.source.PlayerStats;
using RainierClientSDK.source.Prestige;
using RainierClientSDK.source.SeasonRank;
using SharedSDKUtils;
using LANNOLIX.Localization;
using UnityEngine;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using SharedLogicUtils.source.Services.Query.Responses;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PrestigeInfo = RainierClientSDK.source.Prestige.PrestigeQuery.PrestigeInfo;

public class MatchResultsScreenOverlay : MonoBehaviour
{
    /// <summary>
    /// Seconds waited before end-game stats are requested again.
    /// </summary>
    private const int RETRY_DELAY = 2;
    /// <summary>
    /// Total number of end-game stats requests, counting the first one; GetEndGameStats shows how
    /// the count is reached.
    /// </summary>
    private const int RETRY_ATTEMPTS = 3;

    // References set in editor
    [Header("Global References")]
    public BattleOutro outroController;
    [Header("Local References")]
    [SerializeField]
    private MatchResultsStats matchStatsScreen;

    [SerializeField]
    private AnimatedSetActive victorCatchphraseScreenVisibilityController;

    [SerializeField]
    private AnimatedSetActive screenAnim;
    
    public MatchRewardView rewards;

    [SerializeField]
    public LocText catchphraseTxt;

    [SerializeField]
    private RawImage winningAvatarDisplay;

    [SerializeField]
    private RenderTexture playerAvatarTex;

    [SerializeField]
    private RenderTexture opponentAvatarTex;

    [SerializeField]
    private Button returnToMainMenuButton;

    [SerializeField]
    private float sharedIntroAnimDuration = 1f;

    [SerializeField]
    private float resultSplashLingerDuration = 5f;

    [SerializeField]
    private float phraseScreenLingerDuration = 5f;

    [SerializeField]
    private float statsScreenLingerDuration = 5f;

    [SerializeField]
    private float prepPoseDelay = .1f;
    
    [SerializeField]
    private float avatarRotationAmount = 10f;

    // Flags and cached values
    private bool showing;

    private int currentState;

    /// <summary>
    /// Guards Continue so that repeated taps, or the tutorial path, cannot start a second scene
    /// transition.
    /// </summary>
    private bool beganTransitionToMainMenu;
    
    private SharedSDKUtils.PlayerDetails winningPlayer;
    
    private MatchLogic.GameplayType matchGameplayType;
    
    private PrestigeInfo cachedPrestigeInfo;
    
    private ExpansionChallengeProfileData cachedExpansionChallengeData;

    private int pendingCurrency;
    
    private AvatarCustomizationPlayerInventory _localPlayerCustomizationInventory;

    /// <summary>
    /// Starts true so that the wait after the catchphrase screen ends at once when no victory
    /// animation plays; it is false only while a frozen pose animation is pending.
    /// </summary>
    private bool animComplete = true;
    
    /// <summary>
    /// Set by a UI button through SetButtonTappedFlag so that WaitForTap can end without a screen
    /// click; it is cleared when that wait ends.
    /// </summary>
    private bool wasTappedViaButton;

    #region Setup and Display Functions
    /// <summary>
    /// p1Stats and p2Stats come in match-slot order and are swapped here, so the stats screen
    /// always receives the local player first.
    /// </summary>
    public void Show(bool won, string gameEndReasonLocID, MatchLogic.EndGameModification.PlayerEndGameStats p1Stats, MatchLogic.EndGameModification.PlayerEndGameStats p2Stats)
    {
        string catchphraseLocID = "";
        _localPlayerCustomizationInventory = ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations;

        showing = true;
        currentState = 0;
        
        winningAvatarDisplay.texture = won ? playerAvatarTex : opponentAvatarTex;

        // Runs on AnywhereCoroutine rather than on this component, so the fetch and its retries go
        // on independently of this object's own coroutines.
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(GetEndGameStats(0));

        var isLocalPlayer1 = NetworkMatchController.isPlayer1;
        // players[0] is player 1; for example, a local player 2 who won gets players[1], and one
        // who lost gets players[0].
        winningPlayer = won ? NetworkMatchController.currentMatch.players[isLocalPlayer1 ? 0 : 1] : NetworkMatchController.currentMatch.players[isLocalPlayer1 ? 1 : 0];
        matchGameplayType = NetworkMatchController.gameplayType;

        if (won)
        {
            // TryGetValue leaves catchphraseLocID null when the key is absent, so a missing, empty
            // or "none" catchphrase all fall through to a random phrase.
            if (!_localPlayerCustomizationInventory._currentOutfit.customizations.TryGetValue(AvatarCustomizationType.Catchphrase, out catchphraseLocID) ||
                string.IsNullOrEmpty(catchphraseLocID) ||
                catchphraseLocID.Equals("none"))
            {
                catchphraseLocID = ManagerSingleton<AvatarManager>.instance.GetRandomVictoryPhrase();
                if (!string.IsNullOrEmpty(catchphraseLocID) &&
                    !catchphraseLocID.Equals("none"))
                {
                    // The random pick is saved as the local player's own catchphrase, so later
                    // wins reuse it instead of rolling again.
                    ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations.SaveAvatarItemToInventoryAndService(AvatarCustomizationType.Catchphrase, catchphraseLocID);
                }
            }
        }
        else if (winningPlayer != null)
        {
            if (!winningPlayer.outfit.customizations.TryGetValue(AvatarCustomizationType.Catchphrase, out catchphraseLocID) ||
                string.IsNullOrEmpty(catchphraseLocID) ||
                catchphraseLocID.Equals("none"))
            {
                // For the opponent the random fallback is only displayed, not stored.
                catchphraseLocID = ManagerSingleton<AvatarManager>.instance.GetRandomVictoryPhrase();
            }
        }
        
        // The ID is still empty when the local player lost and winningPlayer is null, and in that
        // case the text is cleared.
        if (!string.IsNullOrEmpty(catchphraseLocID))
        {
            catchphraseTxt.SetTextByID(catchphraseLocID);
        }
        else
        {
            catchphraseTxt.SetTextDirect("");
        }

        matchStatsScreen.SetupStats(
            isLocalPlayer1 ? p1Stats : p2Stats,
            playerAvatarTex,
            isLocalPlayer1 ? p2Stats : p1Stats,
            opponentAvatarTex);
        
        // Started last so that the catchphrase and stats are in place before any screen of the
        // sequence appears.
        StartCoroutine(PlayOutroAnimation(won, gameEndReasonLocID));
    }

    public void Hide()
    {
        showing = false;
        screenAnim.Hide();
        outroController.HideBanner();
    }

    #endregion

    #region Data Retrieval Functions
    /// <summary>
    /// Polls the task each frame. On success it pushes currency, challenge XP, season rank XP and
    /// cached prestige info to the reward view; on a faulted task, or a response for another match,
    /// it retries.
    /// </summary>
    private IEnumerator GetEndGameStats(int attempt)
    {
        var getEndGameStatsTask = EndGameStats.GetEndGameStatsAsync(NetworkMatchController.currentMatchID, err => { });

        while (!getEndGameStatsTask.IsCompleted)
            yield return null;

        // IsFaulted is checked first, so Result is read only on a task that did not fault.
        var badResponse = getEndGameStatsTask.IsFaulted || !getEndGameStatsTask.Result.correctMatch;

        if (getEndGameStatsTask.IsFaulted)
        {
            foreach (var exception in getEndGameStatsTask.Exception.InnerExceptions)
            {
            }
        }

        // If the query returned server error, try again RETRY_ATTEMPTS time/s with some delay in between
        if (badResponse)
        {
            // With attempt starting at 0, the retries run at 1 and 2; the call at attempt 2
            // increments to 3 and stops, which gives three requests in all, each retry after a
            // two-second wait.
            if (++attempt < RETRY_ATTEMPTS) {
                yield return new WaitForSeconds(RETRY_DELAY);
                // The retry runs as a new coroutine, so this one ends right after starting it.
                AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(GetEndGameStats(attempt));
            }
        }
        else
        {
            SetPendingCurrency(getEndGameStatsTask.Result.pendingMatchSoftCurrency);
            SetExpansionChallengeData(getEndGameStatsTask.Result.expansionChallengeResponse.profileData);
            SetPlayerSeasonProgress();
            SetCurrentPrestigeInfo(RainierClientSDK.source.Prestige.Prestige.GetCachedInfo());
            ManagerSingleton<PlayerStatsManager>.instance.UpdateEndGameStats();
        }
    }
    
    /// <summary>
    /// Fetches prestige info and caches it, using a default PrestigeInfo on failure so that the
    /// reward view gets a value either way.
    /// </summary>
    private IEnumerator GetCurrentPrestigeInfo()
    {
        var getCurrentPrestigeTask = Prestige.GetPrestigeInfoAsync(err => { }, true);

        while (!getCurrentPrestigeTask.IsCompleted)
            yield return null;

        if (getCurrentPrestigeTask.IsFaulted)
        {
            foreach (var exception in getCurrentPrestigeTask.Exception.InnerExceptions)
            {
            }

            SetCurrentPrestigeInfo(new PrestigeInfo());
        }
        else
        {
            SetCurrentPrestigeInfo(getCurrentPrestigeTask.Result);
        }
    }

    /// <summary>
    /// Each Set method caches a value that PlayOutroAnimation reads when it builds the reward
    /// summary. It also refreshes the reward view if one is assigned, so data that arrives after
    /// the view is shown still updates it.
    /// </summary>
    private void SetCurrentPrestigeInfo(PrestigeInfo prestigeInfo)
    {
        cachedPrestigeInfo = prestigeInfo;
        
        if (rewards)
        {
            rewards.RefreshPlayerXP((int)cachedPrestigeInfo.PendingMatchExperience);
        }
    }
    
    /// <summary>
    /// A faulted task and an unsuccessful response both fall back to empty profile data.
    /// </summary>
    private IEnumerator GetExpansionChallengeData()
    {
        var task = RainierClientSDK.source.ExpansionChallenge.ExpansionChallenge.GetExpansionChallengeProfileData(response => { });

        while (!task.IsCompleted)
            yield return null;

        if (task.IsFaulted)
        {
            foreach (var exception in task.Exception.InnerExceptions)
            {
            }
            
            SetExpansionChallengeData(new ExpansionChallengeProfileData());
        }
        else if (!task.Result.success)
        {
            SetExpansionChallengeData(new ExpansionChallengeProfileData());
        }
        else
        {
            SetExpansionChallengeData(task.Result.profileData);
        }
    }

    private void SetExpansionChallengeData(ExpansionChallengeProfileData challengeProfileData)
    {
        cachedExpansionChallengeData = challengeProfileData;
        
        if (rewards)
        {
            rewards.RefreshChallengeXP(cachedExpansionChallengeData.expansionChallengePendingMatchXP);
        }
    }

    /// <summary>
    /// Calls SetPlayerSeasonProgress even on failure, in which case the view shows whatever
    /// SeasonRank.previousMatchExpDelta holds.
    /// </summary>
    private IEnumerator GetPlayerSeasonProgress()
    {
        var task = SeasonRank.UpdateSeasonRankInfoAsync(errorResponse => { });

        while (!task.IsCompleted)
            yield return null;

        if (task.IsFaulted)
        {
            foreach (var exception in task.Exception.InnerExceptions)
            {
            }
        }
        
        SetPlayerSeasonProgress();
    }

    /// <summary>
    /// Reads the rank XP delta from SeasonRank's static state rather than from a parameter.
    /// </summary>
    private void SetPlayerSeasonProgress()
    {
        if (rewards)
        {
            rewards.RefreshSeasonRankXP(SeasonRank.previousMatchExpDelta);
        }
    }

    /// <summary>
    /// A faulted request counts as zero pending currency.
    /// </summary>
    private IEnumerator GetPendingCurrency()
    {
        var task = PlayerStats.GetPendingMatchCurrencyAsync(errorResponse => { });

        while (!task.IsCompleted)
            yield return null;

        // This means that the task has failed
        if (task.IsFaulted)
        {
            foreach (var exception in task.Exception.InnerExceptions)
            {
            }

            SetPendingCurrency(0);
        }
        else
        {
            SetPendingCurrency(task.Result);
        }
    }

    private void SetPendingCurrency(int amount)
    {
        pendingCurrency = amount;
        
        if (rewards)
        {
            rewards.RefreshCoinsEarned(pendingCurrency);
        }
    }
    #endregion

    /// <summary>
    /// Each screen waits on WaitForSecondsOrTap or WaitForTap, so a tap during an intro calls the
    /// given skip callback and moves on to the next step. The match scene is unloaded only after
    /// the catchphrase screen, once any victory pose has finished.
    /// </summary>
    private IEnumerator PlayOutroAnimation(bool didWin, string gameEndReasonLocID)
    {
        MonoSingleton<MatchManager>.instance?.CloseEverythingForMatchEnd();
        ManagerSingleton<FXManager>.instance?.ProcessBoardEffects(
            didWin ? CustomBoardFXType.Victory : CustomBoardFXType.Loss, true);

        outroController.ShowMatchResultOverlay(didWin, gameEndReasonLocID);
        
        // A tap here jumps the banner animation to its end; the next wait then gives the banner
        // time to linger.
        yield return StartCoroutine(WaitForSecondsOrTap(sharedIntroAnimDuration, outroController.SkipToSequenceEnd));

        yield return StartCoroutine(WaitForSecondsOrTap(resultSplashLingerDuration, null));

        ManagerSingleton<AvatarManager>.instance?.SetAvatarViewMode(AvatarCameraViewMode.FullBody);

        // Only the winner's victory animation is played, whichever side won; didWin is passed
        // along with it.
        if (winningPlayer != null &&
            winningPlayer.outfit.customizations.TryGetValue(AvatarCustomizationType.VictoryAnim, out var victoryAnimLocId) &&
            !string.IsNullOrEmpty(victoryAnimLocId) &&
            !victoryAnimLocId.Equals("none"))
        {
            animComplete = false;
            ManagerSingleton<AvatarManager>.instance.FreezePoseAnimation(
                victoryAnimLocId,
                didWin,
                () => { animComplete = true; },
                false);

            // A short pause after starting the pose, before the screen is shown.
            yield return new WaitForSeconds(prepPoseDelay);
        }

        outroController.HideBanner();
        screenAnim.Show();
        // The local and opponent avatars are turned by opposite amounts, +10 and -10 with the
        // default value.
        ManagerSingleton<AvatarManager>.instance?.SetAvatarRotation(PlayerID.LOCAL, avatarRotationAmount);
        ManagerSingleton<AvatarManager>.instance?.SetAvatarRotation(PlayerID.OPPONENT, -avatarRotationAmount);
        victorCatchphraseScreenVisibilityController.Show();

        // Ends at once when no victory animation was started, because animComplete is then still
        // true.
        while (!animComplete)
            yield return null;

        // The high transition speed makes the catchphrase screen hide almost at once before the
        // stats page appears.
        victorCatchphraseScreenVisibilityController.SetTransitionSpeed(1000f);
        victorCatchphraseScreenVisibilityController.Hide();
        ManagerSingleton<AvatarManager>.instance.ResumeAvatarCameras(false);
        // Unloading here, after the pose has finished, keeps the match scene loaded through the
        // avatar sequence.
        UnloadMatch();

        matchStatsScreen.ShowStatsPage(didWin, gameEndReasonLocID);
        
        yield return StartCoroutine(WaitForSecondsOrTap(sharedIntroAnimDuration, matchStatsScreen.SkipToSequenceEnd));

        // The stats page stays up until a click or the button flag, with no timeout.
        yield return StartCoroutine(WaitForTap());
        
        matchStatsScreen.HideStatsPage();

        // Falls back to 0 if challenge data has not arrived yet; the prestige XP below does the
        // same.
        int challengeXP = cachedExpansionChallengeData?.expansionChallengePendingMatchXP ?? 0;
        if (rewards)
        {
            // Tutorial matches skip the reward view and go straight to Continue; with no reward
            // view assigned, the coroutine just ends without calling Continue.
            if (matchGameplayType != MatchLogic.GameplayType.tutorial) {
                rewards.SetupAndShow(new MatchRewardInfo(
                    pendingCurrency,
                    (int)(cachedPrestigeInfo?.PendingMatchExperience ?? 0),
                    SeasonRank.previousMatchExpDelta,
                    challengeXP));

                yield return StartCoroutine(WaitForSecondsOrTap(sharedIntroAnimDuration, rewards.SkipToSequenceEnd));
            }
            else {
                Continue();
            }
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Asks the match manager to clean up, then starts an async unload of each loaded scene named
    /// Match or Match_Landscape; the unloads finish on later frames.
    /// </summary>
    private static void UnloadMatch()
    {
        MonoSingleton<MatchManager>.instance?.CleanupMatch();
        for (var i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.name.Equals("Match") || scene.name.Equals("Match_Landscape"))
            {
                SceneManager.UnloadSceneAsync(scene);
            }
        }
    }

    /// <summary>
    /// Disables the return button, then fades out, runs LoadMainSceneAsync and fades back in,
    /// taking 0.1 s for each fade. Without the transition or game manager it loads the fallback
    /// main menu scene directly, with no avatar cleanup.
    /// </summary>
    public void Continue()
    {
        if (beganTransitionToMainMenu) return;
        beganTransitionToMainMenu = true;
        returnToMainMenuButton.interactable = false;
        
        
        
        if (ManagerSingleton<TransitionManager>.instance && ManagerSingleton<GameManager>.instance)
        {
            ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(
            TransitionType.FadeInOut,
            LoadMainSceneAsync(),
            fadeOutTime: .1f,
            fadeInTime: .1f);
        }
        else
        {
            SceneManager.LoadScene(GameManager.GetFallbackMainMenuSceneName());
        }
    }

    private IEnumerator LoadMainSceneAsync()
    {
        if (ManagerSingleton<AvatarManager>.instance)
        {
            ManagerSingleton<AvatarManager>.instance.CleanUpAvatarsForReturnToMainMenu();
        }
        
        yield return SceneManager.LoadSceneAsync(ManagerSingleton<GameManager>.instance.GetMainMenuSceneName());
    }
    
    /// <summary>
    /// Time is added after each yielded frame, so with time_s 1 at 60 frames per second the wait
    /// lasts about 60 frames. On a click-up it runs onTap and waits one more frame, so the next
    /// step starts on a later frame than the tap. It ignores the button flag.
    /// </summary>
    private IEnumerator WaitForSecondsOrTap(float time_s, Action onTap = null)
    {
        var t = 0f;
        while (t < time_s)
        {
            if (InputManager.IsClickUp())
            {
                onTap?.Invoke();
                yield return null;
                yield break;
            }

            yield return null;
            t += Time.deltaTime;
        }
    }

    public void SetButtonTappedFlag()
    {
        wasTappedViaButton = true;
    }

    /// <summary>
    /// Clears the button flag on exit so a stale tap cannot end the next wait, then waits one frame
    /// before returning.
    /// </summary>
    private IEnumerator WaitForTap()
    {
        while (!InputManager.IsClickUp() && !wasTappedViaButton)
        {
            yield return null;
        }

        wasTappedViaButton = false;

        yield return null;
    }
}
