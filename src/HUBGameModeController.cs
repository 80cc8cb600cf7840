/*
 * Holds the selected gameplay type and game mode as static state saved to PlayerPrefs, and drives
 * the tabs, animators and per-mode deck displays that show them. Awake restores both values from
 * prefs and syncs the UI. Tab and toggle handlers go through ChangeGameplayType or ChangeGameMode,
 * after which UpdateUIWithGameMode swaps the visible deck display and pushes the mode into
 * DeckValidationManager as the current format. Switching to Ranked forces Standard mode. A backup
 * pair lets a challenge deck selection change type and mode temporarily, and the next UI update
 * restores them.
 */
using System.Collections;
using System.Collections.Generic;
using RainierClientSDK;
using SharedSDKUtils;
using LANNOLIX.Collections.Reorderable;
using UnityEngine;
using UnityEngine.UI;

public class HUBGameModeController : MonoBehaviour
{
  /// <summary>
  /// PlayerPrefs key that is set to 1 once the casual popup has been shown.
  /// </summary>
  private const string FIRST_TIME_CASUAL = "FirstTimeCasual";

  [SerializeField] private ScrollRect tabScrollRect;
  [SerializeField] private TabSelectionMarker selectionMarker;
  /// <summary>
  /// One tab per gameplay type; it is the selection marker's target and holds the toggle state.
  /// </summary>
  [SerializeField, Reorderable] private GameplayType2TabMap options;

  [SerializeField, Reorderable] private GameplayType2AnimatorMap gameplayTypeAnimators;
  /// <summary>
  /// One deck display per game mode; only the display for gameMode is shown.
  /// </summary>
  [SerializeField, Reorderable] private GameMode2DeckInfoMap deckInfoDisplays;
  [SerializeField] private Animator gameModeAnimator;
  [SerializeField] private CanvasGroup seasonEndMsgUI;

  private Animator currentGameplayTypeAnimator;
  /// <summary>
  /// The display currently shown, hidden before the next one appears.
  /// </summary>
  private DeckInfoDisplay currentDeckInfo;

  /// <summary>
  /// Cached parameter IDs, so Animator calls skip string lookups.
  /// </summary>
  private static readonly int visibleHash = Animator.StringToHash("Visible");
  private static readonly int isStandardHash = Animator.StringToHash("IsStandard");
  /// <summary>
  /// Static so that other code, such as the deck selection list, can read the current type and mode
  /// without a reference; the private setters are reached through ChangeGameplayTypeValue and
  /// ChangeGameMode.
  /// </summary>
  public static MatchLogic.GameplayType gameplayType { get; private set; } = MatchLogic.GameplayType.Ranked;
  public static MatchLogic.GameMode gameMode { get; private set; } = MatchLogic.GameMode.Standard;
  /// <summary>
  /// When true, the next UpdateUIWithGameMode clears it and restores the backed-up type and mode.
  /// </summary>
  public static bool IsChallengeDeckSelection { get; set; } = false;

  /// <summary>
  /// Snapshot taken by BackupGameTypeMode.
  /// </summary>
  private static MatchLogic.GameplayType backupGameplayType = MatchLogic.GameplayType.Ranked;
  private static MatchLogic.GameMode backupGameMode = MatchLogic.GameMode.Standard;

  public static Color StandardColor = new Color(0.8f, 0.0274f, 0.0313f);
  public static Color ExpandedColor = new Color(0.086f, 0.086f, 0.9f);

