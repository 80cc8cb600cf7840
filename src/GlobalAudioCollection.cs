/*
 * Holds the game-wide audio hooks and drives the shared music event by writing and reading its
 * FMOD parameters MusicState, PlayerState, EvolutionOrTimer and Final30s. Each state enum is sent
 * as its integer value and read back by truncating the float parameter to int, so enum order must
 * match the parameter values the event expects. AfterStart publishes the static instance and
 * applies initialMatchMusicState, and ResetMatchMusicVariables restores the per-match flags.
 */
using System.Collections.Generic;
using System.Collections;
using LANNOLIX;
using UnityEngine;
using LANNOLIX.Audio.API;

public class GlobalAudioCollection : RainierAudioCollection
{
    public static GlobalAudioCollection _instance;

    public MusicState initialMatchMusicState = MusicState.BattleNormal;
    public AudioControlHook globalMusic;
    public AudioControlHook sfx;
    public AudioControlHook buttonClickSfx;
    public AudioControlHook tabTransitionSfx;
    public AudioControlHook checkBoxSelect;
    public AudioControlHook checkBoxDeSelect;
    public AudioControlHook tabSelect;
    public AudioControlHook tabSwitchTransition;
    /// <summary>
    /// Delays in seconds, editable in the inspector but settable in code only from inside this
    /// class.
    /// </summary>
    [field: SerializeField] public float MUSIC_DELAY_PrizeGain { get; private set; } = 8f;
    [field: SerializeField] public float MUSIC_DELAY_OpponentRevealActive { get; private set; } = 20f;
    [field: SerializeField] public float MUSIC_DELAY_OpponentPlayActiveFromHand { get; private set; } = 20f;
    [field: SerializeField] public float MUSIC_DELAY_PlayActiveFromBench { get; private set; } = 8f;
    public bool isMatchFinal30Seconds = false;
    public bool playerPlayedFirstActive = false;
    /// <summary>
    /// Stinger play lengths in seconds; as compile-time constants they cannot be changed in the
    /// inspector.
    /// </summary>
    public const float ToBattleFromFrontEndPlayTime = 5f;
    public const float STG_MatchWinPlayTime = 1f;
    public const float STG_MatchLosePlayTime = 1f;
    public const float STG_TierUpPlayTime = 6f;
    public const float STG_QuestCompletePlayTime = 0.5f;
    public const float STG_LevelUpPlayTime = 4f;
    public const float STG_LeagueUpPlayTime = 4f;
    public const float STG_RankUpPlayTime = 4f;
    public const float STG_NewOpponentFoundPlayTime = 2f;
    public const float STG_30SecondsRemainingPlayTime = 5f;

    public static GlobalAudioCollection instance
    {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Reads the float parameter and truncates it, so 4.0 becomes 4, which is BattleNormal; if the
    /// lookup throws EventNotFoundException, the value stays 0, which is Silence.
    /// </summary>
    public MusicState GetMusicState()
    {
        float currentState = 0;
        globalMusic.GetParameter("MusicState", out currentState);
        return (MusicState) (int)currentState;
    }

    public void SetMusicState(MusicState musicState)
    {
        globalMusic.SetParameter("MusicState", (int)musicState);
    }

    public void SetFinal30SecondsState(int volume)
    {
        globalMusic.SetParameter("Final30s", (int)volume);
    }
  
    public PlayerState GetPlayerState()
    {
        float currentState = 0;
        globalMusic.GetParameter("PlayerState", out currentState);
        return (PlayerState) (int)currentState;
    }

    public void SetPlayerState(PlayerState playerState)
    {
        globalMusic.SetParameter("PlayerState", (int)playerState);
    }

    public EvolutionOrTimerState GetEvolutionOrTimerState()
    {
        float currentState = 0;
        globalMusic.GetParameter("EvolutionOrTimer", out currentState);
        return (EvolutionOrTimerState) (int)currentState;
    }

    public void SetEvolutionOrTimerState(EvolutionOrTimerState evolutionOrTimerState)
    {
        globalMusic.SetParameter("EvolutionOrTimer", (int)evolutionOrTimerState);
    }

    /// <summary>
    /// Resets the state to Neither unless it already equals the given one: with Timer active,
    /// passing Evolution resets it, while passing Timer leaves it unchanged.
    /// </summary>
    public void ResetEOTIfStateInactive(EvolutionOrTimerState potentialActiveState)
    {
        if (GetEvolutionOrTimerState() != potentialActiveState)
        {
            SetEvolutionOrTimerState(EvolutionOrTimerState.Neither);
        }
    }

    /// <summary>
    /// Restores per-match defaults and sets the Final30s parameter to 0; it does not change the
    /// current MusicState.
    /// </summary>
    public void ResetMatchMusicVariables()
    {
        initialMatchMusicState = MusicState.BattleNormal;
        isMatchFinal30Seconds = false;
        playerPlayedFirstActive = false;
        SetFinal30SecondsState(0);
    }

    /// <summary>
    /// Coroutine that the caller must run with StartCoroutine. initialMatchMusicState is read after
    /// the wait, so a change made during the delay is the one that gets applied.
    /// </summary>
    public IEnumerator ResetMusicStateAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        SetMusicState(initialMatchMusicState);
    }

    /// <summary>
    /// globalMusic must be assigned before this runs, because the initial state is written to it
    /// straight away.
    /// </summary>
    public override void AfterStart()
    {
        _instance = this;
        SetMusicState(initialMatchMusicState);
    }

    #region Types of states for FMOD
    /// <summary>
    /// Values count up from Silence = 0 in declaration order, so BattleNormal = 4 and
    /// STG_NewOpponentFound = 19; inserting or reordering members changes the numbers sent to FMOD.
    /// </summary>
    public enum MusicState
    {
        Silence = 0,
        MainTheme,
        FrontEnd,
        ToBattleFromFrontEnd,
        BattleNormal,
        BattleFaster,
        BattleFastest,
        STG_MatchStart,
        STG_MatchWin,
        STG_MatchLose,
        STG_Silence,
        League,
        STG_30sLeft,
        STG_QuestComplete,
        STG_LevelUp,
        STG_RankUp,
        STG_TierUp,
        STG_LeagueUp,
        VersusMusic,
        STG_NewOpponentFound
    }

    public enum PlayerState
    {
        Player = 0,
        Opponent,
    }

    public enum EvolutionOrTimerState
    {
        Evolution = 0,
        Timer,
        Neither,
    }
    #endregion
}
