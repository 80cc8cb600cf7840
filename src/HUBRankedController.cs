/*
 * Starts online matchmaking from the ranked hub screen. Play checks the season (for Ranked only),
 * the queue state and the active deck. A missing or invalid deck opens a modal that leads to deck
 * select. Otherwise Play prepares the avatar cameras and lighting, joins matchmaking with success
 * and error callbacks, and opens the matchmaking overlay. A non-empty lobby code set through
 * UpdateLobbyCode turns the request into a Private match. A command-line path started from
 * Initialize can select the first Standard deck, call Play on its own and later load a saved board
 * state.
 */
using MatchLogic;
using RainierClientSDK.source.PacketFactory;
using RainierClientSDK.source.SeasonRank;
using SharedLogicUtils;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.TutorialData;
using SharedSDKUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using LANNOLIX.Events;
using LANNOLIX.Localization;
using LANNOLIX.Localization.Api;
using LANNOLIX.Rainier.Client3rdParty.Core;
using LANNOLIX.UI;
using LANNOLIX.UI.InfoOverlay.Shared;
using LANNOLIX.UI.ModalPopupInterfaces;
using LANNOLIX.UI.PlaySubGroups;
using LANNOLIX_Sort;
using UnityEngine;
using UnityEngine.Events;

public class HUBRankedController : HUBScreenController, IDeckSelectListener
{
    [Header("References")]
    [SerializeField] private UnityEngine.UI.Button playButton;

    [Header("External References")]
    [SerializeField] private HUBDeckSelectController deckSelectController;

    /// <summary>
    /// An empty code keeps the hub's gameplay type in Play; any other value makes Play request a
    /// Private match and send this code.
    /// </summary>
    private string lobbyCode = "";

    [SerializeField][Tooltip("social button on landscape that opens to the avatar customization screen")]
    private UnityEngine.UI.Button socialButton;
    [SerializeField][Tooltip("drag manager that handles the portrait social page tabs")]
    private PageDragManager socialPageDragManager;
    [SerializeField][Tooltip("the index of the socialPageDragManager tab for the avatar customization page")]
    private int customizePageIndex;

    /// <summary>
    /// Filled only when OpenOutfitCustomization runs, through referenceProvider.TryGetReference.
    /// </summary>
    private OverlayManager overlayManager;
    private MatchmakingOverlay matchmakingOverlay;

    protected override bool _showTopHud { get { return false; } }
    protected override bool _showBottomHud { get { return false; } }

    public override void Initialize()
    {
        // The debug check runs before base.Initialize; its work is deferred to a coroutine, so
        // base setup still runs first in practice.
        StartGameFromDebugCommands();
        base.Initialize();
    }

    #region HandleDebugCommands
    private void StartGameFromDebugCommands()
    {
        // Without a main menu controller there is no deck select controller to pick a deck from,
        // so the debug path stops here.
        if (!RainierManager.instance._mainMenuController)
            return;

        if (CommandLineOptionsProvider.instance.FindMatch)
        {
            // The coroutine runs on the shared unmanaged runner, not on this component, so it is
            // not tied to this screen's lifetime.
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(DelayedForceMatchmaking());
        }
    }

    public IEnumerator DelayedForceMatchmaking()
    {
        yield return new WaitForSeconds(1f);
        // The controller is checked again because it may have gone away during the one-second
        // wait.
        if (!RainierManager.instance._mainMenuController)
            yield break;

        // ForceMatchmaking runs as the callback once a deck is chosen; it ignores the deck it
        // gets, because Play looks up the active deck itself.
        RainierManager.instance._mainMenuController.deckSelectController.SetFirstActiveDeck(GameMode.Standard, ForceMatchmaking);
        if (CommandLineOptionsProvider.instance.StartingSavedState)
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(DelayedStartSavedState());
    }

    public void ForceMatchmaking(DeckInfo deckinfo)
    {
        Play();
        CommandLineOptionsProvider.instance.FindMatchComplete();
    }

    public IEnumerator DelayedStartSavedState()
    {
        // Polls once per frame until both the match manager and the current match info exist, then
        // waits three more seconds before loading the board state.
        while (MatchManager.instance == null || NetworkMatchController.currentMatchInfo == null)
            yield return null;

        yield return new WaitForSeconds(3f);
        CommandLineOptionsProvider.instance.StartSavedStateComplete();
        // The state file is looked up in a fixed subfolder of local application data, by the name
        // last stored under the LastSavedGameState preference.
        string folderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CardLogicEditorDeckBuilder");
        string path = PlayerPrefs.GetString("LastSavedGameState");
        DeveloperTools.SetBoardState.TestSetBoardState.TriggerLoadState(folderPath, path);
    }
    #endregion

    public void UpdateLobbyCode(string code)
    {
        lobbyCode = code;
        // The code is also saved to PlayerPrefs, so it outlives this controller instance.
        PlayerPrefs.SetString("Lobby Code", code);
    }