  [SerializeField]
  private CasualModeInfoPopup casualModePopup;
  private bool showCasualPopup = true;
  private void Awake()
  {
    // Parsing ignores case; a stored string that names no enum member makes Enum.Parse throw.
    gameplayType = (MatchLogic.GameplayType)System.Enum.Parse(typeof(MatchLogic.GameplayType), PlayerPrefs.GetString("GameplayType", "Ranked"), true);
    gameMode = (MatchLogic.GameMode)System.Enum.Parse(typeof(MatchLogic.GameMode), PlayerPrefs.GetString("GameMode", "Standard"), true);

    // Only the animator for the restored type is made visible.
    currentGameplayTypeAnimator = gameplayTypeAnimators[gameplayType];
    currentGameplayTypeAnimator.SetBool(visibleHash, true);
    UpdateUIWithGameMode();
    // The popup stays pending until FIRST_TIME_CASUAL holds a nonzero value.
    showCasualPopup = PlayerPrefs.GetInt(FIRST_TIME_CASUAL, 0) == 0;

    foreach (KeyValuePair<MatchLogic.GameplayType, PageDragTab> kvp in options)
    {
      // Syncs the tab toggles to the restored type, so only its own tab is on.
      kvp.Value.SetSilentToggle(kvp.Key == gameplayType);
    }
  }

  IEnumerator Start()
  {
    yield return null; // Waiting 1 frame for page to be properly set
    // The marker reports a normalized position, which SetScrollerPosition applies to the tab
    // scroller.
    selectionMarker.MoveMarkerToTarget(options[gameplayType], 1, SetScrollerPosition);
  }

  public void UpdateDeckInfo()
  {
    UpdateUIWithGameMode();
    // When ForceValidDeck is 1 in PlayerPrefs, modes without an active deck are collected and
    // filled in afterward; otherwise their displays simply show no deck.
    bool forceDeck = PlayerPrefs.GetInt("ForceValidDeck", 0) == 1;
    List<MatchLogic.GameMode> modesWithoutDeck = new List<MatchLogic.GameMode>();
    foreach (KeyValuePair<MatchLogic.GameMode, DeckInfoDisplay> kvp in deckInfoDisplays)
    {
      DeckInfo currentDeckInfo;
      if (DeckValidationManager.TryGetActiveDeck(kvp.Key, out currentDeckInfo))
      {
        kvp.Value.SetupForDeck(currentDeckInfo, kvp.Key);
      }
      else
      {
        if (forceDeck)
        {
          modesWithoutDeck.Add(kvp.Key);
        }
        kvp.Value.SetupForDeck(null);
      }
    }
    if (forceDeck && modesWithoutDeck.Count > 0)
    {
      SetFirstActiveDeck(modesWithoutDeck);
    }
  }

  public void UpdateDeckInfoForGameMode(MatchLogic.GameMode modeToUpdate)
  {
    DeckInfoDisplay currentDisplayDeckInfo;
    if (deckInfoDisplays.TryGetValue(modeToUpdate, out currentDisplayDeckInfo))
    {
      DeckInfo currentDeckInfo;
      if (DeckValidationManager.TryGetActiveDeck(modeToUpdate, out currentDeckInfo))
      {
        currentDisplayDeckInfo.SetupForDeck(currentDeckInfo, modeToUpdate);
      }
      else
      {
        currentDisplayDeckInfo.SetupForDeck(null);
      }
    }
  }

  /// <summary>
  /// Fills the missing modes one at a time, starting from the end of the list. Each request waits
  /// for its callback, which updates that mode's display, removes the mode and recurses. For
  /// [Standard, Expanded], Expanded is resolved first and Standard second; an empty list ends the
  /// chain. The list is consumed in place.
  /// </summary>
  public void SetFirstActiveDeck(List<MatchLogic.GameMode> missingDecks)
  {
    if (missingDecks.Count == 0)
    {
      return;
    }
    int lastIndex = missingDecks.Count - 1;
    ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.SetFirstActiveDeck(missingDecks[lastIndex],
          (deck) => {
            DeckInfoDisplay currentDisplayDeckInfo;
            // Only a mode that has a display entry gets updated, but the mode is removed either
            // way.
            if (deckInfoDisplays.TryGetValue(missingDecks[lastIndex], out currentDisplayDeckInfo))
            {
              currentDisplayDeckInfo.SetupForDeck(deck, missingDecks[lastIndex]);
            }
            missingDecks.RemoveAt(lastIndex);
            SetFirstActiveDeck(missingDecks);
          });
  }

