/*
 * Coordinates one card match. It holds the scene references for the board, camera, menus and card
 * movers and hands them out through read-only properties. Awake links the sibling MatchComponents
 * to this manager and adjusts the cameras; StartGame then enables the network parser, builds the
 * orientation-specific helpers, starts bundle preloading, sends telemetry and drains queued
 * operations. Server turn indices go through OnPlayerTurn, WhoseTurnIsThis and SetState, which
 * notifies the registered listeners and drives the board FX. Cards are resolved from three maps:
 * registeredCards holds public entity ids, privateCards holds face-down cards by board position,
 * and knownCards caches entity-to-source-card ids. GetCard turns a private card into a public one
 * the first time its id is requested.
 */
using CardDatabase.DataAccess;
using MatchLogic;
using RainierClientSDK;
using RainierClientSDK_DependencyData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.Telemetry;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// The overlord of the entire main game
/// This class passes required data to the sub-managers for initialization and game setup
/// This class gets updates from the network parser and can fire update events to update the UI and board state
/// Network calls post-init are made here
/// </summary>
/// 
[RequireComponent(typeof(MatchNetworkParser))]
public class MatchManager : MonoSingleton<MatchManager>, ICardProvider
{
  /// <summary>
  /// Placeholder results of TryGetCardNameFromEntityID and TryGetCardIDFromEntityID when no real
  /// card id exists: PrivateCardID for "PRIVATE" ids, EmptyCardID for a null or empty id,
  /// UnknownCardID for ids that cannot be resolved.
  /// </summary>
  public static readonly string PrivateCardID = "Private";
  public static readonly string EmptyCardID = "NoEID";
  public static readonly string UnknownCardID = "Unknown";

  //The current state of the game
  public enum MatchState
  {
    /// <summary>
    /// SetState is the only thing that assigns these values. Setup comes from server player index
    /// 0, and the two turn values are derived from indices 1 and 2.
    /// </summary>
    None,
    Setup,
    LocalTurn,
    OpponentTurn,
  }

  private const string SETTING_CARD_HOVER_ENABLED_KEY = "MatchManager.cardHoverIsDisabled";

  private const string SETTINGS_CARD_REDUCED_FX = "MatchManager.UseReducedBoardFX";

  /// <summary>
  /// Stored in PlayerPrefs as 1 or 0 and defaulting to 1, so hover inspection stays on until it is
  /// switched off. The setter also pushes the value to the live hover menu, so the change applies
  /// mid-match.
  /// </summary>
  public static bool cardHoverIsEnabled
  {
    get
    {
      return PlayerPrefs.GetInt(SETTING_CARD_HOVER_ENABLED_KEY, 1) != 0;
    }
    set
    {
      int settingValueToInt = value ? 1 : 0;
      PlayerPrefs.SetInt(SETTING_CARD_HOVER_ENABLED_KEY, settingValueToInt);
      if (MatchManager.instance && MatchManager.instance.bigCardHoverMenu)
        MatchManager.instance.bigCardHoverMenu.IsHoverInspectionSettingEnabled = value;
    }
  }

  /// <summary>
  /// Read from PlayerPrefs on every access, with no cached copy. The default of 0 means reduced
  /// board FX is off until it is set.
  /// </summary>
  public static bool UseReducedBoardFX
  {
    get { return PlayerPrefs.GetInt(SETTINGS_CARD_REDUCED_FX, 0) != 0; }
    set { PlayerPrefs.SetInt(SETTINGS_CARD_REDUCED_FX, value ? 1 : 0); }
  }

  /// <summary>
  /// Set by LockHighlights and reset to OFF only when ReEvaluateCardsForPossibleActions is called
  /// with unlockHighlights true.
  /// </summary>
  public HighlightView.HighlightState lockedHighlightStates { get; private set; }

  public BoardController board
  {
    get { return boardRef; }
  }

  public CameraRig cam
  {
    get { return camrigRef; }
  }

  public CardRevealGridMenu CardRevealMenu
  {
    get { return revealGridMenu; }
  }

  public BattleMenuNavigation MenuNavigation
  {
    get { return menuNavigator; }
  }

  public WaitingForServerOwner WaitingOwner
  {
    get { return waitingOwner; }
  }

  public TunableAnimationParameters paths
  {
    get { return cardpathManRef; }
  }

  public BIO_HUD_MatchInfoSidebar MatchInfoSidebar
  {
    get { return matchInfoSidebar; }
  }

  public BIO_HUD_AvatarDisplay AvatarDisplay
  {
    get { return avatarDisplay; }
  }

  public GlobalStatusEffectsOverlay StatusEffectsOverlay
  {
    get { return statusEffectsOverlay; }
  }

  public EmoteWheelAdapter EmoteMenu
  {
    get { return emoteMenu; }
  }

  public BundlePreloader AssetBundlePreloader
  {
    get { return bundlePreloader; }
  }

  public MatchNetworkParser network
  {
    get { return networkRef; }
  }

  public CardRevealMover RevealMover
  {
    get { return revealMover; }
  }

  public ReparentMover TempOffloadMover
  {
    get { return tempOffloadMover; }
  }

  public RpsResultDisplay RpsResult
  {
    get { return rpsResultDisplay; }
  }

  public TempCardOwner TempOwner
  {
    get { return tempCardOwner; }
  }

  public ShuffleMover Shuffler
  {
    get { return shuffler; }
  }

  public CardMover KnockoutMover
  {
    get { return knockoutMover; }
  }

  public CardCombinationMover CardCombiner
  {
    get { return cardCombinationMover; }
  }

  /// <summary>
  /// Stays Portrait until StartGame copies the orientation from the match details. IsLandscapeMatch
  /// checks only LandscapeLeft, so any other orientation counts as neither portrait nor landscape.
  /// </summary>
  public ScreenOrientation MatchOrientation
  {
    get; private set;
  } = ScreenOrientation.Portrait;

  public MatchConfirmationController Confirm
  {
    get { return confirmationController; }
  }

  public ModalDrawerBuilder MatchOverlayContainer
  {
    get { return inSceneOverlayContainer; }
  }

  public SpecializedCardAnimRegistry DetachSequences
  {
    get
    {
      return detachSequences;
    }
  }

  public CentralMessageBar MessageBarScreenSpace
  {
    get
    {
      return messageBarScreenSpace;
    }
  }

  public CentralMessageBar MessageBarOverlay
  {
    get
    {
      return messageBarOverlay;
    }
  }

  public bool _firstDaldedorPlaced { get; set; }

  /// <summary>
  /// Set when MatchReadyUp starts and cleared by MatchIsReady. If it has been cleared by the end of
  /// the two-second wait, the waiting banner is never shown.
  /// </summary>
  public bool _waitingForReady { get; set; }

  /// <summary>
  /// Guards InitializeSetup so that its setup work runs once; Awake resets it to false.
  /// </summary>
  public bool _isSetup { get; set; }

  public bool IsPortraitMatch
  {
    get
    {
      return MatchOrientation == ScreenOrientation.Portrait;
    }
  }

  public bool IsLandscapeMatch
  {
    get
    {
      return MatchOrientation == ScreenOrientation.LandscapeLeft;
    }
  }

  /// <summary>
  /// Selection listeners receive the player and whether that player is selecting. Within this class
  /// they are fired only through InvokeSelectionStateChangedCallback.
  /// </summary>
  public void AddSelectionStateChangedCallback(
    UnityAction<PlayerID, bool> onStateChanged)
  {
    SelectionStateChanged += onStateChanged;
  }

