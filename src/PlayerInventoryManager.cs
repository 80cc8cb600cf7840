/*
 * Keeps the player's owned cards, decks and outfits in step with the inventory service. Initialize
 * fills owned cards from the cache and waits for the card database. It then pushes owned
 * quantities into it and adds any deck given on the command line. Deck and outfit edits go to the
 * service cache and start at most one delayed coroutine per kind that later saves to the service.
 * An explicit service save stops that pending coroutine and saves at once. The PlayerPrefs flags
 * default to 1, so auto-saving stays on unless a flag is set to 0 or less; force bypasses them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections;
using UnityEngine;
using LANNOLIX.Rainier.Client3rdParty.Core;
using SharedLogicUtils.DataTypes;
using RainierClientSDK.Inventory;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using System.Linq;
using Rainier.Deck.DeckValidation;
using System;
using LANNOLIX.Coroutines;
using _Rainier._Core.Scripts.Utils;

public class PlayerInventoryManager : ManagerSingleton<PlayerInventoryManager>
{
	#region Editor Assigned Variables

	[SerializeField]
	TextAsset[] defaultDecks = new TextAsset[0];
	#endregion

	#region Delay-Saving niceties
	/// <summary>
	/// Edits made within this window after the first unsaved one share a single service save.
	/// </summary>
	private const float SAVE_DECKS_TO_SERVICE_DELAY_SECONDS = 30f;
	private const float SAVE_OUTFITS_TO_SERVICE_DELAY_SECONDS = 30f;
	#endregion

	/// <summary>
	/// The same dictionary instance is handed to the service from the cache at start and on each
	/// refresh.
	/// </summary>
	private Dictionary<string, int> ownedCards = new Dictionary<string, int>();
	private Dictionary<string, int> boosterPackQuantity = new Dictionary<string, int>();
	public CardDBOwnedQuantityUpdater DBOwnedQuantityUpdater { get; private set; }
	public AvatarCustomizationPlayerInventory AvatarCustomizations { get; private set; }
	/// <summary>
	/// Copied from CardDatabaseManager once its database reports initialized.
	/// </summary>
	public List<string> cardDbConfigs;

	#region Dependencies
	public override List<Type> Dependencies
	{
		get
		{
			return new List<Type>() {typeof(DebugManager), typeof(CommandLineOptionsProvider), typeof(NetworkManager) };
		}
	}
	#endregion

	#region Init
	protected override System.Collections.IEnumerator Initialize()
	{
		managerId = "PlayerInventory";
		AvatarCustomizations = new AvatarCustomizationPlayerInventory();
		InventoryService.GetCachedOwnedCards(ref ownedCards);
		AddDebugCommands();
		AvatarCustomizations.Initialize();
		// CardDatabaseManager is not among the listed dependencies, so this waits one frame per
		// check until it exists and is initialized. The config list and owned-quantity update
		// below read from it.
		while (ManagerSingleton<CardDatabaseManager>.instance == null || !ManagerSingleton<CardDatabaseManager>.instance.cardDatabaseInitialized)
			yield return null;

		cardDbConfigs = ManagerSingleton<CardDatabaseManager>.instance.cardDbConfigDocs.ToList();
		DBOwnedQuantityUpdater = new CardDBOwnedQuantityUpdater();
		DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();

		// Runs last, after owned quantities are in the card database.
		AddDeckFromCommandLineOptions();
	}
	#endregion

	public const string PREFS_DECK_AUTO_IMPORT_DECKS = "prefs-deck-auto-import-deck";
	public const string PREFS_DECK_AUTO_EXPORT_DECKS = "prefs-deck-auto-export-deck";
	public const string PREFS_DECK_AUTO_LOAD_FROM_DISK = "prefs-deck-auto-load-from-disk";
	public const string PREFS_DECK_AUTO_SAVE_TO_DISK = "prefs-deck-auto-save-to-disk";
	public const string PREFS_DECK_AUTO_LOAD_FROM_SERVICE = "prefs-deck-auto-load-from-service";
	public const string PREFS_DECK_AUTO_SAVE_TO_SERVICE = "prefs-deck-auto-save-to-service";
	public const string PREFS_OUTFIT_AUTO_LOAD_FROM_DISK = "prefs-outfit-auto-load-from-disk";
	public const string PREFS_OUTFIT_AUTO_SAVE_TO_DISK = "prefs-outfit-auto-save-to-disk";
	public const string PREFS_OUTFIT_AUTO_LOAD_FROM_SERVICE = "prefs-outfit-auto-load-from-service";
	public const string PREFS_OUTFIT_AUTO_SAVE_TO_SERVICE = "prefs-outfit-auto-save-to-service";

	private void AddDebugCommands()
    {
    }

	public void SaveDecksToDisk(bool force = false)
	{
		// GetInt defaults to 1, so disk saving is on when the key was never set.
		if (force || PlayerPrefs.GetInt(PREFS_DECK_AUTO_SAVE_TO_DISK, 1) > 0)
		{
			InventoryService.deck.WriteUnsavedCollectionsToDisk(OnInventoryServiceError);
		}
	}

	/// <summary>
	/// Non-null while a delayed deck save is pending; a non-null value stops new edits from
	/// starting another.
	/// </summary>
	Coroutine saveDecksCoroutine;
	public async Task<bool> SaveDecksToServiceAsync(bool force = false)
	{
		if (force || PlayerPrefs.GetInt(PREFS_DECK_AUTO_SAVE_TO_SERVICE, 1) > 0)
		{
			// Stopping the pending delayed save avoids a second save after this one. Nulling the
			// field lets the next edit schedule a fresh delay.
			if (saveDecksCoroutine != null)
			{
				AnywhereCoroutine.Instance.unmanaged.StopCoroutine(saveDecksCoroutine);
				saveDecksCoroutine = null;
			}
			return await InventoryService.deck.SaveCollectionsAsync(OnInventoryServiceError);
		}

		// Saving is off and not forced: nothing is sent and the result is false.
		return false;
	}

	Coroutine saveOutfitsCoroutine;
	public async Task<bool> SaveOutfitsToServiceAsync(bool force = false)
	{
		if (force || PlayerPrefs.GetInt(PREFS_OUTFIT_AUTO_SAVE_TO_SERVICE, 1) > 0)
		{
			if (saveOutfitsCoroutine != null)
			{
				AnywhereCoroutine.Instance.unmanaged.StopCoroutine(saveOutfitsCoroutine);
				saveOutfitsCoroutine = null;
			}
			return await InventoryService.outfits.SaveCollectionsAsync(OnInventoryServiceError);
		}

		return false;
	}

	private void Debug_ResetCollection()
    {
        DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();
    }

    /// <summary>
    /// Deletes via a list copied out of the cached-deck dictionary rather than inside the loop over
    /// it.
    /// </summary>
    private void Debug_ClearDecks()
    {
        InventoryService.deck.DeleteUnsavedCollectionsOnDisk(OnInventoryServiceError);
        var toDelete = new List<DeckInfo>();
        var decks = new Dictionary<string, DeckInfo>();
        InventoryService.deck.GetCachedCollections(ref decks);
        foreach (var deckKvp in decks)
        {
            toDelete.Add(deckKvp.Value);
        }
        foreach (var deckInfo in toDelete)
        {
            DeleteDeckInInventory(deckInfo);
        }
        // Forces a service save so the deletions reach the service before the local cache is
        // cleared.
        async Task<bool> ClearTask()
        {
            await SaveDecksToServiceAsync(true);
            InventoryService.deck.ClearCache();
            return true;
        }
        AsyncWrapper.WrapperAsync(ClearTask(), "ClearTask", "Debug_ClearDecks");
    }

	private void Debug_DeleteAllOutfits()
	{
		AsyncWrapper.WrapperAsync(DeleteAllOutfits(), "DeleteAllOutfits", "Debug_DeleteAllOutfits");
	}

	private void Debug_WipeAllInventories()
	{
		Debug_ClearDecks();
		Debug_DeleteAllOutfits();
		Debug_ResetCollection();
	}

	/// <summary>
	/// Standard-legal decks with the same name are removed first, so repeated launches replace the
	/// deck instead of adding copies. The immediate save stops the delayed one that
	/// UpdateDeckInInventory starts.
	/// </summary>
	private void AddDeckFromCommandLineOptions()
    {
        var deck = ManagerSingleton<CommandLineOptionsProvider>.instance.CustomDeck;
        if (deck != null)
        {
            RemoveCommandLineDecks();
            UpdateDeckInInventory(deck);
            AsyncWrapper.WrapperAsync(SaveDecksToServiceAsync(), "SaveDecksToServiceAsync", "AddDeckFromCommandLineOptions");
            commandLineDeckAdded = true;
        }
    }

    private void RemoveCommandLineDecks()
    {
        RemoveStandardDecksOfName(ManagerSingleton<CommandLineOptionsProvider>.instance.CustomDeck.deckName);
    }

    private void RemoveStandardDecksOfName(string deckName)
    {
        var decksToRemove = GetStandardDecksOfName(deckName);
        foreach (var deck in decksToRemove)
            DeleteDeckInInventory(deck);
    }

    /// <summary>
    /// Shared result buffer for GetStandardDecksOfName, cleared on each call; a caller must finish
    /// with the list before calling again.
    /// </summary>
    private List<DeckInfo> deckSearchCache = new List<DeckInfo>(10);
    public bool commandLineDeckAdded = false;

    private List<DeckInfo> GetStandardDecksOfName(string deckName)
    {
        deckSearchCache.Clear();
        var deckList = new Dictionary<string, DeckInfo>();
        InventoryService.deck.GetCachedCollections(ref deckList);
        foreach(var deckKVP in deckList)
        {
            DeckValidationService.DeckValidPackage pkg;
            // A deck matches only if it validates as "standard" and its name is exactly equal
            // (case-sensitive).
            if(DeckValidationUtils.ValidateDeck(deckKVP.Value, "standard", out pkg) &&
                deckKVP.Value.deckName == deckName)
            {
                deckSearchCache.Add(deckKVP.Value);
            }
        }
        return deckSearchCache;
    }

    public async Task UpdateCardCollection()
    {
        await InventoryService.GetOwnedCardsAsync(ownedCards, OnInventoryServiceError);
        DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();
    }

	/// <summary>
	/// Same refresh as UpdateCardCollection; the result is always true once both steps finish.
	/// </summary>
	public async Task<bool> UpdateCardCollectionAsync()
	{
		await InventoryService.GetOwnedCardsAsync(ownedCards, OnInventoryServiceError);
		DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();

		return true;
	}

	/// <summary>
	/// Updates the cache (which also schedules a delayed save), writes to disk if enabled, then
	/// saves to the service at once, cancelling that delayed save.
	/// </summary>
	public void SaveDeck(DeckInfo newDeck)
	{
		UpdateDeckInInventory(newDeck);
		SaveDecksToDisk();
		AsyncWrapper.WrapperAsync(SaveDecksToServiceAsync(), "SaveDecksToServiceAsync", "SaveDeck");
	}

    public void UpdateDeckInInventory(DeckInfo deck)
    {
		// Every update stamps the deck with the current UTC time and the HUB game mode.
		deck.SetLastPlayed(System.DateTime.UtcNow, HUBGameModeController.gameMode);
        
		InventoryService.deck.UpdateCollection(deck, OnInventoryServiceError);
		if (saveDecksCoroutine == null)
		{
			saveDecksCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SaveDecksToServiceAfterDelay(SAVE_DECKS_TO_SERVICE_DELAY_SECONDS));
		}
    }

    public void DeleteDeckInInventory(DeckInfo deck)
    {
        InventoryService.deck.DeleteCollection(deck, OnInventoryServiceError);
        // Disk writing is forced here regardless of the pref; the service save that follows still
        // honours its own pref.
        PlayerInventoryManager.instance.SaveDecksToDisk(force: true);
		AsyncWrapper.WrapperAsync(SaveDecksToServiceAsync(), "SaveDecksToServiceAsync", "DeleteDeckInInventory");
    }

	/// <summary>
	/// After the delay this calls SaveDecksToServiceAsync, which clears saveDecksCoroutine so later
	/// edits can schedule again.
	/// </summary>
	public IEnumerator SaveDecksToServiceAfterDelay(float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		AsyncWrapper.WrapperAsync(SaveDecksToServiceAsync(), "SaveDecksToServiceAsync", "SaveDecksToServiceAfterDelay");
	}

	public void UpdateOutfitInInventory(Outfit outfit)
	{
		InventoryService.outfits.UpdateCollection(outfit, OnInventoryServiceError);
		if (saveOutfitsCoroutine == null)
		{
			saveOutfitsCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SaveOutfitsToServiceAfterDelay(SAVE_OUTFITS_TO_SERVICE_DELAY_SECONDS));
		}
	}

	/// <summary>
	/// A deletion schedules the same delayed outfit save as an update.
	/// </summary>
	public void DeleteOutfitInInventory(Outfit outfit)
	{
		InventoryService.outfits.DeleteCollection(outfit, OnInventoryServiceError);
		if (saveOutfitsCoroutine == null)
		{
			saveOutfitsCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SaveOutfitsToServiceAfterDelay(SAVE_OUTFITS_TO_SERVICE_DELAY_SECONDS));
		}
	}

	public IEnumerator SaveOutfitsToServiceAfterDelay(float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		AsyncWrapper.WrapperAsync(SaveOutfitsToServiceAsync(), "SaveOutfitsToServiceAsync", "SaveOutfitsToServiceAfterDelay");
	}

	public static void OnInventoryServiceError(ErrorResponse response)
    {
    }

	/// <summary>
	/// Each deletion may schedule a delayed save; the awaited unforced save stops it and saves
	/// once. Unsaved disk copies and the cache are then cleared, and the randomized-avatar flag is
	/// reset to false.
	/// </summary>
	private async Task DeleteAllOutfits()
	{
		var cachedOutfits = new Dictionary<string, Outfit>();
		InventoryService.outfits.GetCachedCollections(ref cachedOutfits);
		List<Outfit> allOutfits = new List<Outfit>();
		allOutfits.AddRange(cachedOutfits.Values);
		for (int i = 0; i < allOutfits.Count; i++)
		{
			DeleteOutfitInInventory(allOutfits[i]);
		}
		await SaveOutfitsToServiceAsync();
		InventoryService.outfits.DeleteUnsavedCollectionsOnDisk(OnInventoryServiceError);
		InventoryService.outfits.ClearCache();
		await InventoryService.SetHasRandomizedAvatar(false, OnInventoryServiceError);
	}
}