  /// <summary>
  /// Static counterpart of ChangeGameplayType: it updates and saves the value without touching the
  /// UI.
  /// </summary>
  public static void ChangeGameplayTypeValue(MatchLogic.GameplayType newType)
  {
    if (gameplayType == newType)
    {
      return;
    }

    gameplayType = newType;

    PlayerPrefs.SetString("GameplayType", gameplayType.ToString());

    if(gameplayType == MatchLogic.GameplayType.Ranked)
    {
      //Reset game mode up to Standard when going back to ranked
      ChangeGameMode(MatchLogic.GameMode.Standard);
    }
  }

  /// <summary>
  /// Returns early when nothing changes, so the animators and marker are not retriggered. The
  /// static value is updated first because the animator lookup below reads gameplayType.
  /// </summary>
  private void ChangeGameplayType(MatchLogic.GameplayType newType)
  {
    if(gameplayType == newType)
    {
      return;
    }

    ChangeGameplayTypeValue(newType);

    currentGameplayTypeAnimator.SetBool(visibleHash, false);
    currentGameplayTypeAnimator = gameplayTypeAnimators[gameplayType];
    currentGameplayTypeAnimator.SetBool(visibleHash, true);

    UpdateUIWithGameMode();
    selectionMarker.MoveMarkerToTarget(options[gameplayType], 1, SetScrollerPosition);
  }

  public void ChangeToRanked()
  {
    ChangeGameplayType(MatchLogic.GameplayType.Ranked);
  }

  /// <summary>
  /// Unlike ChangeToRanked, this also resyncs the tab toggles so only Ranked's tab is on.
  /// </summary>
  public void ForceToRanked()
  {
    if (gameplayType == MatchLogic.GameplayType.Ranked)
    {
      return;
    }
    ChangeGameplayType(MatchLogic.GameplayType.Ranked);
    foreach (KeyValuePair<MatchLogic.GameplayType, PageDragTab> kvp in options)
    {
      kvp.Value.SetSilentToggle(kvp.Key == MatchLogic.GameplayType.Ranked);
    }
  }

  public void ChangeToCasual()
  {
    ChangeGameplayType(MatchLogic.GameplayType.Casual);
    // Shown at most once; if no popup is assigned, the flag and the pref stay unset, so it can
    // still appear later.
    if(showCasualPopup && casualModePopup)
    {
      casualModePopup.Activate();
      showCasualPopup = false;
      PlayerPrefs.SetInt(FIRST_TIME_CASUAL, 1);
    }

  }

  /// <summary>
  /// Only updates and saves the value; callers that need the screen to follow, such as ToggleMode,
  /// call UpdateUIWithGameMode themselves.
  /// </summary>
  public static void ChangeGameMode(MatchLogic.GameMode newMode)
  {
    if(gameMode == newMode)
    {
      return;
    }

    gameMode = newMode;

    PlayerPrefs.SetString("GameMode", gameMode.ToString());
  }

  private void UpdateUIWithGameMode()
  {
    // Set to false and restore GameMode before UI Update
    if (IsChallengeDeckSelection)
    {
      IsChallengeDeckSelection = false;
      RestoreGameTypeModeBackup();
    }

    // Unity null check; it is skipped on the first call, when no display has been shown yet.
    if (currentDeckInfo)
    {
      currentDeckInfo.ToggleDisplay(false);
    }

    currentDeckInfo = deckInfoDisplays[gameMode];
    currentDeckInfo.ToggleDisplay(true);
    gameModeAnimator.SetBool(isStandardHash, gameMode == MatchLogic.GameMode.Standard);
    // The season-end message is visible only in Ranked.
    seasonEndMsgUI.alpha = (gameplayType == MatchLogic.GameplayType.Ranked) ? 1f : 0f;

    // Keeps the deck validation format in step with the shown mode, which deck lists use when
    // filtering.
    ManagerSingleton<DeckValidationManager>.instance.SetCurrentFormat(gameMode);
  }