  public void RemoveSelectionStateChangedCallback(
    UnityAction<PlayerID, bool> removedCallback)
  {
    SelectionStateChanged -= removedCallback;
  }

  public void InvokeSelectionStateChangedCallback(
    PlayerID whichPlayer,
    bool isSelecting)
  {
    SelectionStateChanged?.Invoke(whichPlayer, isSelecting);
  }

  /// <summary>
  /// These listeners are called by SetState after currentState has already changed and before the
  /// turn indicator and board FX update.
  /// </summary>
  public void AddMatchStateChangedCallback(
    UnityAction<MatchState> stateChangedCallback)
  {
    MatchStateChanged += stateChangedCallback;
  }

  public void RemoveMatchStateChangedCallback(
    UnityAction<MatchState> stateChangedCallback)
  {
    MatchStateChanged -= stateChangedCallback;
  }

  /// <summary>
  /// Changed only through SetOperationProcessingStatus.
  /// </summary>
  public bool IsOperationProcessing { get; private set; }

  public MatchInfo currentMatch
  {
    get
    {
      // Reads NetworkMatchController's static match info on each access rather than keeping a
      // copy.
      return NetworkMatchController.currentMatchInfo;
    }
  }

  public PlayerEntity currentPlayerEntity
  {
    get
    {
      // Uses BoardPos.PLAYER_LOCAL when this client is player 1 and BoardPos.PLAYER_OPPONENT
      // otherwise, takes element 0 of that entity list and casts it with "as", so a
      // non-PlayerEntity at that slot gives null.
      return currentMatch.GetMatchEntities(currentMatch.isPlayer1
        ? BoardPos.PLAYER_LOCAL
        : BoardPos.PLAYER_OPPONENT)[0] as PlayerEntity;
    }
  }

  public MatchState currentState { get; private set; }

  [SerializeField] BoardController boardRef;
  [SerializeField] CameraRig camrigRef;
  [SerializeField] TunableAnimationParameters cardpathManRef;
  [SerializeField] BattleMenuNavigation menuNavigator;
  [SerializeField] CardRevealGridMenu revealGridMenu;
  [SerializeField] WaitingForServerOwner waitingOwner;
  [SerializeField] BundlePreloader bundlePreloader;
  [SerializeField] BIO_HUD_MatchInfoSidebar matchInfoSidebar;
  [SerializeField] BIO_HUD_AvatarDisplay avatarDisplay;
  [SerializeField] EmoteWheelAdapter emoteMenu;
  public BigCardHoverMenu bigCardHoverMenu;
  [SerializeField] GlobalStatusEffectsOverlay statusEffectsOverlay;
  [SerializeField] SpecializedCardAnimRegistry detachSequences;
  /// <summary>
  /// Number of frames RefreshVisibleActionDisplays waits before the open menu recomputes action
  /// usability.
  /// </summary>
  [SerializeField]
  int usabilityRefreshFrameDelay = 1;
  [SerializeField] LANNOLIX.Localization.LocText opponentName;
  /// <summary>
  /// Cleared whenever SetState enters LocalTurn. While it is true, IsMyTurn reports false even
  /// during the local turn.
  /// </summary>
  public bool endTurnPressed;

  public AttackOverlay attackOverlay;
  [SerializeField, FormerlySerializedAs("messageBar")] private CentralMessageBar messageBarScreenSpace;
  [SerializeField] private CentralMessageBar messageBarOverlay;
  public CoinFlipOverlay coinFlip;
  public OpponentNotificationOverlay opponentNotification;
  public BigCardMenu bigCardOverlay;
  public BigCardUIMenu bigCardUIOverlay;
  public MulliganDisplayOverlay mulliganOverlay;
  public CardInspectionMenu cardInspectionMenu;
  public BoardInspectionMenu boardInspectionMenu;
  public StackCardOverlay stackCardOverlay;
  public ActionTimer actionTimer;
  public CardInfo debugFocusedCardInfo;

  [SerializeField] MatchNetworkParser networkRef;
  /// <summary>
  /// Delegate fields combined with += and -= by the Add/Remove methods, so the same handler added
  /// twice is invoked twice.
  /// </summary>
  UnityAction<MatchState> MatchStateChanged;
  UnityAction<PlayerID, bool> SelectionStateChanged;
  /// <summary>
  /// Single-use action listeners are split by player. The Add method routes any PlayerID other than
  /// LOCAL to the opponent delegate.
  /// </summary>
  UnityAction<string, bool> SingleUseActionLocalAvailableStateChanged;
  UnityAction<string, bool> SingleUseActionOpponentAvailableStateChanged;

  /// <summary>
  /// Set by ShowSetupBanner and ShowGenericBanner. HideSetupBanner closes the message bar only
  /// while this is true, so it does not close bars it did not open.
  /// </summary>
  bool showingSetupBanner = false;

  [SerializeField] CardRevealMover revealMover;
  [SerializeField] ReparentMover tempOffloadMover;
  [SerializeField] RpsResultDisplay rpsResultDisplay;
  [SerializeField] TempCardOwner tempCardOwner;
  [SerializeField] ShuffleMover shuffler;
  [SerializeField] CardMover knockoutMover;
  [SerializeField] CardCombinationMover cardCombinationMover;
  /// <summary>
  /// Both helpers are created in StartGame with the orientation's modal builder, so Confirm returns
  /// null before the game has started.
  /// </summary>
  TurnCleanup turnCleanup;
  MatchConfirmationController confirmationController;

  [SerializeField]
  ModalDrawerBuilder inSceneOverlayContainer;

  [_Rainier.Scripts.Decorators.RequiredDecorator("Need a cleanup handler referenced to release cards.")]
  [SerializeField]
  private MatchCleanup cleanupHandler;
  public ClientOperationLock OpLock { get; private set; } = new ClientOperationLock();

  /// <summary>
  /// Ensures the concede request and its timeout are started at most once. Nothing in this class
  /// sets it back to false.
  /// </summary>
  bool localPlayerConceded;

  /// <summary>
  /// Ordered face-down cards per board position, used only for positions whose owner is not an
  /// IPrivateCardProvider. Lists can hold null placeholder slots made by
  /// PreparePrivateRegistryForInsert.
  /// </summary>
  public Dictionary<BoardPos, List<Card3D>> privateCards { get; } = new Dictionary<BoardPos, List<Card3D>>();

  /// <summary>
  /// Maps an entity id to its public Card3D. RegisterCard ignores duplicate ids, so the first card
  /// registered for an id stays until it is unregistered.
  /// </summary>
  Dictionary<string, Card3D> registeredCards = new Dictionary<string, Card3D>();

  protected override void Awake()
  {
    // Runs the singleton base setup before anything reads MatchManager.instance.
    base.Awake();
    currentState = MatchState.None;

    // Keeps the parser from processing until StartGame enables it after the match helpers exist.
    network.enabled = false;

    //Attach all the required components that dont need to be serialized and are stateless
    var networks = gameObject.GetComponents<MatchComponent>();
    _isSetup = false;
    // Gives every MatchComponent on this GameObject a back reference to this manager.
    for (int i = 0; i < networks.Length; ++i)
      networks[i].match = this;

    // With a RainierManager present, a modified viewport is applied to every rig camera except
    // LetterboxCamera; otherwise the letterbox camera is switched off. Without a RainierManager
    // the cameras are left unchanged.
    if (RainierManager.instance != null)
    {
      if (RainierManager.instance._modifiedCamViewport)
      {
        Rect camRect = new Rect(RainierManager.instance._x, RainierManager.instance._y, RainierManager.instance._width, RainierManager.instance._height);

        Camera[] cameras = cam.gameObject.GetComponentsInChildren<Camera>();
        for (int i = 0; i < cameras.Length; i++)
          if (cameras[i].name != "LetterboxCamera")
            cameras[i].rect = camRect;
      }
      else
      {
        GameObject letterBoxCamera = _Rainier.Scripts.Utils.CoreUtils.FindChildByName(cam.gameObject, "LetterboxCamera");

        if (letterBoxCamera)
          letterBoxCamera.SetActive(false);
      }
    }
  }

