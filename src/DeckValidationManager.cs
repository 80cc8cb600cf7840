/*
 * Tracks the selected deck format, reads and sets the player's active deck for each game mode, and
 * warms the deck validation rules at startup. Initialize runs as a coroutine once the network,
 * config and inventory managers are ready. It loads the rules manifest, builds a document-ID
 * provider from it and preloads the rule documents for every format. It then caches and prepares
 * each format's rules, fetches player info, loads and saves the player's decks, and revalidates
 * every cached deck. After startup, a config update clears the rule cache and reloads the rules in
 * the background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchLogic;
using Newtonsoft.Json;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.Player;
using Rainier.Deck.DeckValidation;
using SharedLogicUtils;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source;
using SharedLogicUtils.source.DeckValidation;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Logging;
using SharedLogicUtils.source.Logging.Implementations;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Localization;
using UnityEngine;
using static RainierClientSDK.source.Player.Player;

public class DeckValidationManager : ManagerSingleton<DeckValidationManager>
{
    #region Fields

    /// <summary>
    /// Stored as the lowercase enum name, e.g. "standard", and CurrentGameMode parses it back
    /// without regard to case.
    /// </summary>
    [SerializeField] private string currentFormat = DeckFormat.Standard.ToString().ToLower();

    /// <summary>
    /// Shared by the static rule loaders; assigned in Initialize and replaced on each config
    /// update.
    /// </summary>
    private static IRulesDocIdProvider rulesDocIdProvider;
    private static SharedLogicUtils.source.Logging.ILogger sdkLogger = new NullLogger();

    #endregion

    #region Properties

    public override List<Type> Dependencies
    {
        get { return new List<Type>() { typeof(NetworkManager), typeof(ConfigManager), typeof(PlayerInventoryManager) }; }
    }

    public string CurrentFormat
    {
        get => currentFormat;
    }

    /// <summary>
    /// Falls back to Standard when currentFormat names no GameMode member.
    /// </summary>
    public GameMode CurrentGameMode
    {
        get
        {
            GameMode gameMode;
            if (Enum.TryParse(currentFormat, true, out gameMode))
            {
                return gameMode;
            }

            return GameMode.Standard;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns false, with activeDeck null, when the player has no active deck for the mode or
    /// reading the cached player info throws a null reference; otherwise the inventory deck cache
    /// decides.
    /// </summary>
    public static bool TryGetActiveDeck(GameMode gameMode, out DeckInfo activeDeck)
    {
        activeDeck = null;

        try
        {
            string activeDeckID = Player.GetCachedPlayerInfo().GetActiveDeckForMode(gameMode);
            if (!string.IsNullOrEmpty(activeDeckID))
            {
                return InventoryService.deck.TryGetCachedCollection(activeDeckID, out activeDeck);
            }
            else
            {
                return false;
            }
        }
        catch (NullReferenceException) { }

        return false;
    }

    public void SetCurrentFormat(GameMode newFormat)
    {
        currentFormat = newFormat.ToString().ToLower();
    }
    /// <summary>
    /// Checks the local deck cache before contacting the service, so an unknown ID reports false at
    /// once.
    /// </summary>
    public static void SetActiveDeck(GameMode gameMode, string deckID, Action<bool> onComplete)
    {
        Dictionary<string, DeckInfo> cachedDecks = new Dictionary<string, DeckInfo>();
        InventoryService.deck.GetCachedCollections(ref cachedDecks);

        if (!cachedDecks.ContainsKey(deckID))
        {
            onComplete?.Invoke(false);
            return;
        }

        SetActiveDeckAsync(gameMode, deckID, onComplete);
    }

    /// <summary>
    /// As an async void method it gives the caller no task; completion and success arrive only
    /// through onComplete, and the error callback passed to the service does nothing.
    /// </summary>
    private static async void SetActiveDeckAsync(GameMode gameMode, string deckID, Action<bool> onComplete)
    {
        PlayerProfileInfo playerInfo = await Player.SetActiveDeckAsync(gameMode, deckID, (ErrorResponse response) =>
        {
        });
        bool success = false;
        // Casual is checked against the returned profile for Standard and StandardAlt, and
        // succeeds only when both hold the new deck ID.
        if (gameMode == GameMode.Casual)
        {
            success = playerInfo.GetActiveDeckForMode(GameMode.Standard) == deckID && playerInfo.GetActiveDeckForMode(GameMode.StandardAlt) == deckID;
        }
        else
        {
            success = playerInfo.GetActiveDeckForMode(gameMode) == deckID;
        }
        onComplete?.Invoke(success);
    }

    #endregion

    #region DeckValidationManager Methods

    /// <summary>
    /// Each async step is polled once per frame until it completes; a faulted step is logged and
    /// startup moves on to the next step.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        var configLoader = ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader();
        var manifestTask = configLoader.GetValueAsync<Dictionary<DeckFormat, List<string>>>(RulesManifestIdProvider.ManifestDocId, "manifest",
                                                                                           response => { sdkLogger.Log(response.ToString(), LogFlag.Error); });
        while (!manifestTask.IsCompleted)
        {
            yield return null;
        }

        if (manifestTask.IsFaulted)
        {
            Debug.LogError(manifestTask.Exception.Message);
        }

        manifestTask.Dispose();

        rulesDocIdProvider = new RulesManifestIdProvider(ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader(), sdkLogger);

        var documentNamesToPreload = new List<string>() { RulesManifestIdProvider.ManifestDocId };
        // Covers every DeckFormat value below MAX and adds the rule document ID for each one,
        // skipping formats that map to none.
        for (int formatIndex = 0; formatIndex < (int)(DeckFormat.MAX); formatIndex++)
        {
            string ruleDocId = rulesDocIdProvider.GetRuleDocId((DeckFormat)formatIndex);
            if (ruleDocId != null)
            {
                documentNamesToPreload.Add(ruleDocId);
            }

            ruleDocId = rulesDocIdProvider.GetRuleDocId((DeckFormat)formatIndex);
            if (ruleDocId != null)
            {
                documentNamesToPreload.Add(ruleDocId);
            }
        }

        var configsToPreload = new List<ConfigDocument>(documentNamesToPreload.Count);
        // Fetches the manifest and all collected rule documents in one call, filling
        // configsToPreload.
        var documentTask = configLoader.GetDocumentsNonAllocAsync(documentNamesToPreload, configsToPreload, null);
        while (!documentTask.IsCompleted)
        {
            yield return null;
        }

        if (documentTask.IsFaulted)
        {
            Debug.LogError(documentTask.Exception.Message);
        }

        documentTask.Dispose();

        // Loads each format's rules into the validation cache before validation data is built from
        // them below.
        var rulePreloadTask = LoadDeckRulesConfigsAsync(rulesDocIdProvider);
        while (!rulePreloadTask.IsCompleted)
        {
            yield return null;
        }

        if (rulePreloadTask.IsFaulted)
        {
            foreach (var ex in rulePreloadTask.Exception.InnerExceptions)
            {
                Debug.LogError(ex.Message);
            }
        }

        rulePreloadTask.Dispose();

        // Builds validation data for each cached rule set in turn, skipping null entries.
        var rulesToPreload = DeckValidationUtils.CachedRules();
        foreach (var format in rulesToPreload)
        {
            if (format != null)
            {
                var preloadTask = format.BuildDataForValidationAsync(configLoader, rulesDocIdProvider);
                while (!preloadTask.IsCompleted)
                {
                    yield return null;
                }

                if (preloadTask.IsFaulted)
                {
                    Debug.LogError(preloadTask.Exception.Message);
                }

                preloadTask.Dispose();
            }
        }

        var playerInfoTask = GetPlayerInfoAsync(response =>
        {
        });
        while (!playerInfoTask.IsCompleted)
        {
            yield return null;
        }

        if (playerInfoTask.IsFaulted)
        {
            foreach (var ex in playerInfoTask.Exception.InnerExceptions)
            {
                Debug.LogError(ex.Message);
            }
        }

        var decks = new Dictionary<string, DeckInfo>();
        var preloadDecksTask = InventoryService.deck.GetCollectionsAsync(decks, OnInventoryServiceError, true);

        while (!preloadDecksTask.IsCompleted)
        {
            yield return null;
        }

        if (preloadDecksTask.IsFaulted)
        {
            foreach (var ex in preloadDecksTask.Exception.InnerExceptions)
            {
                Debug.LogError(ex.Message);
            }
        }
        else
        {
            // Default deck names coming from the deck definitions are localization keys,
            // so replace them with their localized strings.

            foreach (var deck in preloadDecksTask.Result)
            {
                // Only names matching a deck definition key are treated as localization keys; any
                // other name is left as it is.
                if (InventoryService.deckDefinitions.TryGetValue(deck.Value.deckName, out var def))
                {
                    var localizedDeckName = LocalizationManager.Instance.GetString(deck.Value.deckName);
                    deck.Value.deckName = localizedDeckName;
                }
            }

            // The localized names are written back to the service, and only after a successful
            // deck load.
            var saveDecksTask = ManagerSingleton<PlayerInventoryManager>.instance.SaveDecksToServiceAsync(true);
            while (!saveDecksTask.IsCompleted)
            {
                yield return null;
            }
        }

        // Rereads the decks from the inventory cache; this also runs when the deck load failed.
        InventoryService.deck.GetCachedCollections(ref decks);
        var decksList = new List<DeckInfo>();

        foreach (var pair in decks)
        {
            decksList.Add(pair.Value);
        }

        // Wrapping each deck in a DataRowDeck and updating its validity checks every cached deck
        // against the rules loaded above.
        for (int i = 0; i < decksList.Count; i++)
        {
            var dataRow = new DataRowDeck(decksList[i]);
            dataRow.UpdateWorkingDeckValidity();
        }

        // Subscribed only at the end of startup; OnDestroy removes the handler.
        ConfigManager.OnUpdateConfig += OnUpdateConfig;
    }

    public override void CleanUp()
    {
        DeckValidationUtils.ClearCache();

        base.CleanUp();
    }

    protected override void OnDestroy()
    {
        ConfigManager.OnUpdateConfig -= OnUpdateConfig;

        base.OnDestroy();
    }

    /// <summary>
    /// Formats load one at a time, and a failure for one format ends the loop before the later
    /// formats.
    /// </summary>
    static async Task LoadDeckRulesConfigsAsync(IRulesDocIdProvider rulesDocIdProvider)
    {
        for (var i = 0; i < ((int)DeckFormat.MAX); i++)
        {
            await DeckValidationUtils.GetRulesAsync((DeckFormat)i, rulesDocIdProvider);
        }
    }

    /// <summary>
    /// Background reload for config updates; any exception is caught and discarded, and callers
    /// cannot await it.
    /// </summary>
    static async void LoadDeckRulesConfigs()
    {
        try
        {
            await LoadDeckRulesConfigsAsync(rulesDocIdProvider);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The cache is cleared and the provider rebuilt from the new config before the rules reload,
    /// so stale rules are not served.
    /// </summary>
    private static void OnUpdateConfig()
    {
        DeckValidationUtils.ClearCache();
        rulesDocIdProvider = new RulesManifestIdProvider(ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader(), sdkLogger);
        LoadDeckRulesConfigs();
    }

    public static void OnInventoryServiceError(ErrorResponse response) { }

    #endregion

    public struct GrantItem
    {
        public string item;
        public string count;
    }
}