    public void Play()
    {
        // A season that is not valid blocks only Ranked play; other gameplay types go on.
        if (!HUBLeagueTowerController.SeasonIsValid && HUBGameModeController.gameplayType == GameplayType.Ranked)
        {
            RainierManager.instance.DisplayMessage("home_ranked", "feature_not_available");
            return;
        }

        // Pressing play again while already queued does nothing, so no second matchmaking request
        // is made.
        if (NetworkMatchController.inMatchQueue)
            return;

        GlobalAudioCollection.instance.ResetMatchMusicVariables();
        MatchNetworkParser.ResetCachedStaticElements(); //clear out cached cosmetics in case there is an illusion
        // An empty lobbyCode keeps the hub's gameplay type (for example Ranked), while a code such
        // as "AB12" forces Private.
        GameplayType currentGameplay = string.IsNullOrEmpty(lobbyCode) ? HUBGameModeController.gameplayType : GameplayType.Private;
        GameMode currentMode = HUBGameModeController.gameMode;

        // With no active deck for the mode, a blocking modal offers Cancel or a button that opens
        // deck select, and nothing is queued.
        if (!DeckValidationManager.TryGetActiveDeck(currentMode, out DeckInfo deck))
        {
            UnityEngine.UI.Button.ButtonClickedEvent onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            onClick.AddListener(RainierManager.instance._mainMenuController.OpenDeckSelect);

            var arguments = new ModalPopupSetupData("no_active_deck", (object[])null, new List<BottomButtonSetup>
            {
                new BottomButtonSetup(true, "global_cancel", true),
                new BottomButtonSetup(true, "go_to_decks", true, onClick)
            }, new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK,
              CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
            var options = new List<ModalDrawerOption.ModalOptionSetupData>()
            {
                new SimpleMessageModalOption.SimpleMessageSetupData("home_selectadeck", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
            };
            RainierManager.instance.genericModalPopup.SetupModalDrawer(arguments, options);
            return;
        }

        if (!deck.IsValid(currentMode))
        {
            UnityEngine.UI.Button.ButtonClickedEvent onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            onClick.AddListener(RainierManager.instance._mainMenuController.OpenDeckSelect);

            var arguments = new ModalPopupSetupData("invalid_deck", (object[])null, new List<BottomButtonSetup>
            {
                new BottomButtonSetup(true, "global_cancel", true),
                new BottomButtonSetup(true, "go_to_decks", true, onClick)
            }, new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK,
              CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
            var options = new List<ModalDrawerOption.ModalOptionSetupData>()
            {
                new SimpleMessageModalOption.SimpleMessageSetupData(currentMode == GameMode.Expanded ? "home_deck_nolongervalid_expanded" :
                    "home_deck_nolongervalid_standard", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
            };
            RainierManager.instance.genericModalPopup.SetupModalDrawer(arguments, options);
            return;
        }

        var avatarManager = AvatarManager.instance;
        // The player's and the opponent's avatar cameras are turned on before the battle intro
        // lighting is loaded for both.
        avatarManager.SetAvatarCamera(true, true);
        avatarManager.SetAvatarCamera(false, true);
        avatarManager.SetProfileCamera(false);
        avatarManager.LoadLighting(false, AvatarLighting.BattleIntro);
        avatarManager.LoadLighting(true, AvatarLighting.BattleIntro);

        // The lobby code is sent only for Private matches. An outfit error opens the customization
        // page, and any other matchmake error goes to MatchErrorController.
        NetworkMatchController.JoinMatchMaking(deck, currentGameplay, currentMode, currentGameplay == GameplayType.Private ? lobbyCode : "", OnMatchCreated
            , new NetworkMatchController.MatchmakeErrorContext
            {
                OnOutfitErrorAction = OpenOutfitCustomization
            }, MatchErrorController.HandleMatchmakeError);
        // The overlay gets the same gameplay type, mode, deck and lobby code that were sent to
        // matchmaking. There is no friend name on this path.
        MatchmakingOverlayContext newContext = new MatchmakingOverlayContext
        {
            gameplayType = currentGameplay,
            gameMode = currentMode,
            deck = deck,
            lobbyCode = lobbyCode,
            friendScreenName = string.Empty,
        };
        ManagerSingleton<OverlayManager>.instance.matchmakingOverlay.OpenMatchmakingOverlay(newContext);
    }

    private void OpenOutfitCustomization()
    {
        // A missing provider or overlay reference ends the method before any UI changes, so the
        // matchmaking overlay stays open.
        if (!referenceProvider)
        {
            return;
        }
        if (!referenceProvider.TryGetReference(out overlayManager))
        {
            return;
        }
        if (!referenceProvider.TryGetReference(out matchmakingOverlay))
        {
            return;
        }

        // The landscape social button and the portrait page manager are each optional, so either
        // route may do nothing.
        if (socialButton)
        {
            socialButton.onClick?.Invoke();
        }
        if (socialPageDragManager)
        {
            socialPageDragManager.SetMainPage(customizePageIndex);
        }
        // The matchmaking overlay is closed only after switching to the customization page.
        overlayManager.CloseOverlay(matchmakingOverlay);
    }

    private void OnMatchCreated(PlayerDetails[] playerDetails)
    {
        NetworkMatchController.StartVersusScene(playerDetails);
    }

    public void DeckSelected(DeckInfo selection, DeckSelectEntry deckSelectEntry)
    {
        // Play stays enabled only while a deck is selected; a null selection disables it.
        playButton.interactable = (selection != null);
    }

    /// <summary>
    /// These listener callbacks need no action on this screen.
    /// </summary>
    public void SettingsSelected(DeckInfo selection)
    {
    }

    public void FavoriteStatusModified(DeckInfo modifiedDeck, bool isFavorite)
    {
    }
}
