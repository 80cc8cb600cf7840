/*
 * Builds the battle deck picker list and tracks which deck is selected. Each refresh reloads the
 * cached deck collection and keeps the decks that pass format validation and the current game
 * mode's validity check. It then applies the name search, updates the per-category counts, applies
 * the category filter, sorts, and hands the result to deckList. A selection goes through
 * DeckSelected, which rescans the visible entries to highlight the match, updates the summary
 * display and forwards the choice to selectionReporter. Game mode and format are read from
 * HUBGameModeController and DeckValidationManager at call time, so a change to either shows up on
 * the next refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rainier;
using Rainier.Deck.DeckValidation;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using LANNOLIXEventDispatchAPI;
using UnityEngine;
using LANNOLIX.Physics;
using LANNOLIXCommandSequence;
using UnityEngine.UI;
using LANNOLIXPools;
using Object = System.Object;
using LANNOLIXExtensions;
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;

/// <summary>
/// Implements IDeckSelectListener so that deckList reports clicks back through DeckSelected.
/// </summary>
public class BattleDeckSelectionController : MonoBehaviour, IDeckSelectListener
{
   [SerializeField]
   private DeckInfoDisplay currentSelectionDisplay;

   [SerializeField]
   private DeckSelectList deckList;

   /// <summary>
   /// Downstream listener told about each selection; when it is null, DeckSelected skips the
   /// report.
   /// </summary>
   [SerializeField]
   private IDeckSelectListener selectionReporter;

   [SerializeField]
   private DeckPreviewGrid previewGrid;

   /// <summary>
   /// Category toggles: UpdateCategoryCounts writes a count to each one, and SetFilterToggle turns
   /// on the first whose FilterType matches.
   /// </summary>
   [SerializeField]
   List<DeckListFilter> filterOptions = new List<DeckListFilter>();

   /// <summary>
   /// Entry that is currently highlighted; SetHighlightForSelectedDeck rebuilds it, and it is null
   /// when the selected deck is not among the active entries.
   /// </summary>
   private ToggleableDeckSelectEntry currentSelectedListEntry;
   private DeckInfo currentSelectedDeck;

   /// <summary>
   /// Reused buffer that InventoryService.deck.GetCachedCollections refills on every list build.
   /// </summary>
   private Dictionary<string, DeckInfo> decks = new Dictionary<string, DeckInfo>();

   /// <summary>
   /// Category used by UpdateDeckList, and by SortDeckForFilter for every sort.
   /// </summary>
   private DeckFilterType activeFilterType = DeckFilterType.RECENT;
   /// <summary>
   /// An empty or whitespace-only value matches every deck.
   /// </summary>
   private string currentSearchString = "";

   void Start()
   {
      // Entries are initialized before this controller registers as their listener.
      deckList.Initialize();
      deckList.SetSelectionListener(this);
   }

   public void EvaluateInitialSelectedDeck()
   {
      // Keeps an existing selection only while its list entry exists and its deck is still valid
      // for the current game mode; otherwise it picks a fresh default.
      if (currentSelectedListEntry == null || !currentSelectedListEntry.storedDeck.IsValid(HUBGameModeController.gameMode))
      {
         // This local hides the decks field. It prefers the top recently played deck and falls
         // back to the top of all decks when none has been played; with no decks at all,
         // DeckSelected receives null.
         var decks = GetSortedDeckListForCategory(DeckFilterType.RECENT);
         if (decks.Count == 0)
         {
            decks = GetSortedDeckListForCategory(DeckFilterType.ALL);
         }

         DeckSelected(decks != null && decks.Count > 0 ? decks[0] : null, null);
      }
   }

   public void EvaluateInitialSelectedCategory()
   {
      DeckFilterType filterType = DeckFilterType.RECENT;
      // Opens on RECENT unless no valid deck has a last-played time, so a collection that has
      // never been played starts on ALL.
      if (GetSortedDeckListForCategory(DeckFilterType.RECENT).Count == 0)
      {
         filterType = DeckFilterType.ALL;
      }

      SetFilterToggle(filterType);
   }

   public void SetFilterToggle(DeckFilterType filterType)
   {
      // Only the first matching toggle is switched on; if none matches, nothing changes.
      foreach (var filterOption in filterOptions)
      {
         if (filterOption.FilterType == filterType)
         {
            filterOption.AttachedToggle.isOn = true;
            return;
         }
      }
   }

   public void SetSelectionListener(IDeckSelectListener listener)
   {
      selectionReporter = listener;
   }

   public void UpdateDeckList()
   {
      // No list is built until the inventory manager exists.
      if (!ManagerSingleton<PlayerInventoryManager>.instance)
      {
         return;
      }

      var sortedDeckList = GetSortedDeckListForCurrentFilters();
      // The entries now hold a new list, so the highlight is reapplied to whichever entry stores
      // currentSelectedDeck.
      deckList.AssignDeckListToEntries(sortedDeckList, null);
      SetHighlightForSelectedDeck(currentSelectedDeck);
   }

   private List<DeckInfo> GetSortedDeckListForCurrentFilters()
   {
      InventoryService.deck.GetCachedCollections(ref decks);

      List<DeckInfo> allValidDecks = new List<DeckInfo>();
      foreach (var deck in decks)
      {
         DeckValidationService.DeckValidPackage pack; 
         // Validation uses DeckValidationManager's current format, which HUBGameModeController
         // sets from the game mode.
         if(DeckValidationUtils.ValidateDeck(deck.Value, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat, out pack))
         {
            allValidDecks.Add(deck.Value);
         }
      }
      // A second pass drops decks that are not valid for the current game mode.
      allValidDecks = ExtractValidDecks(allValidDecks);
      
      FilterDecksByName(allValidDecks, currentSearchString);

      // Counts are taken after the name search but before the category filter, so each toggle
      // shows how many searched decks fall in its own category, not in the active one.
      UpdateCategoryCounts(allValidDecks);

      FilterDecksByGroup(allValidDecks, activeFilterType);

      SortDeckForFilter(allValidDecks);
      return allValidDecks;
   }

   /// <summary>
   /// Runs the same pipeline without the name search or the count update; it is used to probe a
   /// category for EvaluateInitialSelectedDeck and EvaluateInitialSelectedCategory.
   /// </summary>
   private List<DeckInfo> GetSortedDeckListForCategory(DeckFilterType filterType)
   {
      InventoryService.deck.GetCachedCollections(ref decks);

      List<DeckInfo> allValidDecks = new List<DeckInfo>();
      foreach (var deck in decks)
      {
         DeckValidationService.DeckValidPackage pack;
         if (DeckValidationUtils.ValidateDeck(deck.Value, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat, out pack))
         {
            allValidDecks.Add(deck.Value);
         }
      }
      allValidDecks = ExtractValidDecks(allValidDecks);

      FilterDecksByGroup(allValidDecks, filterType);
      // The order here follows activeFilterType, not filterType.
      SortDeckForFilter(allValidDecks);
      return allValidDecks;
   }

   private bool DoesDeckPassGroupFilters(DeckInfo deck, DeckFilterType filterType)
   {
      switch (filterType)
      {
         case DeckFilterType.ALL:
            return true;
         case DeckFilterType.RECENT:
            // A deck counts as recent when its last-played time in the current game mode is
            // anything other than DateTime.MinValue.
            if (deck.GetLastPlayed(HUBGameModeController.gameMode) != DateTime.MinValue)
            {
               return true;
            }
            break;
         case DeckFilterType.FAVORITED:
            if (deck.IsStarred(HUBGameModeController.gameMode))
            {
               return true;
            }
            break;
      }

      // Filter types not listed reject every deck.
      return false;
   }

   private bool DoesDeckPassNameFilter(DeckInfo deck, string searchString)
   {
      // Case-insensitive substring test: the search "drag" matches a deck named "Red Dragon".
      return string.IsNullOrEmpty(searchString) || string.IsNullOrWhiteSpace(searchString)
            || deck.deckName.ToLower().Contains(searchString.ToLower());
   }

   public DeckInfo GetCurrentSelection()
   {
      return currentSelectedDeck;
   }

   /// <summary>
   /// Returns a new list holding, in their original order, the decks valid for the current game
   /// mode.
   /// </summary>
   List<DeckInfo> ExtractValidDecks(List<DeckInfo> decks)
   {
      List<DeckInfo> validDecks = new List<DeckInfo>();
      for (int index = 0; index < decks.Count; ++index)
      {
         if (decks[index].IsValid(HUBGameModeController.gameMode))
         {
            validDecks.Add(decks[index]);
         }
      }

      return validDecks;
   }

   public void OpenSettingsForSelectedDeck()
   {
      DeckInfo currentSelection = GetCurrentSelection();
      if (currentSelection != null)
      {
         SettingsSelected(currentSelection);
      }
   }

   private void FilterDecksByGroup(List<DeckInfo> decks, DeckFilterType filterType)
   {
      // Removes decks in place; stepping index back after RemoveAt re-examines the slot the next
      // deck shifted into. For [A,B,C] with A failing, A is removed at 0, index returns to 0, and
      // B is tested next.
      for (int index = 0; index < decks.Count(); ++index)
      {
         if (!DoesDeckPassGroupFilters(decks[index], filterType))
         {
            decks.RemoveAt(index);
            index--;
         }
      }
   }

   private void FilterDecksByName(List<DeckInfo> decks, string name)
   {
      // Uses the same in-place removal pattern as FilterDecksByGroup.
      for (int index = 0; index < decks.Count(); ++index)
      {
         if (DoesDeckPassNameFilter(decks[index], name) == false)
         {
            decks.RemoveAt(index);
            index--;
         }
      }
   }

   /// <summary>
   /// Also called internally with a null entry. selectionReporter receives the entry found by the
   /// highlight scan, or null when the deck is not listed.
   /// </summary>
   public void DeckSelected(DeckInfo selection, DeckSelectEntry deckSelectEntry)
   {
      currentSelectedDeck = selection;
      if (currentSelectedListEntry != null)
      {
         // The previous entry is cleared first, because the rescan below only touches entries that
         // are still in the active list.
         currentSelectedListEntry.UpdateSelectionIndicator(false);
      }
      SetHighlightForSelectedDeck(selection);
      currentSelectionDisplay.SetupForDeck(selection);
      if (selectionReporter != null)
      {
         selectionReporter.DeckSelected(selection, currentSelectedListEntry);
      }
   }

   private void SetHighlightForSelectedDeck(DeckInfo selection)
   {
      ToggleableDeckSelectEntry selectedListEntry = null;
      // Matching is by reference, so only the exact DeckInfo instance lights up. Each entry is
      // cast to ToggleableDeckSelectEntry, which throws for any other type. If several entries
      // hold the instance, the last one becomes current.
      foreach (var deckEntry in deckList.ActiveDeckEntries)
      {
         var currentListEntry = (ToggleableDeckSelectEntry) deckEntry;
         if (deckEntry.storedDeck == selection)
         {
            selectedListEntry = currentListEntry;
            currentListEntry.UpdateSelectionIndicator(true);
         }
         else
         {
            currentListEntry.UpdateSelectionIndicator(false);
         }
      }

      currentSelectedListEntry = selectedListEntry;
   }

   /// <summary>
   /// Every change to the search text rebuilds the list at once.
   /// </summary>
   public void FilterStringChanged(string nameFilter)
   {
      currentSearchString = nameFilter;
      UpdateDeckList();
   }

   public void FilterTypeChanged(DeckFilterType filterMode)
   {
      activeFilterType = filterMode;
      UpdateDeckList();
   }

   public void SettingsSelected(DeckInfo selection)
   {
      // Wraps the deck in a DataRowDeck for the preview grid.
      previewGrid.BeginPreview(new DataRowDeck(selection));
   }

   public void UpdateCategoryCounts(IEnumerable<DeckInfo> allValidDecks)
   {
      foreach (DeckListFilter filter in filterOptions)
      {
         // Every category is counted over the same list.
         filter.UpdateWithCount(GetCountForFilter(allValidDecks, filter.FilterType));
      }
   }

   public int GetCountForFilter(IEnumerable<DeckInfo> allValidDecks, DeckFilterType type)
   {
      // The counting rules mirror DoesDeckPassGroupFilters; any other type counts as 0.
      switch(type)
         {
            case DeckFilterType.ALL:
               return allValidDecks.Count();
            case DeckFilterType.RECENT:
               return allValidDecks.Count(deck => deck.GetLastPlayed(HUBGameModeController.gameMode) != DateTime.MinValue);
            case DeckFilterType.FAVORITED:
               return allValidDecks.Count(deck => deck.IsStarred(HUBGameModeController.gameMode));
            default:
               return 0;
         }
   }

   // Logic handled here limits global knowledge of deck structure and pegs views to one location
   private void SortDeckForFilter(List<DeckInfo> unsortedDecks)
   {
      // ALL uses the starred/name comparison for the current mode, FAVORITED sorts by name only
      // and RECENT by last-played time; any other type leaves the order unchanged.
      switch (activeFilterType)
      {
         case DeckFilterType.ALL:
            unsortedDecks.Sort(DeckInfo.DeckStarredNameComparison(HUBGameModeController.gameMode));
            break;
         case DeckFilterType.FAVORITED:
            unsortedDecks.Sort(DeckInfo.DeckNameComparison);
            break;
         case DeckFilterType.RECENT:
            unsortedDecks.Sort(DeckInfo.DeckLastPlayedComparison(HUBGameModeController.gameMode));
            break;
         default:
            break;
      }
   }

   public DeckSelectList GetDeckList()
   {
      return deckList;
   }

   public void FavoriteStatusModified(DeckInfo modifiedDeck, bool isFavorite)
   {

   }
}
