using PathologicalGames;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils.DeckValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;
using DeckValState = SharedSDKUtils.DeckValidation.DeckValidationService.DeckValidState;

/// <summary>
/// Component for all rainier 3 deck validation. Shraed system handles checking errors, displaying errors, and updating error status live. 
/// It adapts to game state for standard expanded specific messages and errros.
/// </summary>
public class DeckValidityDrawer : MonoBehaviour
{
    [SerializeField, RequiredDecorator("DeckValidityDrawer Configuration")]
    public DeckValidityDrawerConfig validityConfig;

    [SerializeField, RequiredDecorator("Title changes by mode")]
    private LocText title;

    // NOTE: Main pool prefab name
    [SerializeField, Header("Do not use the word \"Pool\" in name.")]
    private string rowItemsPoolName = "DefaultValidationRow";

    [Header("Shared Error Setup")]
    [SerializeField, RequiredDecorator("Validation Scroll List Row Container")]
    private Transform validationRowContainer;

    [SerializeField, RequiredDecorator("Prefab used for validation rows.")]
    private DeckValidationInfo validationInfoPrefab;

    /// <summary>
    /// Enum for validation modes.
    /// </summary>
    public enum ValidationMode { Test, Exit }

    /// <summary>
    /// Read only when the list is drawn. Changing it does not redraw.
    /// </summary>
    public ValidationMode CurValidationMode { get; private set; }

    /// <summary>
    /// Current error package for validation.
    /// </summary>
    private DeckValidationService.DeckValidPackage curErrorPackage;

    /// <summary>
    /// Top label/title.
    /// </summary>
    private TextMeshProUGUI titleTMP;

    /// <summary>
    /// Initializes the drawer with error package and validation mode.
    /// </summary>
    /// <param name="errorPackage">The error package we want to show.</param>
    /// <param name="validationMode">Test or Exit.</param>
    public void InitializeDrawer(DeckValidationService.DeckValidPackage errorPackage, ValidationMode validationMode)
    {
        // Package and mode must both be set before UpdateValidationWithErrors reads them.
        curErrorPackage = errorPackage;
        CurValidationMode = validationMode;
        UpdateValidationWithErrors();
    }

    /// <summary>
    /// Handles the validation errors using pools and semi-templated drawing. Pooling makes this code less readable, but avoids many allocs.
    /// </summary>
    void UpdateValidationWithErrors()
    {
        // The pool must exist before rows are cleared or spawned.
        CreateValidityRowPool();
        // Fetched before UpdateHeader, which colours it.
        titleTMP = title.GetComponent<TextMeshProUGUI>();

        // The game mode is read at draw time, not stored with the package.
        UpdateHeader(HUBGameModeController.gameMode);
        UpdateValidationList(HUBGameModeController.gameMode);
    }

    /// <summary>
    /// We can switch validation modes mid stream if we ever need to.
    /// </summary>
    /// <param name="newValidationMode"></param>
    public void SetValidationMode(ValidationMode newValidationMode)
    {
        // Does not redraw. The new mode applies from the next InitializeDrawer.
        CurValidationMode = newValidationMode;
    }

    /// <summary>
    /// Gives us a copy of if the info package has errors.
    /// </summary>
    public bool HasValidationErrors
    {
        // A null entries array counts as no errors.
        get { return curErrorPackage.entries != null && curErrorPackage.entries.Length > 0; }
    }

    /// <summary>
    /// A feature set up and pool creation to set the limit of items from the validation prefab. This is set to the number of invalid types, as it is fixed based on game logic and an internal number of types as enum. Performance friendly ahead of time allocations.
    /// </summary>
    private void CreateValidityRowPool()
    {
        // The pool registry is global. Drawers with the same rowItemsPoolName share one pool,
        // which is created only once.
        if (!PoolManager.Pools.ContainsKey(rowItemsPoolName))
        {
            // Preloads one row per DeckValidState value.
            PrefabPool newPool = new PrefabPool(validationInfoPrefab.transform)
            {
                preloadAmount = Enum.GetValues(typeof(DeckValidationService.DeckValidState)).Length
            };

            PoolManager.Pools.Create(rowItemsPoolName).CreatePrefabPool(newPool);
        }
    }

    /// <summary>
    /// Initial setup for game mode loc and colors.
    /// </summary>
    /// <param name="gameMode">Standard or Expanded.</param>
    private void UpdateHeader(MatchLogic.GameMode gameMode)
    {
        if (title)
        {
            title.SetTextByID(gameMode == MatchLogic.GameMode.Expanded ? validityConfig.expandedTitleLocId : validityConfig.standardTitleLocId);
        }

        if (titleTMP)
        {
            titleTMP.color = HUBGameModeController.GetGameModeColor(gameMode);
        }
    }

