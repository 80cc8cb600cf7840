/*
 * Shows a list of decks by pooling DeckSelectEntry rows under one parent. Rows move between an
 * active list, kept in display order, and an unused list; the rows include any found at Initialize
 * and any instantiated later. AssignDeckListToEntries resizes the active pool to the deck count,
 * fills each row, and applies validation results for the current game mode. Row clicks are sent to
 * the listener set through SetSelectionListener. Initialize should run before the first
 * assignment, and the listener should be set before the create-deck button is built or any row is
 * clicked.
 */
using SharedSDKUtils;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class DeckSelectList : MonoBehaviour
{
    /// <summary>
    /// Returns the live pool list in display order, not a copy.
    /// </summary>
    public IEnumerable<DeckSelectEntry> ActiveDeckEntries
    {
        get
        {
            return activeOptions;
        }
    }

    private List<DeckSelectEntry> activeOptions = new List<DeckSelectEntry>();
    private List<DeckSelectEntry> unusedOptions = new List<DeckSelectEntry>();
    /// <summary>
    /// Shared empty list that ClearDeckList uses to shrink the pool to zero rows.
    /// </summary>
    private static readonly List<DeckInfo> emptyDeckList = new List<DeckInfo>();
    [SerializeField]
    private Transform deckOptionParent;
    [SerializeField]
    private DeckSelectEntry deckEntryPrefab;
    [FormerlySerializedAs("createDeckPrefab_L")]
    [SerializeField]
    private GameObject createDeckPrefab;
    [SerializeField]
    private RectTransform contentParent;
    [SerializeField]
    private GameObject emptyEntry;

    private Button createDeckButton;

    private IDeckSelectListener listener;
    /// <summary>
    /// Set only when the listener is a HUBDeckSelectController; otherwise it is null and rows get
    /// no controller for star changes.
    /// </summary>
    private HUBDeckSelectController deckSelectController;

    public void Initialize()
    {
        DeckSelectEntry[] deckEntries = deckOptionParent.GetComponentsInChildren<DeckSelectEntry>();
        unusedOptions.AddRange(deckEntries);
        foreach (DeckSelectEntry eachEntry in unusedOptions)
        {
            eachEntry.gameObject.SetActive(false);
        }
    }

    public DeckSelectEntry GetEntryForDeck(DeckInfo findDeck)
    {
        // Returns null when no active row holds the deck.
        return activeOptions.Find( (DeckSelectEntry option) => { return option.storedDeck == findDeck; } );
    }

    public void SetSelectionListener(IDeckSelectListener newListener)
    {
        listener = newListener;
        deckSelectController = newListener as HUBDeckSelectController;
    }

    public void AssignDeckListToEntries(List<DeckInfo> deckList, Dictionary<string, HUBDeckSelectController.DeckValidPackageAndTime> deckErrors = null)
    {
        int numActiveOptions = deckList.Count;
        // The resize also runs for an empty list so that the create-deck button still gets built.
        // When the counts already match, the existing rows are simply refilled.
        if(numActiveOptions != activeOptions.Count || numActiveOptions == 0)
        {
            CreateCorrectNumberOfOptions(numActiveOptions);
        }

        for(int i = 0; i < numActiveOptions; i++)
        {
            bool standardActive = HUBDeckSelectController.IsActiveDeckForMode(MatchLogic.GameMode.STANDARD_CONSTRUCTED, deckList[i]);
            bool expandedActive = HUBDeckSelectController.IsActiveDeckForMode(MatchLogic.GameMode.EXPANDED_CONSTRUCTED, deckList[i]);
            // Every row gets the current game mode, while the active highlight checks both
            // constructed modes separately.
            activeOptions[i].Setup(deckList[i], HUBGameModeController.gameMode, this, deckSelectController, standardActive, expandedActive);
            // Decks missing from deckErrors skip SetupCustomElement, so that row's invalid icon
            // and star keep whatever state they had.
            if (deckErrors != null && deckErrors.ContainsKey(deckList[i].id))
            {
                activeOptions[i].SetupCustomElement(deckList[i], HUBGameModeController.gameMode, deckErrors[deckList[i].id].GetPackageForMode(HUBGameModeController.gameMode));
            }
        }
        SetupUIForPopulatedDeckList(numActiveOptions);
    }

    /// <summary>
    /// Grows the active pool first from unused rows, then by instantiating the prefab. It shrinks
    /// the pool by moving rows from the front back to unused. Example: with 3 active rows, 1 unused
    /// row and 6 requested, one row is reused and two are instantiated.
    /// </summary>
    private void CreateCorrectNumberOfOptions(int numActiveOptions)
    {
        while (activeOptions.Count < numActiveOptions && unusedOptions.Count != 0)
        {
            unusedOptions[0].gameObject.SetActive(true);
            activeOptions.Add(unusedOptions[0]);
            unusedOptions.RemoveAt(0);
        }
        while (activeOptions.Count < numActiveOptions)
        {
            DeckSelectEntry extraInstance = Instantiate(deckEntryPrefab, deckOptionParent);
            // New instances start with their selection marker hidden.
            extraInstance.Deactivate();
            activeOptions.Add(extraInstance);
        }
        while (activeOptions.Count > numActiveOptions)
        {
            activeOptions[0].gameObject.SetActive(false);
            unusedOptions.Add(activeOptions[0]);
            activeOptions.RemoveAt(0);
        }

        // The create-deck button is built only once and placed first among the siblings. Its click
        // listener is added only if a controller is known at that moment.
        if (createDeckButton == null && createDeckPrefab != null)
        {
            GameObject newCreateDeckButton = GameObject.Instantiate(createDeckPrefab, deckOptionParent);
            newCreateDeckButton.SetActive(true);
            newCreateDeckButton.transform.SetSiblingIndex(0);
            createDeckButton = newCreateDeckButton.GetComponentInChildren<Button>();
            if(createDeckButton != null && deckSelectController != null)
            {
                createDeckButton.onClick.AddListener(() => { deckSelectController.CreateNewDeckButtonActions(); });
            }
        }

        // Rows from index 1 onward get sibling indexes from 1 onward. Row 0 is not moved, and
        // sibling index 0 is where the create-deck button was placed.
        for (int i = 1; i < numActiveOptions; i++)
        {
            activeOptions[i].transform.SetSiblingIndex(i);
        }

        // Remaining siblings are assigned to the deck options, sorting those to ensure correct order
        activeOptions.Sort((DeckSelectEntry a, DeckSelectEntry b) => {return a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());});
    }

    private void SetupUIForPopulatedDeckList(int deckCount)
    {
        if (emptyEntry != null)
        {
            // The empty-list placeholder shows only when there are no decks.
            emptyEntry.SetActive(deckCount == 0);
        }
    }

    /// <summary>
    /// These relays call the listener directly, so SetSelectionListener must have been called
    /// before any row reports.
    /// </summary>
    public void DeckSelectedInList(DeckInfo selection, DeckSelectEntry deckSelectEntry)
    {
        listener.DeckSelected(selection, deckSelectEntry);
    }

    public void SettingsSelectedInList(DeckInfo selection)
    {
        listener.SettingsSelected(selection);
    }

    public void FavoriteStatusModifiedInList(DeckInfo selection, bool isFavorite)
    {
        listener.FavoriteStatusModified(selection, isFavorite);
    }

    /// <summary>
    /// Runs the normal assignment with no decks. This returns every row to the unused pool and
    /// shows the empty placeholder.
    /// </summary>
    public void ClearDeckList()
    {
        AssignDeckListToEntries(emptyDeckList);
    }

    public RectTransform GetContentParent()
    {
        return contentParent;
    }
}
