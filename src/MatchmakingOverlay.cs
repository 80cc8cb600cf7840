using UnityEngine;
using LANNOLIX.Localization;
using MatchLogic;
using System.Collections;
using LANNOLIX.Collections.Reorderable;
using LANNOLIX.Coroutines;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.UI.PlaySubGroups;

/// <summary>
/// Displays a loading screen before match is found.
/// </summary>
public class MatchmakingOverlay : OverlayScreenGroup
{
    #region DATA

    /// <summary>
    /// The data used to cycle through tips displayed during the matchmaking process.
    /// </summary>
    [System.Serializable]
    private class TipData
    {
        public string locID;
        public float duration = 5f;
    }

    #endregion

    #region ReorderableDictionaries

    /// <summary>
    /// Wraps MatchmakingOverlay.GameMode2GameObjectMap for UnityEditor.
    /// </summary>
    [System.Serializable]
    public class GameMode2GameObjectMap : ReorderableDictionary<GameMode, GameObject, GameMode2GameObjectMap.Kvp>
    {
        /// <summary>
        /// Wraps ReorderableDictionary<GameMode, GameObject, GameMode2GameObjectMap>.BKvp for UnityEditor
        /// </summary>
        [System.Serializable]
        public class Kvp : BKvp { }

        public override GameMode GetUniqueKey(GameMode duplicateKey)
        {
            // When the inspector adds a duplicate key, the next enum value is offered instead,
            // which may itself be a value with no named member.
            return duplicateKey + 1;
        }
    }

    /// <summary>
    /// Wraps MatchmakingOverlay.GameplayType2LocIDMap for UnityEditor.
    /// </summary>
    [System.Serializable]
    public class GameplayType2LocIDMap : ReorderableDictionary<GameplayType, string, GameplayType2LocIDMap.Kvp>
    {
        /// <summary>
        /// Wraps ReorderableDictionary<GameplayType, string, GameplayType2LocIDMap>.BKvp for UnityEditor
        /// </summary>
        [System.Serializable]
        public class Kvp : BKvp { }

        public override GameplayType GetUniqueKey(GameplayType duplicateKey)
        {
            return duplicateKey + 1;
        }
    }

    #endregion

    #region INSPECTOR_VARIABLES

    [SerializeField]
    private DeckInfoDisplay deckInfoDisplay;

    [SerializeField]
    private GameObject cancelButton;

    [SerializeField]
    private LocText tipText;

    [SerializeField]
    private TipData[] tips;

    [SerializeField]
    [Reorderable(paginate = true, sortable = true)]
    private GameMode2GameObjectMap gameModeHeaders;

    [SerializeField]
    [Reorderable(paginate = true, sortable = true)]
    private GameplayType2LocIDMap gameplayTypeLocs;

    [SerializeField]
    private LocText gameplayTypeHeader;

    [SerializeField]
    [Reorderable(paginate = true, sortable = true)]
    private GameplayType2LocIDMap searchingLocs;

    [SerializeField]
    [Tooltip("the loc text for the 'searching...' text")]
    private LocText searchingText;

    #endregion

    #region VARIABLES

    private GameObject currentGameModeHeader;

    private Coroutine tipCoroutine;
    private Coroutine showCancelButtonCoroutine;

    public MatchmakingOverlayContext CurrentContext { get; private set; }

    /// <summary>
    /// The delay is in unscaled seconds, so a paused or slowed time scale does not lengthen it.
    /// </summary>
    private const float DIRECT_MATCH_SHOW_CANCEL_TIMER = 3f;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// True here, so this overlay is treated as exclusive by the overlay system.
    /// </summary>
    public override bool IsExclusiveOverlay { get { return true; } }

    #endregion

    #region UNITY_FUNCTIONS

    protected override void Awake()
    {
        // All headers start hidden so that only the one for the active game mode is ever shown.
        foreach (var gameModeHeader in gameModeHeaders)
        {
            gameModeHeader.Value.SetActive(false);
        }
    }