    /// <summary>
    /// Gives us the index of the invalid types list from the error package.
    /// </summary>
    /// <param name="curGameMode">Return the validation row.</param>
    private void UpdateValidationList(MatchLogic.GameMode curGameMode)
    {
        // Values possible change when settings is open so we load a new config based on mode.
        ClearOldValidationRows();

        // Test mode with errors draws the four top rows and then the remaining error states. Exit
        // mode with errors draws only the error states. With no errors, the four top rows get
        // valid sprites.
        if (HasValidationErrors)
        {
            // Duplicates are removed but first-seen order is kept, and that order sets the row
            // order.
            List<DeckValState> uniqueValidStates = GetUniqueValidStates(curErrorPackage);

            if (CurValidationMode == ValidationMode.Test)
            {
                CreateTopValidationRows(curGameMode, uniqueValidStates);
                // Top states are skipped here because CreateTopValidationRows has already drawn
                // them.
                CreateInvalidValidationRows(curGameMode, uniqueValidStates, true);
            }
            else
            {
                CreateInvalidValidationRows(curGameMode, uniqueValidStates);
            }
        }
        else
        {
            CreateTopValidationRows(curGameMode);
        }
    }

    /// <summary>
    /// Safety check for style issue where we haven't blown away pool rows.
    /// </summary>
    void ClearOldValidationRows()
    {
        // Check if there are any active rows from before and clear them all.
        if (PoolManager.Pools.TryGetValue(rowItemsPoolName, out SpawnPool rowPool))
        {
            // Despawns every row in the pool, including rows from another drawer sharing the name.
            rowPool.DespawnAll();
        }
    }
    
    /// <summary>
    /// Non-localized uniqued invalid state loop to draw our invalid lists.
    /// </summary>
    /// <param name="curGameMode">Which sprites and colors should we use.</param>
    /// <param name="uniqueValidStates">The invalid states.</param>
    /// <param name="skipTopEntries">If true, use if we are drawing top-level entries elsewhere.</param>
    void CreateInvalidValidationRows(MatchLogic.GameMode curGameMode, List<DeckValState> uniqueValidStates, bool skipTopEntries = false)
    {
        foreach (DeckValState curValidState in uniqueValidStates)
        {
            if (skipTopEntries && IsTopEntry(curValidState))
            {
                continue;
            }

            AttemptValidationRowSpawn(curGameMode, curValidState, uniqueValidStates);
        }
    }

    /// <summary>
    /// Only matters if we are only drawing top entries or full lists.
    /// </summary>
    /// <param name="uniqueValidState">Which state are we validating.</param>
    /// <returns>True if we shouldn't draw lower-level entries.</returns>
    bool IsTopEntry(DeckValState uniqueValidState)
    {
        // Must list the same four states CreateTopValidationRows spawns. Otherwise Test mode shows
        // some of them twice or drops them.
        return uniqueValidState == DeckValState.INVALID_CARD_GROUPS || uniqueValidState == DeckValState.INVALID_FORMAT || uniqueValidState == DeckValState.BANNED_IN_FORMAT
           || uniqueValidState == DeckValState.CARD_NOT_ALLOWED;
    }

    /// <summary>
    /// Tries to setup the current attempted row based on what the error was.
    /// </summary>
    /// <param name="curGameMode">Render valid or invalid based on mode or panel open state.</param>
    /// <param name="deckValidState">What type of error is it.</param>
    /// <param name="uniqueValidStates">Should we use invalid sprite and colors.</param>
    void AttemptValidationRowSpawn(MatchLogic.GameMode curGameMode, DeckValState deckValidState, List<DeckValState> uniqueValidStates = null)
    {
        // BANNED_IN_FORMAT never uses the map. When it is among the errors, the row shows
        // noBannedLocId with the invalid sprite. Otherwise it shows the mode's valid loc id with
        // the valid sprite. Other states take their map entry.
        string rowLocText = "";

        // Special handling for banned card list. Could have banned cards or banned and legal cards.
        if (deckValidState == DeckValState.BANNED_IN_FORMAT)
        {
            // If we are trying to spawn a row, but invalid states has already been populated, just use no banned because we are spawning both.
            if (uniqueValidStates != null && uniqueValidStates.Contains(deckValidState))
            {
                rowLocText = validityConfig.noBannedLocId;
            }
            else
            {
                // Otherwise we are drawing banned cards only and need to figure out mode to use valid standard or expanded loc.
                rowLocText = curGameMode == MatchLogic.GameMode.Expanded ? validityConfig.deckValidExpandedLocId : validityConfig.deckValidStandardLocId;
            }
        }
        else
        {
            // Normal localized mapping for every other type. This is fixed, semi static and gets ahead of time allocated enough, but not too, entries.
            validityConfig.deckValidStateToLocIdMap.TryGetValue(deckValidState, out rowLocText);
        }

        // A state with no loc id draws no row.
        if (!rowLocText.IsNullOrEmpty())
        {
            // The invalid sprite is used only when this state is among the errors.
            Sprite rowSprite = GetValidationSprite(curGameMode, uniqueValidStates, deckValidState);
            // Colour follows the game mode whether the row is valid or invalid.
            Color rowColor = HUBGameModeController.GetGameModeColor(curGameMode);

            SpawnValidationRow(rowSprite, rowLocText, rowColor);
        }
    }