  public static void RestoreGameTypeModeBackup()
  {
    // Type is restored before mode, as restoring Ranked forces Standard, which would override a
    // backed-up expanded mode.
    RestoreGameType();
    RestoreGameMode();
  }

  /// <summary>
  /// Call this before a temporary change; RestoreGameTypeModeBackup undoes it.
  /// </summary>
  public static void BackupGameTypeMode()
  {
    backupGameMode = gameMode;
    backupGameplayType = gameplayType;
  }

  /// <summary>
  /// Goes through ChangeGameMode so the restored value is also written to PlayerPrefs.
  /// </summary>
  private static void RestoreGameMode()
  {
    if (gameMode != backupGameMode)
    {
      ChangeGameMode(backupGameMode);
    }
  }

  private static void RestoreGameType()
  {
    if (gameplayType != backupGameplayType)
    {
      ChangeGameplayTypeValue(backupGameplayType);
    }
  }

  /// <summary>
  /// Flips between Standard and Expanded; any other mode is left as it is.
  /// </summary>
  public void ToggleMode()
  {
    if (gameMode == MatchLogic.GameMode.Standard)
    {
      ChangeGameMode(MatchLogic.GameMode.Expanded);
      UpdateUIWithGameMode();
    }
    else if(gameMode == MatchLogic.GameMode.Expanded)
    {
      ChangeGameMode(MatchLogic.GameMode.Standard);
      UpdateUIWithGameMode();
    }
  }

  private void SetScrollerPosition(float horizontalNormalizedPos)
  {
    tabScrollRect.horizontalNormalizedPosition = horizontalNormalizedPos;
  }

  public static Color GetGameModeColor(MatchLogic.GameMode targetGameMode)
  {
    // Every mode other than Expanded gets StandardColor.
    return (targetGameMode == MatchLogic.GameMode.Expanded) ? ExpandedColor : StandardColor;
  }

  /// <summary>
  /// Inspector-editable map whose GetUniqueKey replaces a duplicate key by adding one to its
  /// underlying enum value; for example, a key with value 0 becomes 1.
  /// </summary>
  [System.Serializable]
  public class GameplayType2TabMap : ReorderableDictionary<MatchLogic.GameplayType, PageDragTab, GameplayType2TabMap.Kvp>
  {
    [System.Serializable]
    public class Kvp : BKvp { }

    public override MatchLogic.GameplayType GetUniqueKey(MatchLogic.GameplayType duplicateKey)
    {
      return duplicateKey + 1;
    }
  }

  /// <summary>
  /// Follows the same duplicate-key rule as GameplayType2TabMap.
  /// </summary>
  [System.Serializable]
  public class GameplayType2AnimatorMap : ReorderableDictionary<MatchLogic.GameplayType, Animator, GameplayType2AnimatorMap.Kvp>
  {
    [System.Serializable]
    public class Kvp : BKvp { }

    public override MatchLogic.GameplayType GetUniqueKey(MatchLogic.GameplayType duplicateKey)
    {
      return duplicateKey + 1;
    }
  }

  /// <summary>
  /// Follows the same duplicate-key rule as GameplayType2TabMap.
  /// </summary>
  [System.Serializable]
  public class GameMode2DeckInfoMap : ReorderableDictionary<MatchLogic.GameMode, DeckInfoDisplay, GameMode2DeckInfoMap.Kvp>
  {
    [System.Serializable]
    public class Kvp : BKvp { }

    public override MatchLogic.GameMode GetUniqueKey(MatchLogic.GameMode duplicateKey)
    {
      return duplicateKey + 1;
    }
  }
}
