/*
 * Drives the front-end lobby and outro screens through one Animator. At Start, the static
 * initialState decides whether to start the lobby refresh loop or to show the player name and play
 * the win or lose outro. The lobby button list is rebuilt by a coroutine that fades out and
 * destroys every button from fadeOutIndex onward and keeps the ones before it. Picking a button
 * sends Highlighted or Normal triggers to each button. When a match is created, the lobby is
 * marked inactive, the versus names are filled in, and the LobbyDown animation plays before the
 * match starts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class FrontEndMenuManager : MonoSingleton<FrontEndMenuManager>
{
    public float versusScreenWaitTimeSeconds = 1.0f;
    public GameObject buttonPrefab = null;
    public Transform scrollerContent = null;
    public TextMeshProUGUI versusPlayerName = null;
    public TextMeshProUGUI versusOpponentName = null;
    public TextMeshProUGUI outroPlayerName = null;
    public GameObject mainCameraObj = null;

    /// <summary>
    /// These yield instructions are static and cached, so each wait reuses one shared object
    /// instead of allocating a new one each time.
    /// </summary>
    private static readonly WaitForSeconds buttonRevealInterval = new WaitForSeconds(0.05f);
    private static readonly WaitForSeconds lobbyRefreshInterval = new WaitForSeconds(3f);
    private static readonly WaitForSeconds matchProposalWaitTime = new WaitForSeconds(5.0f);
    private static readonly WaitForSeconds connectingLobbyWaitTime = new WaitForSeconds(0.01f);
    private static readonly WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
    /// <summary>
    /// Trigger names are hashed once here so SetTrigger calls take an int instead of a string.
    /// </summary>
    private static readonly int fadeInAnim = Animator.StringToHash("FadeIn");
    private static readonly int fadeOutAnim = Animator.StringToHash("FadeOut");
    private static readonly int lobbyDownAnim = Animator.StringToHash("LobbyDown");
    private static readonly int resetAnim = Animator.StringToHash("Reset");
    private static readonly int normalAnim = Animator.StringToHash("Normal");
    private static readonly int highlightedAnim = Animator.StringToHash("Highlighted");
    private static readonly int winAnim = Animator.StringToHash("Win");
    private static readonly int loseAnim = Animator.StringToHash("Lose");
    public enum InitialFrontEndState
    {
        WIN_OUTRO,
        LOSE_OUTRO,
        LOBBY,
    }
    /// <summary>
    /// Static, so the value outlives this instance; Start reads it once to choose between the lobby
    /// and an outro.
    /// </summary>
    public static InitialFrontEndState initialState = InitialFrontEndState.LOBBY;
    private Animator frontEndAnimator;
    public Animator FrontEndAnimator
    {
        get
        {
            // Fetched lazily on first use and fetched again if the cached reference compares as
            // destroyed under Unity's object equality.
            if (!frontEndAnimator)
            {
                frontEndAnimator = GetComponent<Animator>();
            }
            return frontEndAnimator;
        }
    }
    public bool currentlyRequestingMatch
    {
        get;
        private set;
    }
    private string playerAccountID;
    private bool lobbyActive = false;
    private bool lobbyPopulateTrigger = false;
    public bool receivedPlayers { get; private set; }
    private List<LobbyButtonParts> lobbyPlayerButtons = new List<LobbyButtonParts>();
    /// <summary>
    /// The index of the first lobby button to fade out. At -1 the fade loop in SetupLobbyButtons
    /// never runs, and Take(-1) yields an empty list.
    /// </summary>
    private int fadeOutIndex = -1;
    private bool displayingWarning = false;

    /// <summary>
    /// Static, but built from the instance field in Start, so WaitThenBeginMatch depends on Start
    /// having run first.
    /// </summary>
    private static WaitForSeconds versusScreenWaitTime;

    private void Start()
    {
        versusScreenWaitTime = new WaitForSeconds(versusScreenWaitTimeSeconds);
        // Only the lobby state starts the refresh loop; the outro states wait for FinishOutro to
        // start it.
        if (initialState == InitialFrontEndState.LOBBY)
        {
            StartCoroutine(LobbyRefresh());
        }
        else if (initialState == InitialFrontEndState.WIN_OUTRO)
        {
            outroPlayerName.text = NetworkProfile.GetPlayerName();
            FrontEndAnimator.SetTrigger(winAnim);
        }
        else if (initialState == InitialFrontEndState.LOSE_OUTRO)
        {
            outroPlayerName.text = NetworkProfile.GetPlayerName();
            FrontEndAnimator.SetTrigger(loseAnim);
        }
    }

    public void Update()
    {
        // The trigger is cleared before the coroutine starts, so each raised trigger rebuilds the
        // buttons once. Nothing happens while the lobby is inactive.
        if (lobbyActive && lobbyPopulateTrigger)
        {
            lobbyPopulateTrigger = false;
            StartCoroutine(SetupLobbyButtons());
        }
    }

    private void OnMatchCreated(SharedSDKUtils.PlayerDetails[] playerDetails)
    {
        var matchInfo = NetworkMatchController.currentMatchInfo;
        // Any match already recorded in NetworkMatchController is cleaned up before the new
        // match's screens are shown.
        if (matchInfo != null)
        {
            RainierClientSDK.MatchService.CleanUpMatch(matchInfo.matchID);
        }

        Debug.Log("Found Match lobby down");
        // Marking the lobby inactive stops Update from starting any more button rebuilds.
        lobbyActive = false;
        versusPlayerName.text = NetworkMatchController.GetPlayerName(PlayerID.LOCAL);
        versusOpponentName.text = NetworkMatchController.GetPlayerName(PlayerID.OPPONENT);
        StartCoroutine(WaitThenLobbyDown());
    }

    private IEnumerator LobbyRefresh()
    {
        while (true)
        {
            yield return lobbyRefreshInterval;
        }
    }

    private void OnJoinGame(object userData)
    {
    }

    public void SetPlayerAccountID(string id)
    {
        playerAccountID = id;
    }

    private IEnumerator SetupLobbyButtons()
    {
        var fadingOutButtons = new List<LobbyButtonParts>();
        // Fades out the buttons one interval apart. For example, with 5 buttons and fadeOutIndex
        // 2, buttons 2, 3 and 4 fade out and buttons 0 and 1 are kept.
        for (int i = fadeOutIndex; i >= 0 && i < lobbyPlayerButtons.Count; i++)
        {
            LobbyButtonParts button = lobbyPlayerButtons[i];
            button.buttonAnimator.SetTrigger(fadeOutAnim);
            fadingOutButtons.Add(button);
            yield return buttonRevealInterval;
        }
        // Wait for animations to finish.
        while (fadingOutButtons.Any(e => !e.fadeOutFinishedFlag.fadeOutFinished))
        {
            // We have to be able to spin *really* fast here, want buttons
            // fading out at same time as new in one frame.
            yield return null;
        }
        // Buttons are destroyed only after every one of them has reported that its fade-out
        // finished.
        foreach (LobbyButtonParts b in fadingOutButtons)
        {
            Destroy(b.gameObject);
        }

        // After waiting for the end of the frame, the list is cut down to its first fadeOutIndex
        // entries so it no longer holds the destroyed buttons.
        yield return wfeof;
        // Cull buttons that animated out.
        lobbyPlayerButtons = lobbyPlayerButtons.Take(fadeOutIndex).ToList();
    }

    public void RequestMatchWithCurrentlySelectedPlayer()
    {
    }

    public void PopulatePlayerListEvent()
    {
        // Stops the loading animation, then marks the lobby active so that later populate triggers
        // are handled in Update.
        MonoSingleton<FrontEndLoadingAnimManager>.instance.EndLoad();

        lobbyActive = true;
        StartCoroutine(SetupLobbyButtons());
    }

    public void BeginMatchEvent()
    {
        MonoSingleton<FrontEndLoadingAnimManager>.instance.EndLoad();
        StartCoroutine(WaitThenBeginMatch());
    }

    private IEnumerator WaitThenBeginMatch()
    {
        yield return versusScreenWaitTime;
    }

    private IEnumerator WaitThenLobbyDown()
    {
        // The short wait comes before the LobbyDown trigger and before the match starts.
        yield return connectingLobbyWaitTime;

        FrontEndAnimator.SetTrigger(lobbyDownAnim);

        // Not dynamic because it doesn't seem to increase fps
        NetworkMatchController.StartMatch(false);
    }

    private IEnumerator ResetPlayButtonTimer()
    {
        // After the proposal wait, a player already in the match queue gets no warning.
        yield return matchProposalWaitTime;

        // Check if match request that has just timed out was successful.
        if (NetworkMatchController.inMatchQueue)
        {
            yield break;
        }

        // The coroutine waits on the warning message before it finishes.
        yield return MonoSingleton<FrontEndLoadingAnimManager>.instance.WarningMessage("No response. Please select a different opponent.", null);
    }

    public void HideFrontEnd()
    {
        // Deactivating this GameObject also stops the coroutines running on this component.
        mainCameraObj.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Picking a button clears any warning on screen; the selected button is then sent the
    /// Highlighted trigger and every other button the Normal trigger.
    /// </summary>
    public void UpdateLobbyButtonSelection(LobbyButtonParts selected)
    {
        // A null selection leaves any warning on screen; the loop below then sends Normal to every
        // button.
        if (selected != null)
        {
            if (displayingWarning)
            {
                MonoSingleton<FrontEndLoadingAnimManager>.instance.EndLoad();
                displayingWarning = false;
            }
        }

        foreach (LobbyButtonParts button in lobbyPlayerButtons)
        {
            button.buttonStateAnimator.SetTrigger(button == selected ? highlightedAnim : normalAnim);
        }
    }

    public void FinishOutro()
    {
        // Clears receivedPlayers, restarts the lobby refresh loop and sends the Reset trigger to
        // move from the outro back toward the lobby.
        receivedPlayers = false;
        StartCoroutine(LobbyRefresh());
        FrontEndAnimator.SetTrigger(resetAnim);
    }
}
