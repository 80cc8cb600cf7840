/*
 * Ends a match on the client when an end-game modification arrives. Offline matches go straight
 * through a short outro overlay and a fade back to the main menu. Online matches additively load
 * the match results scene, then freeze interaction, board and hands. They also show the results
 * overlay, switch the music and send a match-end telemetry event. The abbreviated-results routine
 * and its main-menu loader are static, so they run without an operation instance and report
 * completion only through the optional callback.
 */
using System.Collections;
using MatchLogic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndGameOperation : MatchOperation
{
    EndGameModification modification;

    public EndGameOperation(MatchOperationResult operation, EndGameModification mod) : base(operation, mod)
    {
        this.modification = mod;
    }

    protected override IEnumerator RunOperation()
    {
        yield return EndGame();
    }

    private IEnumerator EndGame()
    {
        int modWinner = modification.winner;

        MatchNetworkParser.MarkEndGameOperationReceived();

        string gameEndReasonLocID = modification.GetGameEndReasonLocID(NetworkMatchController.isPlayer1);

        // Offline, the win is judged against player 1's ID, not the local player's. Completion is
        // reported through the callback once the fade back to the menu has been requested.
        if (ManagerSingleton<NetworkManager>.instance.offline)
        {
            yield return ReturnToFrontEndThroughAbbreviatedResults(modification.winner == PlayerValues.PLAYER_1_ID, gameEndReasonLocID,
                onComplete: () => { operationCompletedNormally = true; });

            yield break;
        }

        // The results scene loads additively on top of the match. It must finish before
        // SetupMatchResultsScreen, which finds its overlay with FindObjectOfType.
        yield return SceneManager.LoadSceneAsync(
            MonoSingleton<MatchManager>.instance.IsLandscapeMatch ? "MatchResults_Landscape" : "MatchResults",
            LoadSceneMode.Additive
            );

        ShutDownInteractionManager();

        // won compares the winner with the local player's ID. For example, a local player 2 wins
        // only when winner equals PLAYER_2_ID.
        int localPlayerID = NetworkMatchController.isPlayer1 ? PlayerValues.PLAYER_1_ID : PlayerValues.PLAYER_2_ID;
        bool won = this.modification.winner == localPlayerID;

        PlayerController oppoPlayerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.OPPONENT);
        PlayerController localPlayerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL);

        SuppressBoardVisualChanges(oppoPlayerController, localPlayerController);

        SetupMatchResultsScreen(won, gameEndReasonLocID);

        HideAllHands(oppoPlayerController.hand, localPlayerController.hand);

        PlayOutroAudio(won);

        SendMatchEndTelemetry(won);
        // Set only after every step above, so an exception in any of them leaves the operation
        // marked incomplete.
        operationCompletedNormally = true;
    }

    private static void ShutDownInteractionManager()
    {
        ManagerSingleton<InteractionManager>.instance.ClearCurrentInteraction();
        ManagerSingleton<InteractionManager>.instance.Disable();
    }

    public static IEnumerator ReturnToFrontEndThroughAbbreviatedResults(bool didWin, string gameEndReasonLocID, System.Action onComplete = null)
    {
        ManagerSingleton<InteractionManager>.instance.enabled = false;
        BattleOutro outroController = ManagerSingleton<NetworkManager>.instance.SpawnBattleOutro();
        ManagerSingleton<FXManager>.instance?.ProcessBoardEffects(
            didWin ? CustomBoardFXType.VICTORY : CustomBoardFXType.DEFEAT, 
            true
        );
        outroController.ShowMatchResultOverlay(didWin, gameEndReasonLocID);
        GlobalAudioCollection.instance.SetMusicState(didWin 
            ? GlobalAudioCollection.MusicState.STG_MatchWin 
            : GlobalAudioCollection.MusicState.STG_MatchLose);

        PlayerController oppoPlayerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.OPPONENT);
        PlayerController localPlayerController = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL);
        HideAllHands(oppoPlayerController.hand, localPlayerController.hand);

        // The wait length comes from the spawned outro; after it, the sequence jumps to its end
        // instead of playing out.
        yield return new WaitForSeconds(outroController.AbbreviatedDelay);
        outroController.SkipToSequenceEnd();

        // The transition is started but not awaited. So onComplete runs right after the fade is
        // requested, before the main menu scene has loaded.
        ManagerSingleton<TransitionManager>.instance.PerformTransitionAction(TransitionType.FadeInOut, 
            LoadMainSceneFromAbbreviatedResults(didWin), 
            0.1f, 
            0.1f);

        onComplete?.Invoke();
    }

    /// <summary>
    /// Tears down avatars and the match and switches to front-end music. It then replaces the
    /// current scenes with the main menu (a single-mode load) before routing either to the FTUE
    /// flow or to the last opened screen.
    /// </summary>
    private static IEnumerator LoadMainSceneFromAbbreviatedResults(bool didWin)
    {
        // This check lets the cleanup run even when no AvatarManager exists.
        if (ManagerSingleton<AvatarManager>.instance)
        {
            ManagerSingleton<AvatarManager>.instance.CleanUpAvatarsForReturnToMainMenu();
        }
        MonoSingleton<MatchManager>.instance?.CleanupMatch();
        MonoSingleton<MatchManager>.instance?.CloseEverythingForMatchEnd();

        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);

        //Let this load before populating parameters on RainierManager :(
        yield return SceneManager.LoadSceneAsync(ManagerSingleton<GameManager>.instance.GetMainMenuSceneName());

        // In the FTUE flow the result is handed over with didWin. Otherwise offline matches are
        // switched off and the last opened screen is shown and awaited.
        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            ManagerSingleton<FTUEManager>.instance.NextIfWaitingForGameover(didWin);
        }
        else
        {
            ManagerSingleton<NetworkManager>.instance.ToggleOfflineMatches(false);
            yield return ManagerSingleton<RainierManager>.instance.ShowLastOpenedScreen();
        }
    }

    private static void SuppressBoardVisualChanges(PlayerController oppoPlayerController, PlayerController localPlayerController)
    {
        oppoPlayerController.SuppressBoardChanges();
        localPlayerController.SuppressBoardChanges();
    }

    private void SetupMatchResultsScreen(bool won, string gameEndReasonLocID)
    {
        MatchResultsScreenOverlay matchResultOverlay = GameObject.FindObjectOfType<MatchResultsScreenOverlay>();
        matchResultOverlay.Show(won, gameEndReasonLocID, modification.player1Stats, modification.player2Stats);
    }

    /// <summary>
    /// The opponent's hand is hidden and then locked. The player's hand first recalls any dragged
    /// cards and is unlocked, then hidden and locked. PreventHandStateChanges comes last in each
    /// case, after the HIDDEN state is set.
    /// </summary>
    private static void HideAllHands(HandFanController oppoHand, HandFanController playerHand)
    {
        oppoHand.SetHandState(HandFanController.HandState.HIDDEN, false);
        oppoHand.PreventHandStateChanges();

        playerHand.RecallDraggedCards(true);
        playerHand.UnlockHand();
        playerHand.SetHandState(HandFanController.HandState.HIDDEN, false);
        playerHand.PreventHandStateChanges();
    }

    private void PlayOutroAudio(bool won)
    {
        // Both outcomes wait 1.0 second before the music returns to the front-end state; only the
        // starting music state differs.
        float waitTimer;
        if (won)
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_MatchWin);
            waitTimer = 1.0f;
        }
        else
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_MatchLose);
            waitTimer = 1.0f;
        }

        // The switch back is queued on AnywhereCoroutine and not yielded, so EndGame carries on
        // and completes without waiting for it.
        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.YieldForSeconds(waitTimer).ThenExecute(Command.Obtain(() =>
            {
                GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);
            }));
    }

    private static void SendMatchEndTelemetry(bool won)
    {
        MatchEndEvent matchEndEvent = new MatchEndEvent(won);
        // The offline path through ReturnToFrontEndThroughAbbreviatedResults sends no such event.
        ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(matchEndEvent);
    }
}