  private string cachedSubstitutionLangID_LowerCase = "";

	public string CachedSubstitutionLangID_LowerCase {
		get {
			return cachedSubstitutionLangID_LowerCase;
		}
		// The private setter stores the lower-case form and also sets the upper-case property, so
		// both stay in step. For example, "Fr" gives "fr" and "FR". It is assigned only in
		// GetDynamicPreloadBundleNames, so the upper-case value is null before that runs.
		private set {
			cachedSubstitutionLangID_LowerCase = value.ToLower ();
			CachedSubstitutionLangID_UpperCase = value.ToUpper ();
		}
	}

	public string CachedSubstitutionLangID_UpperCase { get; private set; }

	/// <summary>
	/// Called from the core network parser to set up the game block
	/// Any major network setup or input intitializations are to happen here
	/// </summary>
  public void StartGame(NetworkMatchController.MatchDetails game)
  {
    // Applies the saved hover preference before any card can be hovered in this match.
    if (bigCardHoverMenu)
      bigCardHoverMenu.IsHoverInspectionSettingEnabled = cardHoverIsEnabled;

    //Start the initial network calls to the servers now that we are ready
    network.enabled = true;
    MatchOrientation = game.matchOrientation;

    ModalDrawerBuilder modalContainer = RainierManager.instance.GetModalBuilderForOrientation(game.matchOrientation);

    // The turn-cleanup and confirmation helpers are built for the match's orientation, so they
    // must be created after the orientation is known.
    turnCleanup = new TurnCleanup(this, modalContainer);

    confirmationController = new MatchConfirmationController(modalContainer);

    // Empties the entity-to-source-card cache, which ResetRegistries does not touch, so ids from
    // an earlier match cannot resolve here.
    knownCards.Clear();

    bundlePreloader.StartPreload(GetDynamicPreloadBundleNames(game), "MatchPreload", 5);
	
    EmoteMenu.InitializeEmotes();

    // Feels weird, but user input is actually disabled during attract mode, so we turn it back on at the start of the match.
    ManagerSingleton<InteractionManager>.instance.enabled = true;
    // Index 0 is player 1 and index 1 is player 2 in game.players; the same mapping is used in
    // GetDynamicPreloadBundleNames.
    int playerIndex = NetworkMatchController.isPlayer1 ? 0 : 1;
    UpdateCachedDeckNameTelemetry(game, playerIndex);
    SendMatchStartTelemetry(game);
    
    // Drains parser operations that were queued before this point, after the network is enabled
    // and the helpers above exist.
    MatchNetworkParser.ParseQueuedOperations();

		// Only online matches wait for the opponent to ready up; the opponent's name comes from
		// the other index of game.players.
		if (!ClientHandler.instance.useOffline)
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine (MatchReadyUp(game.players[ NetworkMatchController.isPlayer1 ? 1 : 0 ].playerName));

  }

  /// <summary>
  /// Waits two seconds and then shows the localized waiting message with the opponent's name filled
  /// in. The bar sits at anchor 0.35 in landscape and 0.4 otherwise. MatchIsReady closes it; if
  /// MatchIsReady runs during the wait, no message appears.
  /// </summary>
  private IEnumerator MatchReadyUp(string opponentName)
  {
    _waitingForReady = true;
    yield return new WaitForSeconds(2f);

    if (!_waitingForReady)
      yield break;

    string opponentWaitingMessage = LocalizationManager.Instance.GetString("matchmaking_ui_friend_searching");
    opponentWaitingMessage = string.Format(opponentWaitingMessage, opponentName);
    float anchorY = MonoSingleton<MatchManager>.instance.IsLandscapeMatch ? 0.35f : 0.4f;
    MessageBarScreenSpace.Setup(opponentWaitingMessage, null, anchorY, true, false);

  }

  public void MatchIsReady()
  {
    _waitingForReady = false;
    MessageBarScreenSpace.Close();
  }

  static void UpdateCachedDeckNameTelemetry(NetworkMatchController.MatchDetails game, int playerIndex)
  {
    // Stores the local player's deck name under "deck_name" in the telemetry wrapper's DataCache.
    ManagerSingleton<TelemetryManagerWrapper>.instance.DataCache["deck_name"] = game.players[playerIndex].deckInfo.deckName;
  }

