/*
 * Shows a card grid whose categories arrive already grouped, one tab per group, instead of being
 * filtered here. Setup registers OnCategorySelected with the category selector, builds the tabs
 * from the setup data, binds them to the toggle group and marks the default tab, then forwards the
 * same setup data to the inner CardGridUIModalOption. Once the drawer is open, PostOpenSetup
 * resets to the default tab with the callback invoked, so the grid fills through the same
 * OnCategorySelected path a tab click takes. Cleanup unregisters the callback and destroys the
 * spawned tabs.
 */
using RainierCompendium;
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using UnityEngine;

public class PreFilteredCardGridModalOption : ModalDrawerOption
{
    public class PreFilteredCardGridSetupData : CardGridUIModalOption.CardGridUISetupData
    {
        public IReadOnlyList<CardRevealGridMenu.RevealGroupInfo> FilterGroups;
        

        public PreFilteredCardGridSetupData(IReadOnlyList<CardRevealGridMenu.RevealGroupInfo> preFilteredGroups,
                                            int defaultGroup,
                                            Action< CardUI> onCardClick,
                                            Action< CardGroupTabInfo> onCategoryChange)
            : base(null, onCardClick)
        {                      
            // An index outside the group list, such as -1 or a value equal to Count, leaves the
            // initial grid with no card IDs instead of throwing; otherwise the grid starts with
            // that group's card IDs.
            if(defaultGroup < 0 || defaultGroup >= preFilteredGroups.Count)
            {
                cardIds = new string[0];
            }
            else
            {
                cardIds = preFilteredGroups[defaultGroup].cardSourceIDs;
            }

            FilterGroups = preFilteredGroups;
            CategoryChangedCallback = onCategoryChange;
            DefaultGroup = defaultGroup;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.PreFilteredCardGrid;
        }

        /// <summary>
        /// Built lazily on each enumeration; each tab gets its label and a CardGroupTabInfo holding
        /// its position in FilterGroups, its player and its card IDs, so tab indexes match group
        /// indexes.
        /// </summary>
        public IEnumerable<(string, CardGroupTabInfo)> TabInitializerData
        {
            get
            {
                int index = 0;
                foreach (var group in FilterGroups)
                {
                    yield return (group.label, new CardGroupTabInfo(index, group.player, group.cardSourceIDs));
                    ++index;
                }
            }
        }

        public Action< CardGroupTabInfo> CategoryChangedCallback { get; }
        public int DefaultGroup { get; }
    }

    [SerializeField] private CardGroupCategorySelector categorySelector;
    [SerializeField] private CardGridUIModalOption cardGrid;
    [SerializeField] private ImprovedToggleGroup toggleGroup;
    [SerializeField] private TabSelectionMarker selectionMarker;

    private PreFilteredCardGridSetupData currentSetup;
    private ModalElementContainer parentContainer;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        parentContainer = parentDrawer;

        base.Setup(parentDrawer, setupData);

        categorySelector.AddCategoryChangedCallback(OnCategorySelected);

        if(setupData is PreFilteredCardGridSetupData details)
        {
            currentSetup = details;

            categorySelector.AddTabs(details.TabInitializerData);
            categorySelector.AssignToggleGroupToTabs(toggleGroup);
            categorySelector.OverwriteDefaultTab(currentSetup.DefaultGroup);
        }

        // Runs even when the setup data is not the pre-filtered type; the inner grid receives the
        // whole object because the pre-filtered data derives from CardGridUISetupData.
        cardGrid.Setup(parentDrawer, setupData);
    }

    /// <summary>
    /// Relies on Setup having already set the default tab index on the category selector.
    /// </summary>
    public override void PostOpenSetup()
    {
        base.PostOpenSetup();

        EnableDefaultToggle(true);
    }

    public void EnableDefaultToggle(bool invokeToggleCallback)
    {
        categorySelector.ResetToDefault(invokeToggleCallback);
    }

    public void SetGroupToggleInteractibility(bool isInteractible)
    {
        toggleGroup.SetGroupInteractability(isInteractible);
    }

    public IEnumerable<CardUI> GetShownCards()
    {
        return cardGrid.GetShownUiCards();
    }

    /// <summary>
    /// Reads the player stored in the info of the currently selected tab.
    /// </summary>
    public PlayerID GetPlayerAssociationForCurrentlySelectedCategory()
    {
        return categorySelector.CurrentVal.WhichPlayer;
    }

    /// <summary>
    /// If a card inspection menu is on top it is closed first; then the grid is refilled with the
    /// group's cards, the selection marker moves to the chosen tab, and the caller's callback runs
    /// last.
    /// </summary>
    private void OnCategorySelected(CardGroupTabInfo selectionData)
    {
        if (MatchManager.instance &&
            MatchManager.instance.MenuNavigation.CurrentMenu is CardInspectionMenu)
        {
            MatchManager.instance.MenuNavigation.GoBack();
        }

        cardGrid.UpdateShownCards(selectionData.CardsInGroup);
        selectionMarker.MoveMarkerToTarget(categorySelector.GetGroupTabAtIndex(selectionData.TabIndex), 1f, null);
        currentSetup.CategoryChangedCallback?.Invoke(selectionData);
    }

    /// <summary>
    /// Removing the callback keeps a later Setup from registering it a second time, and destroying
    /// the spawned tabs keeps them from lingering into the next use.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        cardGrid.Cleanup();

        categorySelector.RemoveCategoryChangedCallback(OnCategorySelected);

        toggleGroup.ClearRegisteredToggles();
        selectionMarker.DetachMarker();
        categorySelector.DestroySpawnedTabs();
    }
}