    protected override void Start()
    {
        // The overlay begins closed and only opens through OpenMatchmakingOverlay.
        Deactivate();
    }

    #endregion

    #region FUNCTIONAL

    private OverlayManager _overlayManager;

    public override void OnActivate(OverlayManager manager)
    {
        base.OnActivate();
        // This stops any tip cycle or cancel timer left from an earlier activation before new ones
        // start.
        ClearCoroutines();

        if (searchingText)
        {
            // CurrentContext must be set before activation; OpenMatchmakingOverlay sets it before
            // opening the overlay.
            if (!searchingLocs.TryGetValue(CurrentContext.gameplayType, out string searchingLoc))
            {
                searchingText.SetTextByID("matchmaking_ui_general_searching");
            }
            else
            {
                searchingText.SetTextByIDFormat(searchingLoc, CurrentContext.friendScreenName);
            }
        }

        // Disable the current game mode header if its there
        if (currentGameModeHeader != null)
        {
            currentGameModeHeader.SetActive(false);
        }
        // Grab the header for the current game mode and display it
        if (gameModeHeaders.TryGetValue(CurrentContext.gameMode, out GameObject gameModeHeader))
        {
            currentGameModeHeader = gameModeHeader;
            currentGameModeHeader.SetActive(true);
        }

        // check to see if we have a lobby code, this will override the game play type loc
        if (string.IsNullOrEmpty(CurrentContext.lobbyCode))
        {
            if (gameplayTypeLocs.TryGetValue(CurrentContext.gameplayType, out string locID))
            {
                gameplayTypeHeader.SetTextByID(locID);
            }
            else
            {
                // The header is cleared so that text from a previous mode does not stay visible.
                gameplayTypeHeader.SetTextDirect("");
            }
        }
        else
        {
            gameplayTypeHeader.SetTextDirect(CurrentContext.lobbyCode);
        }
        
        var context = CurrentContext;
        NetworkMatchController.SendMatchMakeStartInsight(context.gameplayType.ToString());
        // The tip cycle runs on the shared coroutine host rather than this object, so it has to be
        // stopped explicitly in ClearCoroutines.
        tipCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CycleTips());