    /// <summary>
    /// Does the actual spawn and setting sprite and local vars for this row.
    /// </summary>
    /// <param name="rowSprite">Valid or invalid sprite.</param>
    /// <param name="locId">Loc Id we want to use.</param>
    /// <param name="spriteColor">Color we want to use.</param>
    void SpawnValidationRow(Sprite rowSprite, string locId, Color spriteColor)
    {
        // Null when the pool is missing or the spawned object lacks DeckValidationInfo, and the
        // row is then skipped.
        DeckValidationInfo rowInstance = GetValidationRowInstance();

        if (rowInstance)
        {
            rowInstance.SetInfo(rowSprite, locId, spriteColor);
        }
    }

    /// <summary>
    /// Get row instance in pool.
    /// </summary>
    /// <returns></returns>
    DeckValidationInfo GetValidationRowInstance()
    {
        if (PoolManager.Pools.TryGetValue(rowItemsPoolName, out SpawnPool rowPool))
        {
            // Spawns from the same prefab the pool was built from, under validationRowContainer.
            Transform rowObj = rowPool.Spawn(validationInfoPrefab.gameObject, validationRowContainer.transform);

            if (rowObj)
            {
                DeckValidationInfo rowInfo = rowObj.GetComponent<DeckValidationInfo>();

                if (rowInfo)
                {
                    return rowInfo;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Localized mapped top level validation ranking to stack all errors in a row. This handles checking the invalid unique error list and applying the valid or invalid sprite accordingly.
    /// </summary>
    /// <param name="curGameMode">Standard and expanded use different gamemode localization.</param>
    /// <param name="uniqueValidStates">If we already have the non-top rows, we set the sprites and render the valid/invalid pass or fail chrevron.</param>
    void CreateTopValidationRows(MatchLogic.GameMode curGameMode, List<DeckValState> uniqueValidStates = null)
    {
        // Start with invalid groups
        AttemptValidationRowSpawn(curGameMode, DeckValState.INVALID_CARD_GROUPS, uniqueValidStates);

        // Then size.
        AttemptValidationRowSpawn(curGameMode, DeckValState.INVALID_FORMAT, uniqueValidStates);

        // Then banned would clear so display all or banned.
        AttemptValidationRowSpawn(curGameMode, DeckValState.BANNED_IN_FORMAT, uniqueValidStates);

        // then not allowed.
        AttemptValidationRowSpawn(curGameMode, DeckValState.CARD_NOT_ALLOWED, uniqueValidStates);
    }

    /// <summary>
    /// This path cares about BIG (0) special separate logic case.
    /// </summary>
    /// <param name="curGameMode">Which game mode are we in.</param>
    /// <param name="uniqueValidStates">Unique non-repeated states.</param>
    /// <param name="curValidState"></param>
    /// <returns>Returns expanded or standard valid or invalid sprite.</returns>
    Sprite GetValidationSprite(MatchLogic.GameMode curGameMode, List<DeckValState> uniqueValidStates, DeckValState curValidState)
    {
        // Valid sprite by default, so with a null list every row gets it.
        Sprite rowSprite = GetValidSpriteForMode(curGameMode);

        if (uniqueValidStates != null && uniqueValidStates.Contains(curValidState))
        {
            rowSprite = GetInvalidSpriteForMode(curGameMode);
        }

        return rowSprite;
    }

    /// <summary>
    /// Simple case to grab invalid sprite for mode.
    /// </summary>
    /// <param name="curGameMode">Which mode.</param>
    /// <returns>Standard or expanded sprite.</returns>
    Sprite GetInvalidSpriteForMode(MatchLogic.GameMode curGameMode)
    {
        return curGameMode == MatchLogic.GameMode.Expanded ? validityConfig.expandedInvalidSprite : validityConfig.standardInvalidSprite;
    }

    /// <summary>
    /// Simple case to grab valid sprite for mode.
    /// </summary>
    /// <param name="curGameMode">Which mode.</param>
    /// <returns>Standard or expanded sprite.</returns>
    Sprite GetValidSpriteForMode(MatchLogic.GameMode curGameMode)
    {
        return curGameMode == MatchLogic.GameMode.Expanded ? validityConfig.expandedValidSprite : validityConfig.standardValidSprite;
    }

    /// <summary>
    /// Uniquifies the list of potentially duplicated error states.
    /// </summary>
    /// <param name="errorPackage">The error package.</param>
    /// <returns>List of unique invalid types of errros.</returns>
    private List<DeckValState> GetUniqueValidStates(DeckValidationService.DeckValidPackage errorPackage)
    {
        List<DeckValState> invalidTypesList = new List<DeckValState>();

        // Entries must not be null, which HasValidationErrors checks first. E.g. errors [A, B, A]
        // give [A, B].
        foreach (DeckValidationService.DeckErrorEntry entry in errorPackage.entries)
        {
            // Avoid duplicate invalid types
            if (!invalidTypesList.Contains(entry.error))
            {
                invalidTypesList.Add(entry.error);
            }
        }

        return invalidTypesList;
    }
}