  /// <summary>
  /// Builds and sends the "match-start" event with both players' names and ids, the match id and
  /// the gameplay type. For casual play the game_mode field carries the lobby code instead of the
  /// game mode name. It also fills the opponent name label as a side effect.
  /// </summary>
  void SendMatchStartTelemetry(NetworkMatchController.MatchDetails game)
  {
    var data = new Dictionary<string, object>();

    data["player_1_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(game.players[0].playerName);
    data["player_2_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(game.players[1].playerName);
    data["player_1_id"] = game.players[0].playerId;
    data["player_2_id"] = game.players[1].playerId;
    data["match_id"] = game.matchID;

    data["gameplay_type"] = NetworkMatchController.gameplayType;
    data["game_mode"] = NetworkMatchController.gameplayType == GameplayType.CASUAL
			? NetworkMatchController.lobbyCode
			: NetworkMatchController.gameMode.ToString ();

    opponentName.SetTextDirect(NetworkMatchController.GetPlayerName(PlayerID.OPPONENT));

    TelemetryEvent telemetryEvent = new CustomEvent("match-start", Verbosity.INFO, data);
    ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(telemetryEvent);
  }

  /// <summary>
  /// Collects the asset bundles to preload: a thumbnail bundle for each card key in the local deck,
  /// then both players' coins, then the property badge bundle. Cards missing from the database give
  /// no thumbnail and are skipped. Duplicate names are not removed.
  /// </summary>
  private List<string> GetDynamicPreloadBundleNames(NetworkMatchController.MatchDetails game)
  {
    // Must run first, because the property badge bundle name added at the end is built from this
    // cached language id.
    CachedSubstitutionLangID_LowerCase = LocalizationManager.Instance.GetSubstitutionLanguage ("cards") ;
    List<string> bundlesToCache = new List<string>();

    int playerIndex = NetworkMatchController.isPlayer1 ? 0 : 1;

    // Daldedor and energy thumbnails
    foreach (var kvp in game.players[playerIndex].deckInfo.cards)
    {
			// Cache each dynamic substitution bundle
			string thumbnailName = GetThumbnailNameForID (kvp.Key);

			if (thumbnailName != null)
				bundlesToCache.Add (thumbnailName);
    }

    // Add my coins and the enemy coins
    bundlesToCache.Add(game.players[playerIndex].deckInfo.coin);
    // With two players, 1 - playerIndex is the opponent: 0 becomes 1 and 1 becomes 0.
    bundlesToCache.Add(game.players[1 - playerIndex].deckInfo.coin);

    bundlesToCache.Add(Inner3dController.GetPropertyBadgeBundleNameForLoc( 
		CachedSubstitutionLangID_LowerCase));

    return bundlesToCache;
  }

  public void SetOperationProcessingStatus(bool isOperationProcessing)
  {
    IsOperationProcessing = isOperationProcessing;
  }

  private string GetThumbnailNameForID(string cardID)
  {
    CardDataRow row = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardID);
    // Null when the card id has no database row, which the caller treats as "no bundle".
    return row?.GetThumbnailAssetBundleName();
  }

  void SetupPhaseAudio()
  {
    MatchAudioCollection.instance.Play(MatchAudioCollection.instance.setupPhaseAudio);
  }

  /// <summary>
  /// Lazily yields the sidebar, the attack overlay and the stack card overlay, in that order.
  /// InitializeSetup registers callbacks on each of them.
  /// </summary>
  public IEnumerable<IMatchManagerCallbackListener> GetBattleMenuCallbackListeners()
  {
    yield return matchInfoSidebar;
    yield return attackOverlay;
    yield return stackCardOverlay;
  }

  /// <summary>
  /// Only the attack and stack card overlays are exposed as action senders.
  /// </summary>
  public IEnumerable<IServerActionSenderController> GetActionSenderControllers()
  {
    yield return attackOverlay;
    yield return stackCardOverlay;
  }

  /// <summary>
  /// Does nothing after the first run. On that first run it registers listener callbacks,
  /// configures the sidebar, plays setup FX and audio, enters Setup (which notifies listeners) and
  /// then animates the local deck in. The opponent's deck animates only after the local one has
  /// finished.
  /// </summary>
  public IEnumerator InitializeSetup()
  {
    if (_isSetup)
      yield break;
    _isSetup = true;
    foreach (var callbackListener in GetBattleMenuCallbackListeners())
    {
      callbackListener.RegisterCallbacks(this);
    }

    matchInfoSidebar.SetupSidebarFromMatchSettings(NetworkMatchController.gameplayType, NetworkMatchController.gameMode);

    ManagerSingleton<FXManager>.instance.ProcessBoardEffects(CustomBoardFXType.Setup, true);

    SetupPhaseAudio();
    SetState(MatchState.Setup);
    PlayerController thisPlayer = board.GetPlayer(PlayerID.LOCAL);
    PlayerController other = board.GetPlayer(PlayerID.OPPONENT);
    yield return thisPlayer.deck.AnimateIn();
    yield return other.deck.AnimateIn();
  }

  /// <summary>
  /// Blocks the coin flip and hides the setup banner before running InitializeSetup.
  /// InitializeSetup is a no-op if setup already ran, but the message bar and menus are still
  /// closed.
  /// </summary>
  public IEnumerator SkipSetupFTUE()
  {
    coinFlip.BlockCoinFlip();
    HideSetupBanner();
    matchInfoSidebar.SetVisibility(true);
    yield return InitializeSetup();
    MessageBarScreenSpace.Close();
    menuNavigator.CloseAll();
  }

  /// <summary>
  /// With fromCoin true, it finds the coin-flip selection overlay and its drawer and finishes the
  /// flip before running InitializeSetup. If any of these objects is missing, the coroutine exits
  /// early and the message bar and menus are left open. With fromCoin false, it only closes the
  /// message bar and menus.
  /// </summary>
  public IEnumerator SkipSetup(bool fromCoin)
  {
    if (fromCoin)
    {
      BattleMenu coinFlipBattleMenu = MonoSingleton<SelectionOverlayOpener>.instance.GetBattleMenu(VariableSelectionSettings.SelectionMethod.COIN_FLIP);
      if (coinFlipBattleMenu == null)
        yield break;

      PlayerSelectionOverlay selectionOverlay = coinFlipBattleMenu as PlayerSelectionOverlay;
      if (selectionOverlay == null)
        yield break;

      ModalElementContainer drawer = selectionOverlay.GetAssociatedModalBuilder().Drawer;
      if (drawer == null)
        yield break;

      // Waits until either the coin flip overlay exists or its drawer has opened.
      while (!coinFlip.CheckNotNull() && drawer.IsClosed)
      {
        yield return null;
      }

      if (coinFlip.CheckNotNull())
      {
        // A coin that has not flipped yet is closed only after its overlay reaches the Opened
        // state.
        if (!coinFlip.HasFlipped())
        {
          while (coinFlip.currentState != CoinFlipOverlay.CoinOverlayState.Opened)
            yield return null;
        }

        coinFlip.Close();
      }

      if (!drawer.IsClosed)
        drawer.Close();

      HideSetupBanner();
      matchInfoSidebar.SetVisibility(true);
      yield return InitializeSetup();
    }
    MessageBarScreenSpace.Close();
    menuNavigator.CloseAll();
  }

  /// <summary>
  /// Ignored outside the Setup state. Stage -1 closes the bar; stages 0 and 1 show it at anchor
  /// 0.67, and only stage 1 attaches the end-turn button event. Stage 2 shows it lower, at 0.35 in
  /// landscape or 0.4 otherwise. Every call first disables the button, which
  /// SetBannerButtonInteractability can enable again.
  /// </summary>
  public void ShowSetupBanner(int stage, string bodyID)
  {
    if (currentState == MatchState.Setup)
    {
      showingSetupBanner = true;
      Button.ButtonClickedEvent evt = new Button.ButtonClickedEvent();
      evt.AddListener(OnClickBannerDone);
      MessageBarScreenSpace.SetButtonInteractability(false);

      switch (stage)
      {
        case -1: //Hide it
          MessageBarScreenSpace.Close();
          break;
        case 0:
          MessageBarScreenSpace.Setup(bodyID, null, 0.67f, true);
          break;
        case 1:
          MessageBarScreenSpace.Setup(bodyID, evt, 0.67f, true);
          break;
        case 2:
          float anchorY = MonoSingleton<MatchManager>.instance.IsLandscapeMatch ? 0.35f : 0.4f;
          MessageBarScreenSpace.Setup(bodyID, null, anchorY, true);
          break;
      }

    }
  }

  /// <summary>
  /// Works in any match state. It always shows the message at anchor 0.67 with no button event, and
  /// it marks the banner as shown so HideSetupBanner can close it.
  /// </summary>
  public void ShowGenericBanner(string bodyID)
  {
    showingSetupBanner = true;
    Button.ButtonClickedEvent evt = new Button.ButtonClickedEvent();
    evt.AddListener(OnClickBannerDone);
    MessageBarScreenSpace.SetButtonInteractability(false);
    MessageBarScreenSpace.Setup(bodyID, null, 0.67f, true);
  }

  public void SetBannerButtonInteractability(bool clickable)
  {
    if (currentState == MatchState.Setup)
    {
      MessageBarScreenSpace.SetButtonInteractability(clickable);
    }
  }

  //Used to hide the setup banner when we dont want to show it
  public void HideSetupBanner()
  {
    if (showingSetupBanner)
    {
      showingSetupBanner = false;
      MessageBarScreenSpace.Close();
    }
  }

  /// <summary>
  /// The stage-1 setup banner button ends the turn.
  /// </summary>
  void OnClickBannerDone()
  {
    MatchUserOperations.EndTurn();
  }

  public void OnPlayerTurn(int serverPlayer)
  {
    Debug.Log("player turn changed to " + serverPlayer);

    // Turn evolve param on if evolving this turn, timer if weakness, otherwise set to ambient
    ManagerSingleton<RainierAudio>.instance.SetAmbientEvolveParamTimer(RainierAudioParam.EvolveOrTimerParam.Neither);
    // Resets the evolve/timer audio parameters to their neutral and ambient values on every turn
    // change, before the new turn owner is decided.
    ManagerSingleton<RainierAudio>.instance.SetParamEvolveTimerToAmbient();

    SetState(WhoseTurnIsThis(serverPlayer));
  }

  /// <summary>
  /// Index 0 means Setup and leaves the audio unchanged. Index 1 is player 1's turn and index 2 is
  /// player 2's. For example, if this client is player 2 and the index is 2, the result is
  /// LocalTurn. Any other index maps to OpponentTurn. It also sets the audio player parameter as a
  /// side effect.
  /// </summary>
  public MatchState WhoseTurnIsThis(int serverPlayerIndex)
  {
    if (serverPlayerIndex == 0)
    {
      //setup
      return MatchState.Setup;
    }

    bool itsMyTurn = (serverPlayerIndex == 1 && NetworkMatchController.isPlayer1)
      || (serverPlayerIndex == 2 && !NetworkMatchController.isPlayer1);

    if (itsMyTurn)
    {
      ManagerSingleton<RainierAudio>.instance.SetParamPlayer(RainierAudioParam.PlayerParam.Player);
    }
    else
    {
      ManagerSingleton<RainierAudio>.instance.SetParamPlayer(RainierAudioParam.PlayerParam.Opponent);
    }

    return (!itsMyTurn ? MatchState.OpponentTurn : MatchState.LocalTurn);
  }

  /// <summary>
  /// The state is stored first so listeners and ToggleActivePlayerInfo read the new value.
  /// endTurnPressed is cleared on entering LocalTurn so the new turn starts as playable.
  /// </summary>
  void SetState(MatchState newState)
  {
    currentState = newState;

    if(newState == MatchState.LocalTurn)
      endTurnPressed = false;

    if (MatchStateChanged != null)
      MatchStateChanged(newState);

    ToggleActivePlayerInfo(newState);
  }

  public bool IsMyTurn
  {
    get
    {
      return (currentState == MatchState.LocalTurn) && !endTurnPressed;
    }
  }

  public void AddSingleUseActionAvailableCallback(UnityAction<string, bool> singleUseActionAvailableCallback, PlayerID whichPlayer)
  {
    if (whichPlayer == PlayerID.LOCAL)
      SingleUseActionLocalAvailableStateChanged += singleUseActionAvailableCallback;
    else
      SingleUseActionOpponentAvailableStateChanged += singleUseActionAvailableCallback;
  }

  public void RemoveSingleUseAvailableCallback(UnityAction<string, bool> singleUseActionAvailableCallback, PlayerID whichPlayer)
  {
    if (whichPlayer == PlayerID.LOCAL)
      SingleUseActionLocalAvailableStateChanged -= singleUseActionAvailableCallback;
    else
      SingleUseActionOpponentAvailableStateChanged -= singleUseActionAvailableCallback;
  }

  /// <summary>
  /// Only LOCAL and OPPONENT are dispatched; any other PlayerID is ignored.
  /// </summary>
  public void UpdateSingleUseActionAvailability(PlayerID whichPlayer, string singleUseActionKey, bool isAvailable)
  {
    switch (whichPlayer)
    {
      case PlayerID.LOCAL:
        SingleUseActionLocalAvailableStateChanged?.Invoke(singleUseActionKey, isAvailable);
        break;
      case PlayerID.OPPONENT:
        SingleUseActionOpponentAvailableStateChanged?.Invoke(singleUseActionKey, isAvailable);
        break;
    }
  }

  /// <summary>
  /// Gets the requested card, initializes if required
  /// </summary>
  /// <param name="id">Entity reference ID used internally or "PRIVATE" to recieve one from the privates stack</param>
  /// <returns></returns>
  public Card3D GetCard(string id, BoardPos pos = BoardPos.UNSPECIFIED, int positionIndex = -1, bool initBig = true, bool forceRefresh = false, bool reportErrorIfDoesNotExist = true)
  {
    int index = positionIndex;
    // Null or empty ids return null without logging an error.
    if (string.IsNullOrEmpty(id))
      return null;

    // Ids are matched by the "PRIVATE" prefix. Such cards come from the private sources in
    // GetPrivateCard; they get an address and view mode but are never added to registeredCards.
    if (id.StartsWith("PRIVATE"))
    {
      var privateCard = GetPrivateCard(pos, index);
      if (privateCard != null)
      {
        privateCard.CardAddress = new CardAddress() { entityID = id, pos = pos, index = index };
        privateCard.TransitionToCardView(initBig ? CardViewMode.BIG : CardViewMode.SMALL);
      }
      return privateCard;
    }

    // With forceRefresh, a registration whose card now belongs to a different position than the
    // one asked for is dropped, so the card is resolved again below from CardInfo.
    if (forceRefresh && registeredCards.ContainsKey(id) && registeredCards[id].CurrentOwnerBoardPos != pos)
    {
      registeredCards.Remove(id);
    }
    Card3D card = registeredCards.ContainsKey(id) ? registeredCards[id] : null;

    if (card == null)
    {
      CardInfo info = CardInfo.Get(id);
      if (info != null)
      {
        // For an UNSPECIFIED position the card's current position is used. For example, an entity
        // whose info says HAND_LOCAL with index -1 takes the first private card from the local
        // hand provider and makes it public.
        BoardPos regPos = pos == BoardPos.UNSPECIFIED ? info.currentPos : pos;
        card = GetPrivateCard(regPos, index);
        // If no private card is available to turn into this entity, the method returns null
        // without logging, whatever reportErrorIfDoesNotExist says.
        if (card == null)
          return null;
        card.MakeCardPublic(id, regPos, initBig, info);
      }
    }

    if (card != null)
    {
      // The address records the position exactly as requested, which may still be UNSPECIFIED, not
      // the position resolved above.
      card.CardAddress = new CardAddress() { entityID = id, pos = pos, index = index };
    }
    else if (reportErrorIfDoesNotExist)
    {
      Debug.LogError($"GetCard: no card for entity {id} at {pos}@{index}");
    }
    return card;
  }

  public bool IsCardRegistered(string entityID)
  {
    return registeredCards.ContainsKey(entityID);
  }

  public bool TryGetRegisteredCard(string entityID, out Card3D foundCard)
  {
    return registeredCards.TryGetValue(entityID, out foundCard);
  }

  /// <summary>
  /// Does NOT put the card in the waiting state, just initializes it
  /// </summary>
  public void PrepareCard(string id, BoardPos pos = BoardPos.UNSPECIFIED, int index = -1, bool initBig = true)
  {
    GetCard(id, pos, index, initBig);
  }

  /// <summary>
  /// Checks its sources in priority order. First it takes a card already queued at this address in
  /// the waiting owner. Next, for a provider-backed zone, it asks that zone (index below 0 means
  /// the first card). Otherwise it uses the first entry of the privateCards list, ignoring the
  /// index. It returns null when none of these has a card.
  /// </summary>
  Card3D GetPrivateCard(BoardPos pos, int index)
  {
    Card3D instance = null;
    //if we have a card being queued, return that one
    if (MonoSingleton<MatchManager>.instance.WaitingOwner.TryGetPrivateWaitingCard(new CardAddress() { pos = pos, index = index}, out instance))
    {
      return instance;
    }

    //Get control of the relevant zone on the board and request a card from them
    if (GetOwnerForBoardPos(pos) is IPrivateCardProvider pcp)
    {
      if (index < 0)
      {
        instance = pcp.GetFirstPrivateCard();
        return instance;
      }
      else
      {
        instance = pcp.GetPrivateCardAtIndex(index);
        return instance;
      }
    }

    if (!privateCards.ContainsKey(pos))
      return null;

    if (privateCards[pos].Count == 0)
      return null;

    return privateCards[pos][0];
  }

  /// <summary>
  /// Moves the cards at removeIndices[i] to insertIndices[i], so insertIndices needs at least as
  /// many entries as removeIndices. removeIndices is sorted in place, which changes the caller's
  /// list. Example: [A,B,C,D] with remove [0,2] and insert [3,0] pairs A with 3 and C with 0.
  /// Removing 2 and then 0 leaves [B,D]; C then goes in at 0 and A at 3, giving [C,B,D,A], and the
  /// method returns [C,A].
  /// </summary>
  public List<Card3D> RearrangePrivateCards(BoardPos pos, List<int> removeIndices, List<int> insertIndices)
  {
    var list = privateCards[pos];
    var removeCount = removeIndices.Count;
    var insertCount = insertIndices.Count;

    var removedCards = new List<KeyValuePair<Card3D, int>>();
    for (int i = 0; i < removeCount; ++i)
      removedCards.Add(new KeyValuePair<Card3D, int>(list[removeIndices[i]], insertIndices[i]));

    // Removing from the highest index down keeps the lower indices still to be removed valid.
    removeIndices.Sort();
    removeIndices.Reverse();
    for (int i = 0; i < removeCount; ++i)
      list.RemoveAt(removeIndices[i]);

    // Inserting in ascending target order makes each target index refer to the list as it grows,
    // so the final positions match insertIndices.
    removedCards.Sort((lhs, rhs) => lhs.Value.CompareTo(rhs.Value));
    for (int i = 0; i < insertCount; ++i)
      list.Insert(removedCards[i].Value, removedCards[i].Key);

    return removedCards.Select(pair => pair.Key).ToList();
  }

  /// <summary>
  /// Caches entity id to source card id. It outlives ResetRegistries and UnregisterCard, and only
  /// StartGame clears it, so names still resolve for cards that have left the board.
  /// </summary>
  private Dictionary<string, string> knownCards = new Dictionary<string, string>();
  /// <summary>
  /// Reads the cache and falls back to CardInfo. Only non-null results are cached, so a miss is
  /// looked up again on the next call.
  /// </summary>
  public string GetSourceCardIdForEntity(string entityID)
  {
    string result;
    if (!knownCards.TryGetValue(entityID, out result))
    {
      result = CardInfo.Get(entityID)?.cardSourceID;

      // Should *always* be set in this case unless the user manages to navigate somewhere they shouldn't.
      if (null != result)
        knownCards[entityID] = result;
    }

    return result;
  }

  /// <summary>
  /// Resolves only through the knownCards cache, never through CardInfo. "PRIVATE" is matched
  /// exactly here, not by prefix as in GetCard. Each failure returns false with a readable
  /// placeholder in cardName.
  /// </summary>
  public bool TryGetCardNameFromEntityID(string entityID, out string cardName, bool localizedName = true)
  {
    if (string.IsNullOrEmpty(entityID) || entityID.Equals("PRIVATE"))
    {
      cardName = PrivateCardID;
      return false;
    }

    if (!knownCards.ContainsKey(entityID))
    {
      cardName = "Unknown";
      return false;
    }
    
    var cardRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(knownCards[entityID]);
    if (cardRow == null)
    {
      cardName = "No Db Entry for " + knownCards[entityID];
      return false;
    }

    cardName = localizedName ? cardRow.LocalizedCardName : cardRow.EnglishCardName;

    return true;
  }

  /// <summary>
  /// Unlike the name lookup, this falls back to CardInfo for uncached entities, but it does not add
  /// that result to the cache.
  /// </summary>
  public bool TryGetCardIDFromEntityID(string entityID, out string cardID)
  {
    if (string.IsNullOrEmpty(entityID))
    {
      cardID = EmptyCardID;
      return false;
    }

    if (entityID.Equals("PRIVATE"))
    {
      cardID = PrivateCardID;
      return false;
    }

    if (!knownCards.ContainsKey(entityID))
    {
      CardInfo theCard = CardInfo.Get(entityID);
      if (theCard != null)
      {
        cardID = theCard.cardSourceID;
        return true;
      }

      cardID = UnknownCardID;
      return false;
    }
    else
    {
      cardID = knownCards[entityID];
      return true;
    }
  }

  /// <summary>
  /// The source id is cached even when the entity is already registered. For both maps the first
  /// value stored for an id is kept.
  /// </summary>
  public void RegisterCard(string entityID, Card3D card)
  {
    if(!knownCards.ContainsKey(entityID))
    {
      knownCards.Add(entityID, card.cardSourceID);
    }

    if (registeredCards.ContainsKey(entityID))
      return;

    registeredCards.Add(entityID, card);
  }

  /// <summary>
  /// Removes by the card's entity id, so whatever card is registered under that id is removed. The
  /// knownCards entry is kept.
  /// </summary>
  public void UnregisterCard(Card3D card)
  {
    if (registeredCards.ContainsKey(card.entityID))
    {
      registeredCards.Remove(card.entityID);
    }
  }

  /// <summary>
  /// Provider-backed positions track their own private cards, so nothing is stored for them here. A
  /// card already in the list is not added twice.
  /// </summary>
  public void RegisterPrivateCard(BoardPos pos, Card3D card)
  {
    if (MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(pos) is IPrivateCardProvider)
      return;

    if (privateCards.ContainsKey(pos))
    {
      if (!privateCards[pos].Contains(card))
        privateCards[pos].Add(card);
    }
    else
      privateCards.Add(pos, new List<Card3D>() { card });
  }

  /// <summary>
  /// Reserves null slots at the front or the back, which InsertPrivateCardAtIndex then fills. The
  /// position must already have a list. Example: [A,B] with 2 slots at the front gives
  /// [null,null,A,B], and inserting X at slot 1 gives [null,X,A,B].
  /// </summary>
  public void PreparePrivateRegistryForInsert(BoardPos pos, int numInsertedCards, bool addToFront)
  {
    List<Card3D> reg = privateCards[pos];
    for (int i = 0; i < numInsertedCards; ++i)
    {
      if (addToFront)
        reg.Insert(0, null);
      else
        reg.Add(null);
    }
  }

  public void InsertPrivateCardAtIndex(BoardPos pos, Card3D privatizedCard, int overwriteSlotIndex)
  {
    privateCards[pos][overwriteSlotIndex] = privatizedCard;
  }

  /// <summary>
  /// An index past the end is clamped to the last card. For example, with 3 cards an index of 5
  /// removes index 2. An empty or missing list gives null.
  /// </summary>
  private Card3D UnregisterPrivateCard(BoardPos pos, int index = 0)
  {
    if (privateCards.ContainsKey(pos))
    {
      int count = privateCards[pos].Count;
      if (count == 0)
        return null;

      if (index > count - 1)
        index = count - 1;

      Card3D card = privateCards[pos][index];
      privateCards[pos].RemoveAt(index);

      return card;
    }
    return null;
  }

  /// <summary>
  /// If the board position is left unset, this will search all board positions and remove the card from whatever position it was in
  /// </summary>
  /// <param name="card"></param>
  /// <param name="pos"></param>
  public void UnregisterPrivateCard(Card3D card, BoardPos pos = BoardPos.UNSPECIFIED)
  {
    // Removes the first match found while enumerating the dictionary and stops, so the card leaves
    // only one list.
    if (pos == BoardPos.UNSPECIFIED)
    {
      foreach (var kvp in privateCards)
      {
        if (kvp.Value.Remove(card))
          return;
      }
    }
    else if (privateCards.TryGetValue(pos, out List<Card3D> cardList))
    {
      cardList.Remove(card);
    }
  }

  /// <summary>
  /// Moves the first private card of prevPos. RegisterPrivateCard ignores provider-backed
  /// positions, so for such a toPos the card only leaves prevPos.
  /// </summary>
  public Card3D MovePrivateCard(BoardPos prevPos, BoardPos toPos)
  {
    Card3D result = UnregisterPrivateCard(prevPos);
    if (result != null)
      RegisterPrivateCard(toPos, result);
    return result;
  }

  public void MovePrivateCard(Card3D card, BoardPos prevPos, BoardPos toPos)
  {
    UnregisterPrivateCard(card, prevPos);
    RegisterPrivateCard(toPos, card);
  }

  public void ResetRegistries()
  {
    // The keys are copied with ToList because removing dictionary entries while enumerating Keys
    // would throw. Both decks' private lists are kept and all other positions are dropped.
    foreach (var pos in privateCards.Keys.ToList())
    {
      if (pos != BoardPos.OPPONENT_DECK && pos != BoardPos.PLAYER_DECK)
        privateCards.Remove(pos);
    }
    registeredCards.Clear();
  }

  /// <summary>
  /// Network handling is stopped before anything is unloaded or pooled. The registered cards are
  /// passed as a copied list.
  /// </summary>
  public void CleanupMatch()
  {
    // Stop listening to whatever might stil be happening
    MatchNetworkParser.CancelOperationAndResetCachedStaticElements();

    // Get rid of whatever might have been loaded by extending preloads
    MonoSingleton<MatchManager>.instance.AssetBundlePreloader.UnloadAll();

    // Iterate and deregister all cards and return them to the pool
    cleanupHandler.ReturnAllCardsToPool(privateCards, registeredCards.Values.ToList(), board.GetAllBoardCardOwners());
  }

  public void CloseEverythingForMatchEnd()
  {
    // Close out menus, bigCards, etc
    cleanupHandler.CleanupMenus();

    // Close everything else.
    cleanupHandler.CleanupCoveringUI();
  }

	/// <summary>
	/// Starts ForceMatchLossAfterConcedeTimeout before sending the concede. If Concede throws, that
	/// coroutine is stopped and restarted with skipTimer so the loss is handled at once; the
	/// exception is not rethrown.
	/// </summary>
	public void ConcedeMatch()
	{
		if (localPlayerConceded)
		{
			return;
		}

    localPlayerConceded = true;

		var timeoutControl = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(MatchNetworkParser.ForceMatchLossAfterConcedeTimeout());
		try
		{
			MatchUserOperations.Concede();
		}
		catch (Exception)
		{
			if (null != timeoutControl)
			{
				// Kill timeout and go straight to handling it if the match died.
				AnywhereCoroutine.Instance.unmanaged.StopCoroutine(timeoutControl);
			}

			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(MatchNetworkParser.ForceMatchLossAfterConcedeTimeout(skipTimer: true));
		}
	}

  /// <summary>
  /// Runs on every SetState. It refreshes the open menu's action display, updates the board turn
  /// indicator, and plays the player or opponent turn-start FX, passing whether the turn is local.
  /// </summary>
  public void ToggleActivePlayerInfo(MatchState whoseTurn)
  {
    //highlight active player info from the top
    RefreshVisibleActionDisplays();

    ManagerSingleton<FXManager>.instance._board3dViewController.SetBoardTurnIndicator(whoseTurn);
    ManagerSingleton<FXManager>.instance.ProcessBoardEffects(whoseTurn == MatchState.LocalTurn ? CustomBoardFXType.PlayerTurnStart : CustomBoardFXType.OpponentTurnStart, whoseTurn == MatchState.LocalTurn);
  }

  /// <summary>
  /// Only an open menu that implements IRefreshableActionDisplay is refreshed, and only after
  /// usabilityRefreshFrameDelay frames.
  /// </summary>
  public void RefreshVisibleActionDisplays()
  {
    if (menuNavigator.IsAnyMenuOpen())
    {
      if (menuNavigator.CurrentMenu is IRefreshableActionDisplay refreshableActionDisplay)
      {
        AnywhereCoroutine.Instance.YieldForFrames(usabilityRefreshFrameDelay)
          .ThenExecute(Command.Obtain(refreshableActionDisplay, (actionDisplay) => actionDisplay.RefreshActionUsability()));
      }
    }
  }

  /// <summary>
  /// Returns true if any card's selection highlight evaluation returned true. The |= still
  /// evaluates every card. Buff states are re-evaluated only for cards with info that are local or
  /// sit in a non-private position, so opponent cards in hidden zones are skipped.
  /// </summary>
  public bool ReEvaluateCardsForPossibleActions(bool unlockHighlights = false)
  {
    if (unlockHighlights)
      lockedHighlightStates = HighlightView.HighlightState.OFF;

    bool result = false;
    foreach (var reg in registeredCards)
    {
      result |= reg.Value.ReEvaluateSelectionHighlights();
      if (reg.Value.cardInfo != null)
      {
        if (reg.Value.playerID == PlayerID.LOCAL || !MatchUtils.IsPosPrivate(reg.Value.cardInfo.currentPos))
          reg.Value.ReEvaluateBuffStates();
      }
    }
    return result;
  }

  /// <summary>
  /// Opponent cards are switched off through the card's SetHighlight, while the local variant below
  /// clears highlights through each card's view.
  /// </summary>
  public void DisableAllCardHighlightsForOpponent()
  {
    foreach (var reg in registeredCards)
    {
      if (reg.Value.playerID == PlayerID.OPPONENT)
        reg.Value.SetHighlight(HighlightView.HighlightState.OFF);
    }
  }

  public void DisableAllCardHighlightsForLocalPlayer()
  {
    foreach (var reg in registeredCards)
    {
      if (reg.Value.playerID == PlayerID.LOCAL)
        reg.Value.view.ClearHighlights(HighlightView.HighlightState.OFF);
    }
  }

  /// <summary>
  /// Lock the highlight states for each card until onscreen overlays are closed
  /// </summary>
  public void LockHighlights(HighlightView.HighlightState lockMask)
  {
    lockedHighlightStates = lockMask;
  }

  /// <summary>
  /// dontClear is passed to each registered card's view; the default of OFF is passed when no mask
  /// is given.
  /// </summary>
  public void DisableAllCardHighlights(HighlightView.HighlightState dontClear = HighlightView.HighlightState.OFF)
  {
    foreach (var reg in registeredCards)
    {
      reg.Value.view.ClearHighlights(dontClear);
    }
  }

  /// <summary>
  /// Damage items skip highlighting receivers, but both players' slot drop highlights are still
  /// refreshed afterwards.
  /// </summary>
  public void ShowDroppableCardBorderHighlightsForValidReceivers(Card3D draggedAttachableItem)
  {
    if (!draggedAttachableItem.IsDamage)
    {
      foreach (var entityID in draggedAttachableItem.cardInfo.attachableEntities)
      {
        Card3D card = GetCard(entityID);
        // GetCard can return null for an entity it cannot resolve, so such entities are skipped.
        if (card != null && card.CanAttach(draggedAttachableItem))
          card.view.SetHighlight(HighlightView.HighlightState.DROPPABLE);
      }
    }

    // There may be more than one attached card, so iterate and update them if so
    EvaluateDroppableCardBorderHighlightsForPlayer(PlayerID.LOCAL);
    EvaluateDroppableCardBorderHighlightsForPlayer(PlayerID.OPPONENT);
  }

  /// <summary>
  /// Only slots that can take drops are refreshed; hand, deck, lost zone and discard owners are
  /// skipped. A slot that returns no card list is ignored.
  /// </summary>
  private void EvaluateDroppableCardBorderHighlightsForPlayer(PlayerID playerID)
  {
    PlayerController player = MonoSingleton<MatchManager>.instance.board.GetPlayer(playerID);
    foreach (var owner in player.GetAllPlayerSlots())
    {
      if (CanOwnerReceiveDrops(owner))
      {
        var cardsInSlot = owner.GetOwnedCards();
        if (cardsInSlot != null)
        {
          foreach (var card in cardsInSlot)
          {
            card.RefreshDropHighlight();
          }
        }
      }
    }
  }

  private bool CanOwnerReceiveDrops(PlayerCardOwner owner)
  {
    if (owner == null)
      return false;

    if (owner is HandController || owner is DeckController || owner is LostZoneController || owner is DiscardController)
      return false;

    return true;
  }

  public void EnableHighlightsForCardsWaitingForDrop()
  {
    foreach (var card in registeredCards)
      if (card.Value.AwaitingDrop)
        card.Value.view.AddHighlight(HighlightView.HighlightState.DROPPABLE);
  }

  public void EnableHighlightsForCardsWaitingForSelection()
  {
    foreach (var owner in board.GetAllBoardCardOwners())
    {
      if (owner == null)
        continue;

      owner.SetHighlightForSelectableCards();
    }
  }

  /// <summary>
  /// Highlights every position the card can be placed on. Any attach or evolve action also
  /// highlights the local pending area.
  /// </summary>
  public void ProcessCardPickupBoardHighlights(Card3D card, bool turnOn = true)
  {
    if (card.cardInfo.placeableBoardPos.Count > 0)
    {
      for (int i = 0; i < card.cardInfo.placeableBoardPos.Count; ++i)
        SetDroppableHighlightStateForBoardPos(card.cardInfo.placeableBoardPos[i], turnOn);
    }

    if (card.cardInfo.activeUsableActions.Count > 0)
    {
      for (int i = 0; i < card.cardInfo.activeUsableActions.Count; ++i)
      {
        MatchAction matchAction = card.cardInfo.activeUsableActions[i];
        if (matchAction.actionType == ActionType.ATTACH
          || matchAction.actionType == ActionType.EVOLVE)
          SetDroppableHighlightStateForBoardPos(Board.GetBoardPos(PlayerPos.PENDING, PlayerID.LOCAL), turnOn);
      }
    }
  }

  /// <summary>
  /// Highlights the drop region of every slot on both sides that is currently awaiting a drop. The
  /// owner check uses Unity's destroyed-object null test.
  /// </summary>
  public void SetupDroppableHighlightsForOwnersWithDropOverrides(bool turnOn = true)
  {
    foreach (var owner in board.GetPlayer(PlayerID.LOCAL).GetAllPlayerSlots())
    {
      if (owner && owner.AwaitingDrop)
        SetDroppableHighlightStateForOwner(owner, turnOn);
    }
    foreach (var owner in board.GetPlayer(PlayerID.OPPONENT).GetAllPlayerSlots())
    {
      if (owner && owner.AwaitingDrop)
        SetDroppableHighlightStateForOwner(owner, turnOn);
    }
  }

  /// <summary>
  /// Only local positions and the shared stadium are highlighted; opponent positions return at
  /// once.
  /// </summary>
  private void SetDroppableHighlightStateForBoardPos(BoardPos bPos, bool turnOn)
  {
    if (Board.GetPlayerI(bPos) != PlayerID.LOCAL && bPos != BoardPos.STADIUM)
      return;

    PlayerCardOwner owner = GetOwnerForBoardPos(bPos);
    SetDroppableHighlightStateForOwner(owner, turnOn);
  }

  private void SetDroppableHighlightStateForOwner(PlayerCardOwner owner, bool turnOn)
  {
    HighlightView.HighlightState hs = turnOn ? HighlightView.HighlightState.DROPPABLE : HighlightView.HighlightState.OFF;
    HighlightView highlight = owner.GetDropRegionHighlight();
    highlight.SetHighlight(hs);
  }

  /// <summary>
  /// Positions ending in LOCAL map to the LOCAL controller when this client is player 1 and to the
  /// OPPONENT controller otherwise. The OPPONENT positions map the other way round. For example,
  /// for player 2, ACTIVE_LOCAL returns board.GetPlayer(PlayerID.OPPONENT).active. The stadium
  /// always comes from the LOCAL player. Positions not listed return null.
  /// </summary>
  public PlayerCardOwner GetOwnerForBoardPos(BoardPos pos)
  {
    //We call these holders with a 'CardOwner' script switching out based on context

    PlayerID localControllerIndex = NetworkMatchController.isPlayer1 ? PlayerID.LOCAL : PlayerID.OPPONENT;
    PlayerID otherControllerIndex = NetworkMatchController.isPlayer1 ? PlayerID.OPPONENT : PlayerID.LOCAL;

    switch (pos)
    {
      case BoardPos.STADIUM:
        return board.GetPlayer(PlayerID.LOCAL).stadium;
      case BoardPos.ACTIVE_LOCAL:
        return board.GetPlayer(localControllerIndex).active;
      case BoardPos.ACTIVE_OPPONENT:
        return board.GetPlayer(otherControllerIndex).active;
      case BoardPos.BENCH_LOCAL:
        return board.GetPlayer(localControllerIndex).bench;
      case BoardPos.BENCH_OPPONENT:
        return board.GetPlayer(otherControllerIndex).bench;
      case BoardPos.PENDING_LOCAL:
        return board.GetPlayer(localControllerIndex).pendingCard;
      case BoardPos.PENDING_OPPONENT:
        return board.GetPlayer(otherControllerIndex).pendingCard;
      case BoardPos.HAND_LOCAL:
        return board.GetPlayer(localControllerIndex).hand;
      case BoardPos.HAND_OPPONENT:
        return board.GetPlayer(otherControllerIndex).hand;
      case BoardPos.PLAYER_DECK:
        return board.GetPlayer(localControllerIndex).deck;
      case BoardPos.OPPONENT_DECK:
        return board.GetPlayer(otherControllerIndex).deck;
      case BoardPos.LOST_ZONE_LOCAL:
        return board.GetPlayer(localControllerIndex).lostZone;
      case BoardPos.LOST_ZONE_OPPONENT:
        return board.GetPlayer(otherControllerIndex).lostZone;
      case BoardPos.DISCARD_PILE_LOCAL:
        return board.GetPlayer(localControllerIndex).discard;
      case BoardPos.DISCARD_PILE_OPPONENT:
        return board.GetPlayer(otherControllerIndex).discard;
      case BoardPos.PRIZES_LOCAL:
        return board.GetPlayer(localControllerIndex).prize;
      case BoardPos.PRIZES_OPPONENT:
        return board.GetPlayer(otherControllerIndex).prize;
      default:
        return null;
    }
  }

  public void OpenBoardInspection()
  {
    // Opens board inspection for the current menu's main card, only when a menu is open and board
    // inspection is not already showing.
    if (menuNavigator.IsAnyMenuOpen() && !boardInspectionMenu.isOpen)
      boardInspectionMenu.Setup(menuNavigator.CurrentMenu.GetMainCard);
  }

  public IEnumerable<Card3D> GetAllPublicCard3Ds()
  {
    // Returns the dictionary's live value collection, so registering or unregistering cards while
    // enumerating it would throw.
    return registeredCards.Values;
  }
}