        _overlayManager = manager;
    }

    public override void OnDeActivate()
    {
        base.OnDeActivate();
        ClearCoroutines();
        // Avatar and profile cameras and lighting are restored only when the overlay closes
        // without entering a game.
        if (!NetworkMatchController.inGame)
        {
            ManagerSingleton<AvatarManager>.instance.SetAvatarCamera(true, true);
            ManagerSingleton<AvatarManager>.instance.SetAvatarCamera(false, false);
            ManagerSingleton<AvatarManager>.instance.SetProfileCamera(true);
            ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.Profile);
        }
    }

    private void ClearCoroutines()
    {
        if (tipCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(tipCoroutine);
            tipCoroutine = null;
        }

        if (showCancelButtonCoroutine != null)
        {
            // The cancel timer runs on this component, unlike the tip cycle, so it is stopped with
            // this component's StopCoroutine.
            StopCoroutine(showCancelButtonCoroutine);
            showCancelButtonCoroutine = null;
        }
    }

    /// <summary>
    /// When the application quits we want to attempt to cancel matchmaking gracefully
    /// </summary>
    private void OnApplicationQuit()
    {
        CancelMatchmaking();
    }

    /// <summary>
    /// Ensures the cancel button doesn't appear until we are sure the user is waiting for 
    /// at least the minimum amount of time
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowCancelButtonTimer()
    {
        float waitingForShowCancelTime = 0f;
        cancelButton.SetActive(false);

        // Handle the timer
        while (waitingForShowCancelTime < DIRECT_MATCH_SHOW_CANCEL_TIMER)
        {
            waitingForShowCancelTime += Time.unscaledDeltaTime;
            yield return null;
        }

        // The button is shown only if still queued after the delay; if a match was found meanwhile
        // it stays hidden.
        if (NetworkMatchController.inMatchQueue)
        {
            cancelButton.SetActive(true);
        }

        showCancelButtonCoroutine = null;
    }

    /// <summary>
    /// Used to delay the start of "new opponent found" VO until after the game scene has loaded
    /// </summary>
    /// <returns></returns>
    private IEnumerator PlayNewOpponentFoundStingerDelay()
    {
        yield return new WaitForSeconds(.5f);
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_NewOpponentFound);
        // We'll wait 2 seconds after arriving at a match to start playing the next music cue
        AnywhereCoroutine.Instance.YieldForSeconds(2f, true).ThenExecute(Command.Obtain(()=>{GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.VersusMusic);}));
    }
    /// <summary>
    /// Will handle anything when a match is found.
    /// </summary>
    public void MatchCreated()
    {
        // The stinger runs on this component, so deactivating the overlay within half a second
        // stops it before the music changes.
        StartCoroutine(PlayNewOpponentFoundStingerDelay());
        cancelButton.SetActive(false);
        ClearCoroutines();
        // The insight is sent through the main thread dispatcher; the null check skips it when no
        // dispatcher instance exists.
        UnityMainThreadDispatcher.Instance()?.Enqueue(() => { NetworkMatchController.SendMatchMakeSuccessInsight(HUBGameModeController.gameplayType.ToString()); });
    }

    /// <summary>
    /// Raises the cancel event.
    /// </summary>
    public void CancelMatchmaking()
    {
        if (showCancelButtonCoroutine != null)
        {
            StopCoroutine(showCancelButtonCoroutine);
            showCancelButtonCoroutine = null;
        }
        NetworkMatchController.CancelMatchmaking();
        cancelButton.SetActive(false);
    }

    /// <summary>
    /// Enables Game Mode indicator.
    /// </summary>
    public void OpenMatchmakingOverlay(MatchmakingOverlayContext context)
    {
        CurrentContext = context;
        // The deck display is filled before the overlay opens, so OnActivate already sees the new
        // context.
        SetDeckInfo(CurrentContext.deck);
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(this);

        // Direct matches hide the cancel button for a short delay; other modes allow cancelling at
        // once.
        if (context.gameplayType == GameplayType.DIRECT_MATCH)
        {
            if (showCancelButtonCoroutine != null)
            {
                // The old handle is not cleared here because it is overwritten on the next line.
                StopCoroutine(showCancelButtonCoroutine);
            }
            showCancelButtonCoroutine = StartCoroutine(ShowCancelButtonTimer());
        }
        else
        {
            cancelButton.SetActive(true);
        }

    }

    private void SetDeckInfo(SharedSDKUtils.DeckInfo deck)
    {
        deckInfoDisplay.SetupForDeck(deck);
    }

    /// <summary>
    /// Called when a game is joined
    /// </summary>
    public void OnJoinGame()
    {
        // The inventory is updated only when the context carries a deck.
        if (CurrentContext.deck != null)
        {
            ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(CurrentContext.deck);
        } 
        cancelButton.SetActive(false);
    }

    /// <summary>
    /// Called when re-queueing for players
    /// </summary>
    public void OnRequeue()
    {
        cancelButton.SetActive(true);
    }

    #endregion

    #region COROUTINES

    /// <summary>
    /// Show each tip for a specified time
    /// </summary>
    /// <returns>The tips.</returns>
    private IEnumerator CycleTips()
    {
        // Tips are drawn at random without repeats until every tip has been shown, then the pool
        // is refilled. An empty tips array would make the index lookup fail.
        var runningList = new List<TipData>(tips);
        while (true)
        {
            int pos = Random.Range(0, runningList.Count);
            tipText.SetTextByID(runningList[pos].locID);
            // Realtime wait, so tips keep cycling even when the time scale is zero.
            yield return new WaitForSecondsRealtime(runningList[pos].duration);
            runningList.RemoveAt(pos);
            if (runningList.Count == 0)
            {
                runningList = new List<TipData>(tips);
            }
        }
    }

    #endregion

}
