/*
 * Drives the match HUD sidebar that holds both players' info groups and the end-turn button.
 * RegisterCallbacks connects the match manager's match-state, selection and single-use-action
 * events, and the two prize controllers' count events, straight to the child widgets, so later
 * updates reach them without passing through this class. Visibility is reference counted: each
 * SetVisibility(false) adds one hider and each SetVisibility(true) removes one, and one
 * end-of-frame coroutine applies the result to the animator. Board inspection mode overrides the
 * count and forces the sidebar visible until it is switched off.
 */
using RainierClientSDK;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using LANNOLIX;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.TimedUtils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class BIO_HUD_MatchInfoSidebar : MonoBehaviour, IMatchManagerCallbackListener {
    /// <summary>
    /// Hashed once so each SetBool call avoids hashing the parameter name.
    /// </summary>
    static readonly int VisibleAnimKey = Animator.StringToHash("Visible");
    /// <summary>
    /// One wait object is shared by every end-of-frame visibility coroutine instead of being
    /// allocated per call.
    /// </summary>
    WaitForEndOfFrame endOfFrameWaiter = new WaitForEndOfFrame();

    [Header("Controlled Elements")]
    [SerializeField] BIO_Group_PlayerInfo localPlayerInfo;
    public BIO_Group_PlayerInfo Local => localPlayerInfo;
    [SerializeField] BIO_Group_PlayerInfo opponentPlayerInfo;
    public BIO_Group_PlayerInfo Oppo => opponentPlayerInfo;
    [SerializeField] BIO_EndTurnButton endTurnButton;
    public BIO_EndTurnButton EndTurnButton => endTurnButton;
    [SerializeField] Animator visibilityAnimator;

    [Header("Event/Data Providers")]
    [SerializeField] PrizeController playerPrizeController;
    [SerializeField] PrizeController opponentPrizeController;

    /// <summary>
    /// Non-null while an end-of-frame visibility update is pending, which stops a second one from
    /// starting in the same frame.
    /// </summary>
    Coroutine delayedVisibilityUpdate;
    /// <summary>
    /// Number of outstanding hide requests; the animator's Visible flag is set to true only when
    /// this is zero.
    /// </summary>
    int hiderCount;
    /// <summary>
    /// While true, hider-count changes are still recorded but are not applied to the animator.
    /// </summary>
    bool isInBoardInspection;

    /// <summary>
    /// The two clocks read their starting time from the MatchManager singleton's current match, so
    /// that match must already exist when this runs.
    /// </summary>
    public void RegisterCallbacks(MatchManager matchManager) {
        localPlayerInfo.PlayerClock.SetupClock(MonoSingleton<MatchManager>.instance.currentMatch.myPlayerInfo.matchRemainingTime);
        opponentPlayerInfo.PlayerClock.SetupClock(MonoSingleton<MatchManager>.instance.currentMatch.myPlayerInfo.matchRemainingTime);
        matchManager.AddSingleUseActionAvailableCallback(localPlayerInfo.ToggleSingleUseTokenFlipStatus, PlayerID.LOCAL);
        matchManager.AddSingleUseActionAvailableCallback(opponentPlayerInfo.ToggleSingleUseTokenFlipStatus, PlayerID.OPPONENT);
        matchManager.AddMatchStateChangedCallback(localPlayerInfo.TurnIndicator.MatchStateChanged);
        matchManager.AddMatchStateChangedCallback(opponentPlayerInfo.TurnIndicator.MatchStateChanged);
        matchManager.AddMatchStateChangedCallback(localPlayerInfo.PlayerClock.MatchStateChanged);
        matchManager.AddMatchStateChangedCallback(opponentPlayerInfo.PlayerClock.MatchStateChanged);
        matchManager.AddMatchStateChangedCallback(endTurnButton.OnMatchStateChanged);
        matchManager.AddSelectionStateChangedCallback(localPlayerInfo.PlayerClock.OnSelectionStateChanged);
        matchManager.AddSelectionStateChangedCallback(opponentPlayerInfo.PlayerClock.OnSelectionStateChanged);
        playerPrizeController.AddPrizeCountChangedCallback(localPlayerInfo.PrizeCounter.UpdatePrizeCount);
        opponentPrizeController.AddPrizeCountChangedCallback(opponentPlayerInfo.PrizeCounter.UpdatePrizeCount);
    }

    public void SetupSidebarFromMatchSettings(MatchLogic.GameplayType gameType, MatchLogic.GameMode format) {
        // Counts as one show request, so it cancels one earlier hide or leaves the count at zero.
        SetVisibility(true);
        localPlayerInfo.SetupPlayerSidebarForMatch(gameType, format);
        opponentPlayerInfo.SetupPlayerSidebarForMatch(gameType, format);
    }

    public void SetVisibility(bool isVisible, bool suppressRefresh = false) {
        // Example: two hides give 2, then one show gives 1 and the sidebar stays hidden; a show at
        // 0 gives -1, which is clamped back to 0 below, so extra shows never cancel later hides.
        hiderCount += isVisible ? -1 : 1;
        if (hiderCount < 0) {
            hiderCount = 0;
        }

        // With suppressRefresh the count changes but the animator is left alone until a later
        // unsuppressed call or a reset applies it.
        if (delayedVisibilityUpdate == null && !suppressRefresh) {
            delayedVisibilityUpdate = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(UpdateVisibilityAtEndOfFrame());
        }
    }
    public static void RegisterDebugCommands() { }
    static void DEBUG_ResetVisibility() {
        if (MonoSingleton<MatchManager>.instance && MonoSingleton<MatchManager>.instance.MatchInfoSidebar) {
            MonoSingleton<MatchManager>.instance.MatchInfoSidebar.ResetVisibility();
        }
        else {
            Debug.Log("You aren't in a match, and can't do this right now.");
        }
    }
    /// <summary>
    /// Drops every hide request and applies the result at once instead of waiting for the end of
    /// the frame.
    /// </summary>
    void ResetVisibility() {
        hiderCount = 0;
        UpdateVisibilityBasedOnHiderCount();
        delayedVisibilityUpdate = null;

        EndTurnButton.Refresh();
    }
    IEnumerator UpdateVisibilityAtEndOfFrame() {
        yield return endOfFrameWaiter;

        UpdateVisibilityBasedOnHiderCount();
        delayedVisibilityUpdate = null;
    }
    void UpdateVisibilityBasedOnHiderCount() {
        // Board inspection owns the Visible flag; the stored count is applied again when
        // inspection ends.
        if (isInBoardInspection) {
            return;
        }
        visibilityAnimator.SetBool(VisibleAnimKey, hiderCount <= 0);
    }
    public void ToggleBoardInspectionMode(bool isInspectingBoard) {
        isInBoardInspection = isInspectingBoard;
        // The end-turn button is force-hidden while the rest of the sidebar is forced visible.
        if (isInspectingBoard) {
            EndTurnButton.ForceHide();
            visibilityAnimator.SetBool(VisibleAnimKey, true);
        }
        else {
            EndTurnButton.Refresh();
            UpdateVisibilityBasedOnHiderCount();
        }
    }
    public void ToggleButtons(bool state) {
        endTurnButton.ToggleButton(state, false);
        localPlayerInfo.BoardStatusIndicator.ToggleButton(state);
        opponentPlayerInfo.BoardStatusIndicator.ToggleButton(state);
    }
}
