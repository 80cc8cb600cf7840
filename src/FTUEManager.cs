/*
 * Runs a server-tracked tutorial by driving an Animator whose controller is loaded from an asset
 * bundle named after the tutorial version the server reports. Initialize fetches that version and
 * the saved checkpoint, loads the controller, and if that succeeds registers OnSceneLoaded, which
 * blocks input and, once the main menu is ready, enables the animator. The public Setup methods
 * store checkpoint numbers, battle text IDs and per-checkpoint deck lists that the battle screen
 * and deck code read later. Every checkpoint change is first written to the server through
 * SetFTUECheckpointAsync. Only after the server confirms it is the local checkpoint updated and
 * pushed into the animator's Checkpoint parameter with a trigger.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RainierClientSDK.ClientAnalytics;
using RainierClientSDK.Generic;
using RainierClientSDK.Inventory;
using RainierClientSDK.Player;
using RainierClientSDK.Services.Utilities;
using RainierClientSDK.source;
using RainierClientSDK.source.ClientAnalytics;
using RainierClientSDK.source.Player;
using Services;
using SharedLogic.Math;
using SharedSDKUtils;
using SharedSDKUtils.DataTypes;
using SharedSDKUtils.ErrorCodes;
using SharedSDKUtils.source.Services.Query.Responses;
using SharedSDKUtils.source.Services.Utility;
using SharedSDKUtils.source.Statistics.Inventory;
using SharedSDKUtils.source.Statistics.Player;
using SharedSDKUtils.Statistics.Events;
using SharedSDKUtils.Statistics.Player;
using SharedSDKUtils.TelemetryEvents;
using SharedSDKUtils.TelemetryEvents.Requests;
using SharedSDKUtils.Utilities;
using SharedSDKUtils.WebFileManager;
using SharedLogicUtils;
using SharedLogicUtils.DataEncodings;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.BlockComputation;
using SharedLogicUtils.DataTypes.Core;
using SharedLogicUtils.DataTypes.Events;
using SharedLogicUtils.DataTypes.Inventory;
using SharedLogicUtils.source.Services.Query.Responses;
using SharedLogicUtils.source.Services.Utility;
using SharedLogicUtils.source.Statistics;
using SharedLogicUtils.Statistics.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TelemetryCore.source.proto;
using LANNOLIX;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization;
using _Rainier.Scripts.Localization;
using LANNOLIX.Parsing;
using LANNOLIX.Platform.Sdk;
using LANNOLIX.SceneManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LANNOLIX.GameSettings;

public class FTUEManager : ManagerSingleton<FTUEManager>
{
    /// <summary>
    /// Checks per-screen tutorial data in ValidateFtueStepData and shows the error when that data
    /// is invalid.
    /// </summary>
    private FTUEDataVerificationService ftueDataVerificationService = new FTUEDataVerificationService();

    /// <summary>
    /// Becomes true only when the versioned controller asset loads with error 0; EndFTUE and
    /// ValidateFtueStepData set it back to false.
    /// </summary>
    public bool runFTUE { get; private set; }
    public string ftueVersion { get; private set; }
    /// <summary>
    /// Starts as the server's saved checkpoint and changes only inside success callbacks, after the
    /// server has confirmed the new value.
    /// </summary>
    public int checkpoint { get; private set; }
    public FTUEVersionResponse FtueVersionResponse { get; private set; }

    /// <summary>
    /// Numbers the battles from 1 in list order and skips null or empty IDs. For ["a","","b"], "a"
    /// maps to 1, "b" to 2, and numBattles is 2, while the list Count stays 3 for checkpoint range
    /// checks. A repeated non-empty ID makes Dictionary.Add throw.
    /// </summary>
    public void SetupBattleDetailLocIDs(List<string> locIDList)
    {
        battleDetailLocIDs = locIDList;
        
        // Clear the dictionary
        battleCheckpoints.Clear();
        
        // Fill battleCheckpoints
        numBattles = 0;
        for(int i = 0 ; i < battleDetailLocIDs.Count ; i++)
        {
            // Check if not the empty string
            if(!StringExtensions.IsNullOrEmpty(battleDetailLocIDs[i]))
            {
                numBattles++;
                // Pre-increment makes the stored number 1-based, which matches how the battle
                // header displays it.
                battleCheckpoints.Add(battleDetailLocIDs[i], numBattles);
            }
        }
    }

    /// <summary>
    /// finalCheckpoint gates loading in Initialize and is the value EndFTUE saves;
    /// firstBattleCheckpoint is where the battle range begins.
    /// </summary>
    public void SetupCheckpoints(int firstBattle, int quest, int tier, int purchase, int final)
    {
        firstBattleCheckpoint = firstBattle;
        questCheckpoint = quest;
        tierCheckpoint = tier;
        purchaseCheckpoint = purchase;
        finalCheckpoint = final;
    }

    /// <summary>
    /// The order of the two calls matters. CreateRequiredDecks fills requiredDecks, and
    /// AddRequiredDeckToInventory then reads it using the current checkpoint, so checkpoint must
    /// already hold the server value.
    /// </summary>
    public void SetupRequiredDeckCards(string locID, string box, string coin, string sleeve, Checkpoint2CardList requiredDeckCards)
    {
        requiredDeckLocID = locID;
        requiredDeckBox = box;
        requiredDeckCoin = coin;
        requiredDeckSleeve = sleeve;
        requiredDeckCardsByCheckpoint = requiredDeckCards;

        CreateRequiredDecks();
        AddRequiredDeckToInventory();
    }

    /// <summary>
    /// Serializable card-ID-to-count map used as one checkpoint's deck list.
    /// </summary>
    [Serializable]
    public class CardDictionary:LANNOLIX.Collections.Reorderable.ReorderableDictionary<string,int, CardDictionary.Kvp> 
    {
        public override string GetUniqueKey(string duplicateKey)
        {
            // Makes a clashing key distinct by appending a suffix, so "x" becomes "x01".
            return duplicateKey + "01";
        }

        [Serializable]
        public class Kvp :  LANNOLIX.Collections.Reorderable.ReorderableDictionary<string,int, CardDictionary.Kvp>.BKvp 
        {
        }

        /// <summary>
        /// Copies every pair from a plain dictionary, in that dictionary's enumeration order.
        /// </summary>
        public CardDictionary(Dictionary<string,int> dict)
        {
            foreach(var pair in dict)
                Add(pair.Key, pair.Value);
        }

        public CardDictionary()
        {
            // Seeds a new map with one entry that has an empty key and a count of 0.
            Add("", 0);
        }
    }

    /// <summary>
    /// Maps a checkpoint number to the card list required at that checkpoint;
    /// SetupRequiredDeckCards receives one of these.
    /// </summary>
    [Serializable]
    public class Checkpoint2CardList : LANNOLIX.Collections.Reorderable.ReorderableDictionary<int, CardDictionary, Checkpoint2CardList.Kvp>
    {
        public override int GetUniqueKey(int duplicateKey)
        {
            // A clashing checkpoint key is bumped by one, so 3 becomes 4.
            return duplicateKey + 1;
        }

        [Serializable]
        public class Kvp : LANNOLIX.Collections.Reorderable.ReorderableDictionary<int, CardDictionary, Checkpoint2CardList.Kvp>.BKvp
        {
        }
    }

    /// <summary>
    /// Maps a checkpoint number to a fully built DeckInfo; requiredDecks is an instance of it.
    /// </summary>
    [Serializable]
    public class Checkpoint2DeckInfo : LANNOLIX.Collections.Reorderable.ReorderableDictionary<int, DeckInfo, Checkpoint2DeckInfo.Kvp>
    {
        public override int GetUniqueKey(int duplicateKey)
        {
            return duplicateKey + 1;
        }

        [Serializable]
        public class Kvp : LANNOLIX.Collections.Reorderable.ReorderableDictionary<int, DeckInfo, Checkpoint2DeckInfo.Kvp>.BKvp
        {
        }
    }

    /// <summary>
    /// Filled by CreateRequiredDecks and searched by GetRequiredFTUESetupDeck.
    /// </summary>
    public Checkpoint2DeckInfo requiredDecks {get; private set; } = new Checkpoint2DeckInfo();

    public override List<Type> Dependencies
    {
        get
        {
            // Lists the manager types this one relies on; the code below calls DialogueManager,
            // NetworkManager, RainierManager and PlayerInventoryManager through their instances.
            return new List<Type>
            {
                typeof(DialogueManager),
                typeof(DebugManager),
                typeof(NetworkManager),
                typeof(LocalizationConfigManager),
                typeof(RainierManager),
                typeof(PlayerInventoryManager)
            };
        }
    }

    /// <summary>
    /// Parameter name hashes are computed once so that each SetTrigger or SetInteger call avoids a
    /// string lookup.
    /// </summary>
    private readonly int nextHash = Animator.StringToHash("Next");
    private readonly int checkpointHash = Animator.StringToHash("Checkpoint");
    private readonly int nextCheckpointHash = Animator.StringToHash("NextCheckpoint");
    private readonly int jumpCheckpointHash = Animator.StringToHash("JumpCheckpoint");

    private Animator FTUEAnimator;
    /// <summary>
    /// One-shot flag set by SetWaitForGameOver and cleared by the first NextIfWaitingForGameover
    /// call.
    /// </summary>
    private bool waitForGameOver;
    /// <summary>
    /// Time.unscaledTime value at the last timer reset, used as the base for elapsed tutorial time.
    /// </summary>
    private float lastSavedTimeSpentInFTUE;

    [SerializeField] private FTUEManagerParts portraitParts;
    [SerializeField] private FTUEManagerParts landscapeParts;
    [SerializeField] private FTUEMatchPointers matchPointersPrefab;
    /// <summary>
    /// Format ID for the battle header; it is given the current battle's number and the total
    /// number of battles.
    /// </summary>
    [SerializeField] private string headerLocID;

    private List<string> battleDetailLocIDs;
    private Dictionary<string, int> battleCheckpoints = new Dictionary<string, int>();
    private int firstBattleCheckpoint;
    private int numBattles;
    private int questCheckpoint;
    private int tierCheckpoint;
    private int purchaseCheckpoint;
    private int finalCheckpoint;

    /// <summary>
    /// When true, ValidateFtueStepData stops the tutorial even if the screen data is valid.
    /// </summary>
    private bool battlepassDisabled;

    //FTUE required deck setup
    private string requiredDeckLocID;
    private string requiredDeckBox;
    private string requiredDeckCoin;
    private string requiredDeckSleeve;
    /// <summary>
    /// Kept so that CreateRequiredDecks can build a DeckInfo for each of its checkpoint entries.
    /// </summary>
    private Checkpoint2CardList requiredDeckCardsByCheckpoint;

    private FTUEManagerParts currentParts;

    private FTUEManagerParts CurrentParts
    {
        // Picks landscape or portrait parts on first use and caches the choice. Unity's object
        // truth test means a destroyed parts object also triggers a fresh pick.
        get { return currentParts ? currentParts : currentParts = GameManager.IsLandscapeAspectRatio() ? landscapeParts : portraitParts; }
    }

    private GameObject BattleCanvas
    {
        get { return CurrentParts.battleCanvas; }
    }

    private OverlayScreenGroup BattleOverlay
    {
        get { return CurrentParts.battleOverlay; }
    }

    private LocText BattleCountText
    {
        get { return CurrentParts.battleCountText; }
    }

    private LocText BattleText
    {
        get { return CurrentParts.battleText; }
    }

    private Button PlayButton
    {
        get { return CurrentParts.playButton; }
    }

    private Button SkipThisButton
    {
        get { return CurrentParts.skipThisButton; }
    }

    private Button SkipAllButton
    {
        get { return CurrentParts.skipAllButton; }
    }

    protected override IEnumerator Initialize()
    {
        // The Animator on this object runs the tutorial once a controller is assigned.
        FTUEAnimator = GetComponent<Animator>();

        // hide both battle canvases.  WAIT much later for the correct one to show up
        portraitParts.battleCanvas.SetActive(false);
        landscapeParts.battleCanvas.SetActive(false);

        // The response callback is empty; the result is read from the task after it finishes.
        var ftueTask = Player.GetFTUEVersionAsync((response) => { });
        yield return ftueTask.AsIEnumerator();

        // If the fetch faults, runFTUE stays false, OnSceneLoaded is never registered, and the
        // teardown branch further down does not run.
        if (ftueTask.IsFaulted)
        {
            yield break;
        }

        FtueVersionResponse = ftueTask.Result;
        ftueVersion = ftueTask.Result.ftueVersion;
        checkpoint = ftueTask.Result.ftueCheckpoint;

        // A tutorial is only loaded when the player has not reached finalCheckpoint. Until the
        // controller's setup state has run SetupCheckpoints, finalCheckpoint is 0 and the controller
        // is loaded; its states resume at the checkpoint, a finished one included.
        if (finalCheckpoint == 0 || checkpoint < finalCheckpoint)
        {
            // The bundle must be loaded before an asset can be requested from it.
            yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
            {
                bundleName = "ftuecontrollers"
            });

            // The controller is chosen by version, so version "B" loads "FTUEController_B".
            var ftueController = new AssetBundleManager.AssetRequest<RuntimeAnimatorController>
            {
                bundleName = "ftuecontrollers",
                assetName = "FTUEController_" + ftueVersion
            };

            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(ftueController);

            // An error code of 0 means the asset loaded; any other code leaves the tutorial off.
            if (ftueController.error == 0)
            {
                runFTUE = true;
                FTUEAnimator.runtimeAnimatorController = ftueController.asset;
            }
            else
            {
                runFTUE = false;
            }
        }

        // This branch is also reached when the saved checkpoint is already at or past a nonzero
        // finalCheckpoint. In that case the controller is cleared and dialogue is shut off.
        if (runFTUE)
        {
            SceneLoad.Instance.AddOnSceneLoad(OnSceneLoaded);
        }
        else
        {
            FTUEAnimator.runtimeAnimatorController = null;
            ManagerSingleton<DialogueManager>.instance.DisableDialogueManager();
        }
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), builds without that symbol drop this method and every call
    /// to it, including the one in OnSceneLoaded.
    /// </summary>
    [Conditional("DEBUG")]
    private void CreateDebugCommands()
    {
        OverridePlayerFtueSetting();
        CreateDebugBattlepassToggle();
        CreateDebugRunFtueToggle();
        CreateDebugMessages();
    }

    private void OverridePlayerFtueSetting()
    {
         // Writes the defaults only the first time, so values saved on later runs are kept.
         if (!PlayerPrefs.HasKey("FTUEState"))
         {
            PlayerPrefs.SetInt("FTUEState", 0);
            PlayerPrefs.SetInt("FTUEOverrideCheckpoint", -1);
         }
    }

    private void CreateDebugFtueCheckpointSlider()
    {
    }

    private void CreateDebugRunFtueToggle()
    {
    }

    private void CreateDebugBattlepassToggle()
    {
    }

    private void CreateDebugMessages()
    {

    }

    /// <summary>
    /// Unregisters so that SceneLoad cannot call back into a destroyed manager.
    /// </summary>
    protected override void OnDestroy()
    {
        if (SceneLoad.Instance != null)
        {
            SceneLoad.Instance.RemoveOnSceneLoad(OnSceneLoaded);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// While the tutorial runs, every scene load blocks input. The first scene whose name starts
    /// with "MainMenu" resets the timer, forces ranked mode, starts WaitToEnable and unregisters
    /// this handler, so later loads no longer block. When the tutorial is not running, the handler
    /// unregisters on its first call.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        CreateDebugCommands();
        if (runFTUE)
        {
            //Disable input, everything will be blocked for FTUE
            StartCoroutine(WaitToBlock());

            //Enable on MainMenuLoaded
            if (scene.name.StartsWith("MainMenu"))
            {
                // The elapsed tutorial time is measured from the moment the main menu loads.
                lastSavedTimeSpentInFTUE = Time.unscaledTime;

                // Both the controller and its gameModeController must exist before ranked mode is
                // forced.
                if (ManagerSingleton<RainierManager>.instance._mainMenuController && ManagerSingleton<RainierManager>.instance._mainMenuController.gameModeController)
                {
                    ManagerSingleton<RainierManager>.instance._mainMenuController.gameModeController.ForceToRanked();
                }

                StartCoroutine(WaitToEnable());
                SceneLoad.Instance.RemoveOnSceneLoad(OnSceneLoaded);
            }
        }
        else
        {
            SceneLoad.Instance.RemoveOnSceneLoad(OnSceneLoaded);
        }
    }

    /// <summary>
    /// Polls once per frame until OverlayManager exists and has a blocker. It then blocks input,
    /// disables and covers the top controller, and switches matches to offline.
    /// </summary>
    private IEnumerator WaitToBlock()
    {
        while (ManagerSingleton<OverlayManager>.instance == null)
            yield return null;

        while (!ManagerSingleton<OverlayManager>.instance.HasBlocker())
            yield return null;

        ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(false);
        ManagerSingleton<RainierManager>.instance._mainMenuController.ToggleTopBlocker(true);
        ManagerSingleton<NetworkManager>.instance.ToggleOfflineMatches(true);
    }

    /// <summary>
    /// Waits, in order, for menu navigation to finish, consent to complete, an overlay blocker to
    /// appear and any transition to end. Enabling the animator last means the tutorial states begin
    /// only after the menu is idle.
    /// </summary>
    private IEnumerator WaitToEnable()
    {
        ManagerSingleton<DialogueManager>.instance.LoadProfessor(null);

        //Wait for network popup to be closed, if any
        MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
        while (mainMenuController.navBusy)
            yield return null;

        while (!ConsentFlow.consentDone)
            yield return null;

        //Wait for overlay transition to complete
        while (!ManagerSingleton<OverlayManager>.instance.HasBlocker())
            yield return null;

        //Enable animator
        ManagerSingleton<OverlayManager>.instance.BlockInput(false);
        while (ManagerSingleton<TransitionManager>.instance.InTransition())
            yield return null;
        FTUEAnimator.enabled = true;
    }

    // Analytics
    private Dictionary<string, object> CreateFTUEAnalyticsEvent(int stepID, string stepName)
    {
        // Builds the payload with the step ID, step name and tutorial version under fixed keys.
        Dictionary<string, object> events = new Dictionary<string, object>();
        events.Add(STEP_ID_KEY, stepID);
        events.Add(STEP_NAME_KEY, stepName);
        events.Add(FTUE_VERSION_KEY, ftueVersion);
        return events;
    }

    /// <summary>
    /// Sends two analytics entries with the save: one completing the current step and one marking
    /// the skip. Skipping to x=4 logs ID 400 named "Checkpoint 4". On success, checkpoint becomes x
    /// and the animator receives NextCheckpoint.
    /// </summary>
    private void SkipCheckpoint(int x, int stepID, string stepName, bool checkQuest, Action<bool> onComplete)
    {
        List<Dictionary<string, object>> keysToAdd = new List<Dictionary<string, object>>();
        keysToAdd.Add(CreateFTUEAnalyticsEvent(stepID, stepName)); // Complete the skipped step
        keysToAdd.Add(CreateFTUEAnalyticsEvent(x * FTUE_CHECKPOINT_ID_FACTOR, $"{FTUE_SKIP_CHECKPOINT_PREFIX} {x}")); // Mark skipping the step

        SetFTUECheckpointAsync(x, keysToAdd, checkQuest, (b) =>
        {
            if (b)
            {
                checkpoint = x;
                NextCheckpoint();
            }

            onComplete?.Invoke(b);
        });
    }

    /// <summary>
    /// Same as SkipCheckpoint, but logs only the completed step.
    /// </summary>
    public void SetCheckpoint(int x, int stepID, string stepName, bool checkQuest, Action<bool> onComplete)
    {
        List<Dictionary<string, object>> keysToAdd = new List<Dictionary<string, object>>();
        keysToAdd.Add(CreateFTUEAnalyticsEvent(stepID, stepName)); // Complete the step

        SetFTUECheckpointAsync(x, keysToAdd, checkQuest, (b) =>
        {
            if (b)
            {
                checkpoint = x;
                NextCheckpoint();
            }
            onComplete?.Invoke(b);
        });
    }

    /// <summary>
    /// Saves checkpoint+1. On success it fires the JumpCheckpoint trigger instead of
    /// NextCheckpoint, so the animator can handle the two kinds of advance differently.
    /// </summary>
    public void IncrementCheckpoint(int stepID, string stepName, bool checkQuest = false, Action<bool> onComplete = null)
    {
        List<Dictionary<string, object>> keysToAdd = new List<Dictionary<string, object>>();
        keysToAdd.Add(CreateFTUEAnalyticsEvent(stepID, stepName)); // Complete the  step

        SetFTUECheckpointAsync(checkpoint+1, keysToAdd, checkQuest, (b) =>
        {
            if (b)
            {
                checkpoint++;
                JumpToCurrentCheckpoint();
            }
            onComplete?.Invoke(b);
        });
    }

    /// <summary>
    /// Returns whole seconds since the last reset, plus any float saved under TotalTimeInApp. For
    /// example, a base of 100, a current time of 130.6 and 12 stored gives 42.6, which rounds to
    /// 43. With true, the stored value is deleted and the base moves to now. With false, nothing is
    /// reset, so repeated analytics calls keep counting from the last save.
    /// </summary>
    private int GetTimeSpentInFtueSinceLastSave(bool checkpoint)
    {
        float sinceLastSave = Time.unscaledTime - lastSavedTimeSpentInFTUE;

        if (PlayerPrefs.HasKey(OLD_TIME_IN_APP))
        {
            sinceLastSave += PlayerPrefs.GetFloat(OLD_TIME_IN_APP, 0f);
            if (checkpoint)
            {
                PlayerPrefs.DeleteKey(OLD_TIME_IN_APP);
            }
        }

		
        if (checkpoint)
        {
            lastSavedTimeSpentInFTUE = Time.unscaledTime;
        }
        return Mathf.RoundToInt(sinceLastSave);
    }

    /// <summary>
    /// Writes the checkpoint before firing the trigger so that transitions conditioned on
    /// Checkpoint see the new value.
    /// </summary>
    public void NextCheckpoint()
    {
        FTUEAnimator.SetInteger(checkpointHash, checkpoint);
        FTUEAnimator.SetTrigger(nextCheckpointHash);
    }

    public void JumpToCurrentCheckpoint()
    {
        FTUEAnimator.SetInteger(checkpointHash, checkpoint);
        FTUEAnimator.SetTrigger(jumpCheckpointHash);
    }

    private const string FTUE_EVENT = "ftue-step";

    private const string FTUE_SKIP_THIS_NAME = "Skip this battle";
    private const int FTUE_SKIP_THIS_ID = 98;

    private const string FTUE_SKIP_ALL_NAME = "Skip all battles";
    private const int FTUE_SKIP_ALL_ID = 99;

    private const string FTUE_COMPLETE_NAME = "FTUE Complete";
    private const int FTUE_COMPLETE_ID = 999;

    private const string FTUE_DEBUG_NAME = "Debug Checkpoint";
    private const int FTUE_DEBUG_ID = -1;

    private const string FTUE_LOST_BATTLE_NAME = "Lose Sixth Battle";
    private const int FTUE_LOST_BATTLE_ID = 688;

    private const string FTUE_WON_BATTLE_NAME = "Win Sixth Battle";
    private const int FTUE_WON_BATTLE_ID = 689;

    // PTCS example: 1st Battle Skip = 199, 2nd Battle Skip = 299, ...
    private const int FTUE_CHECKPOINT_ID_FACTOR = 100;

    private const string FTUE_SKIP_CHECKPOINT_PREFIX = "Checkpoint";

    private const string STEP_ID_KEY = "step_id";
    private const string STEP_NAME_KEY = "step_name";
    private const string FTUE_VERSION_KEY = "ftue_version";
    /// <summary>
    /// PlayerPrefs key holding extra seconds to add once to the elapsed tutorial time.
    /// </summary>
    private const string OLD_TIME_IN_APP = "TotalTimeInApp";

    /// <summary>
    /// Declared async void, so callers cannot await it; they get the outcome only through
    /// onComplete. The save counts as successful only if the server returns exactly the requested
    /// point, so requesting 5 and getting 4 back yields false. Passing true resets the time base
    /// before the server answers, whatever the outcome.
    /// </summary>
    private async void SetFTUECheckpointAsync(int point, List<Dictionary<string, object>> keysToAdd, bool checkQuest, Action<bool> onComplete)
    {
        var updatedCheckpoint = false;

        updatedCheckpoint = await Player.SetFTUECheckpointAsync(point, GetTimeSpentInFtueSinceLastSave(true), keysToAdd, checkQuest, (response) => { }) == point;

        //This logic exist to fix issue in questAwarder.Quest not reflecting the progress when In Ftue.
        if (checkQuest && updatedCheckpoint)
        {
            // Both the RainierManager instance and its menu controller must exist before quests
            // are refreshed.
            if (ManagerSingleton<RainierManager>.instance && ManagerSingleton<RainierManager>.instance._mainMenuController)
            {
                ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen.quests.RefreshQuestData();
            }
        }

        onComplete?.Invoke(updatedCheckpoint);
    }

    [Conditional("DEBUG_RAINIER_SDK")]
    private void SetCheckpointFromDebugOverride(int x, int stepID, string stepName, Action<bool> onComplete)
    {
    }

    [Conditional("DEBUG_RAINIER_SDK")]
    private async void DebugOverrideFTUECheckpointAsync(int point, int stepId, string stepName, string metadata, Action<bool> onComplete)
    {
    }

    /// <summary>
    /// Undoes the open branch of ChangeBattleText: it restores the top controller, removes its
    /// blocker, hides the canvas and closes the battle overlay.
    /// </summary>
    private void CloseBattleCanvas()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(true);
        ManagerSingleton<RainierManager>.instance._mainMenuController.ToggleTopBlocker(false);
        BattleCanvas.SetActive(false);
        ManagerSingleton<OverlayManager>.instance.CloseOverlay(BattleOverlay);
    }

    /// <summary>
    /// Disables all three buttons and blocks input first, so a second tap cannot start another
    /// battle or a skip. The Next trigger then advances the animator.
    /// </summary>
    public void PlayBattle()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);
        ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        PlayButton.enabled = false;
        SkipThisButton.enabled = false;
        SkipAllButton.enabled = false;
        BattleCanvas.SetActive(false);
        FTUEAnimator.SetTrigger(nextHash);
    }

    /// <summary>
    /// Saves the next checkpoint. The analytics ID is 98 plus checkpoint×100, so at checkpoint 3 it
    /// is 398. If the save fails, input and the buttons are re-enabled so the player can try again.
    /// </summary>
    public void SkipThisBattle()
    {
        ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        PlayButton.enabled = false;
        SkipThisButton.enabled = false;
        SkipAllButton.enabled = false;

        SkipCheckpoint(checkpoint+1, FTUE_SKIP_THIS_ID + checkpoint * FTUE_CHECKPOINT_ID_FACTOR, FTUE_SKIP_THIS_NAME, true, (completed) =>
        {
            if (completed)
            {
                // Battles occupy checkpoints firstBattleCheckpoint through
                // firstBattleCheckpoint+Count−1. With a first of 2 and a Count of 3, reaching
                // checkpoint 5 closes the canvas.
                if (checkpoint >= battleDetailLocIDs.Count + firstBattleCheckpoint)
                {
                   CloseBattleCanvas();
                }
            }
            else
            {
                ManagerSingleton<OverlayManager>.instance.BlockInput(false);
                PlayButton.enabled = true;
                SkipThisButton.enabled = true;
                SkipAllButton.enabled = true;
            }
        });
    }

    /// <summary>
    /// Inside the battle range, this shows the screen for the current battle; outside it, the
    /// screen is closed. The text lookup requires checkpoint ≥ firstBattleCheckpoint and a
    /// non-empty ID at that slot, because battleCheckpoints holds only non-empty IDs.
    /// </summary>
    public void ChangeBattleText()
    {
        if(checkpoint < battleDetailLocIDs.Count + firstBattleCheckpoint)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(false);
            ManagerSingleton<RainierManager>.instance._mainMenuController.ToggleTopBlocker(true);
            ManagerSingleton<OverlayManager>.instance.BlockInput(false);
            PlayButton.enabled = true;
            SkipThisButton.enabled = true;
            SkipAllButton.enabled = true;
            BattleCanvas.SetActive(true);
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(BattleOverlay);
            // With IDs ["a","","b"] and checkpoint = first+2, this picks "b" and the header reads
            // battle 2 of 2.
            var loc = battleDetailLocIDs[checkpoint-firstBattleCheckpoint];
            BattleText.SetTextByID(loc);
            BattleCountText.SetTextByIDFormat(headerLocID, battleCheckpoints[loc], numBattles);
        }
        else
        {
            CloseBattleCanvas();
        }
    }

    public void SkipAllBattles()
    {
        ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        PlayButton.enabled = false;
        SkipThisButton.enabled = false;
        SkipAllButton.enabled = false;

        // The target is the first checkpoint after the battle range. The analytics ID is 99 plus
        // the current checkpoint×100.
        SkipCheckpoint(battleDetailLocIDs.Count + firstBattleCheckpoint, FTUE_SKIP_ALL_ID + checkpoint * FTUE_CHECKPOINT_ID_FACTOR, FTUE_SKIP_ALL_NAME, true, (completed) =>
        {
            if (completed)
            {
                CloseBattleCanvas();
            }
            else
            {
                ManagerSingleton<OverlayManager>.instance.BlockInput(false);
                PlayButton.enabled = true;
                SkipThisButton.enabled = true;
                SkipAllButton.enabled = true;
            }
        });
    }

    public void SetWaitForGameOver()
    {
        waitForGameOver = true;
    }

    /// <summary>
    /// Acts only once per SetWaitForGameOver call: it advances the animator and logs a won or lost
    /// step. Later calls do nothing until the flag is set again.
    /// </summary>
    public void NextIfWaitingForGameover(bool won)
    {
        if (waitForGameOver)
        {
            waitForGameOver = false;
            FTUEAnimator.SetTrigger(nextHash);
            SendFTUEAnalytics(won ? FTUE_WON_BATTLE_ID : FTUE_LOST_BATTLE_ID, won ? FTUE_WON_BATTLE_NAME : FTUE_LOST_BATTLE_NAME);
        }
    }

    /// <summary>
    /// The shop collection whose tutorial product EndFTUE destroys.
    /// </summary>
    private ShopProductCollection ftueCollectionHolder;

    public void SetFTUEProductCollectionHolder(ShopProductCollection collection)
    {
        ftueCollectionHolder = collection;
    }

    public void EndFTUE()
    {
        // Teardown happens only if the server accepts finalCheckpoint. If the save fails, the
        // tutorial, the animator and the input blocking all stay as they are.
        SetCheckpoint(finalCheckpoint, FTUE_COMPLETE_ID, FTUE_COMPLETE_NAME, false, (b) =>
        {
            if (b)
            {
                runFTUE = false;
                FTUEAnimator.enabled = false;
                FTUEAnimator.runtimeAnimatorController = null;
                ManagerSingleton<DialogueManager>.instance.DisableDialogueManager();
                ManagerSingleton<AvatarManager>.instance.UnloadNPCAvatar();
                ManagerSingleton<NetworkManager>.instance.ToggleOfflineMatches(false);
                ManagerSingleton<OverlayManager>.instance.BlockInput(false);
                if (ManagerSingleton<RainierManager>.instance._mainMenuController)
                {
                    MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
                    mainMenuController.AllowTopController(true);

                    mainMenuController.ClearBlockersAndPointers();
                    mainMenuController.leagueTowerController.CheckIfSeasonEnded();
                }

                if(ftueCollectionHolder)
                {
                    ftueCollectionHolder.DestroyFtueProduct();
                }
            }
        });
    }

    public void ValidateFtueStepData(RainierScreenIndicator.ScreenType screenType)
    {
        // Stops the tutorial when the screen's data is invalid or battlepassDisabled is set.
        // Unlike EndFTUE, it saves no checkpoint and leaves input blocked and the top controller
        // disallowed, then hands the error display to the verification service.
        if (!ftueDataVerificationService.DoesFtueScreenHaveValidData
            (screenType, ManagerSingleton<ExpansionChallengeManager>.instance) || battlepassDisabled)
        {
            runFTUE = false;
            FTUEAnimator.enabled = false;
            FTUEAnimator.runtimeAnimatorController = null;
            ManagerSingleton<DialogueManager>.instance.DisableDialogueManager();
            ManagerSingleton<AvatarManager>.instance.UnloadNPCAvatar();
            ManagerSingleton<OverlayManager>.instance.BlockInput(true);

            MainMenuController mainMenuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
            mainMenuController.AllowTopController(false);
            mainMenuController.ClearBlockersAndPointers();
            ftueDataVerificationService.HandleFtueError(ManagerSingleton<OverlayManager>.instance);
        }
    }

    /// <summary>
    /// Uses the same keys as CreateFTUEAnalyticsEvent and adds the match ID when a MatchManager
    /// exists. It passes false, so the time base is not reset.
    /// </summary>
    public void SendFTUEAnalytics(int stepID, string stepName)
    {
        var eventDictionary = new Dictionary<string, object>();
        eventDictionary.Add(STEP_ID_KEY, stepID);
        eventDictionary.Add(STEP_NAME_KEY, stepName);
        eventDictionary.Add(FTUE_VERSION_KEY, ftueVersion);

        if (MatchManager.instance != null) {
            // The ID is stored as null when there is no current match.
            eventDictionary.Add("game_id", MatchManager.instance.currentMatch?.matchID);
        }

        RainierClientSDK.source.ClientAnalytics.ClientAnalytics.SendFTUEAnalyticsAsync(FTUE_EVENT, FTUE_EVENT, GetTimeSpentInFtueSinceLastSave(false), eventDictionary);
    }

    public FTUEMatchPointers SpawnMatchPointers()
    {
        // Creates a new instance on every call; the caller holds the only reference.
        return Instantiate(matchPointersPrefab);
    }

    /// <summary>
    /// Builds one DeckInfo per checkpoint entry, all sharing the same name, box, coin and sleeve,
    /// with the cards copied into a new dictionary. Existing keys are overwritten through the
    /// indexer, and requiredDecks is not cleared, so entries from earlier calls remain.
    /// </summary>
    private void CreateRequiredDecks()
    {
        foreach (KeyValuePair<int, CardDictionary> dictInfo in requiredDeckCardsByCheckpoint)
        {
            DeckInfo deckInfo = new DeckInfo
            {
                coin = requiredDeckCoin,
                deckName = LocalizationManager.Instance.GetString(requiredDeckLocID),
                deckBox = requiredDeckBox,
                sleeve = requiredDeckSleeve,
                deckDefinitionID = requiredDeckLocID,
                valid = true,
                cards = dictInfo.Value.ToDictionary(pair => pair.Key, pair => pair.Value)
            };
            this.requiredDecks[dictInfo.Key] = deckInfo;
        }
    }

    private void AddRequiredDeckToInventory()
    {
        // Does nothing if no deck applies at the current checkpoint.
        DeckInfo requiredFTUESetupDeck = GetRequiredFTUESetupDeck();
        if (requiredFTUESetupDeck == null)
        {
            return;
        }
        // Decks are matched by deckDefinitionID, which CreateRequiredDecks sets to
        // requiredDeckLocID. The matched deck is replaced; otherwise a new one is saved.
        var existingDeck = RetrieveExistingFTUEDeck(requiredFTUESetupDeck.deckDefinitionID);

        if (existingDeck == null)
        {
            CreateNewFTUEDeck(requiredFTUESetupDeck);
        }
        else
        {
            OverrideFTUESetupDeck(requiredFTUESetupDeck.cards, existingDeck);
        }
    }

    /// <summary>
    /// Returns the first cached deck with a matching definition ID in dictionary enumeration order,
    /// or null if none matches.
    /// </summary>
    private DeckInfo RetrieveExistingFTUEDeck(string requiredDeckDefinitionID)
    {
        Dictionary<string, DeckInfo> existingFTUEDecks = new Dictionary<string, DeckInfo>();

        InventoryService.deck.GetCachedCollections(ref existingFTUEDecks);
        DeckInfo existingDeck = null;

        if (existingFTUEDecks != null)
        {
            foreach (KeyValuePair<string, DeckInfo> deck in existingFTUEDecks)
            {
                if (deck.Value.deckDefinitionID == requiredDeckDefinitionID)
                {
                    existingDeck = deck.Value;
                    break;
                }
            }
        }

        return existingDeck;
    }

    private void OverrideFTUESetupDeck(Dictionary<string, int> newDeckCards, DeckInfo existingDeck)
    {
        // Assigns the same dictionary instance that requiredDecks holds, so both refer to one card
        // map.
        existingDeck.cards = newDeckCards;
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateDeckInInventory(existingDeck);
    }

    private void CreateNewFTUEDeck(DeckInfo newDeck)
    {
        ManagerSingleton<PlayerInventoryManager>.instance.SaveDeck(newDeck);
    }

    /// <summary>
    /// Returns the deck for the exact checkpoint if one exists, otherwise the deck for the largest
    /// key below it. With keys {1,4,7}, checkpoint 5 returns deck 4 and checkpoint 0 returns null.
    /// Because bestKey starts at -1, negative keys are never chosen by the fallback.
    /// </summary>
    public DeckInfo GetRequiredFTUESetupDeck()
    {
        // EXACT KEY
        if (requiredDecks.TryGetValue(checkpoint, out var info))
        {
            return info;
        }

        // GET CLOSEST BELOW
        if (requiredDecks.Count > 0)
        {
            int bestKey = -1;
            foreach (int key in requiredDecks.Keys)
            {
                if (key < checkpoint && key > bestKey)
                {
                    bestKey = key;
                }
            }
            if (bestKey > -1)
            {
                return requiredDecks[bestKey];
            }
        }
        return null;
    }


    public void OpenOverflow()
    {
        // Shows the overflow menu only if both the manager and its menu exist; otherwise it does
        // nothing.
        if(ManagerSingleton<OverlayManager>.instance && ManagerSingleton<OverlayManager>.instance.overflowMenu)
            ManagerSingleton<OverlayManager>.instance.overflowMenu.Show();
    }
}
