using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;

/// <summary>
/// Controller for the sorting/filtering overlay of the Hub, which allows the player to change sorting
/// methods, filtering settings, and collection set
/// </summary>
public class SortingFilterOverlay : MonoBehaviour
{
    [Header("External Component References")]

    /// <summary>
    /// Reference to the global format selector, used to select which page of sorting/filtering
    /// is shown.
    /// </summary>
    [SerializeField]
    private GlobalCategorySelector categorySelector;

    /// <summary>
    /// Is this overlay a Sorting settings page?
    /// </summary>
    private bool IsSortingPage => defaultPage is SortingSettingsPage;

    [Header("Internal Component References")]
    /// <summary>
    /// Display name for the currently selected category.
    /// </summary>
    [SerializeField]
    private LocText categoryNameDisplay;

    /// <summary>
    /// The background image to display when the mode is set to Expanded
    /// </summary>
    [SerializeField]
    [_Rainier.Scripts.Decorators.RequiredDecorator("Background When Expanded")]
    private GameObject expandedHeader;

    /// <summary>
    /// The background image to display when the mode is set to Standard
    /// </summary>
    [SerializeField]
    [_Rainier.Scripts.Decorators.RequiredDecorator("Background When Standard")]
    private GameObject standardHeader;

    /// <summary>
    /// ScrollRect for the filter dropdown menu.
    /// </summary>
    [SerializeField]
    private ScrollRect scroller;

    /// <summary>
    /// A collection of all the settings for a sorting menu!
    /// Any logic that runs when the sorting menu is toggled should also run when these sorting settings are toggled
    /// </summary>
    [SerializeField]
    private SortingSettingsPage sortingPage;

    /// <summary>
    /// A collection of all the settings for a filter menu!
    /// Any logic that runs when the filter menu is toggled should also run when these filter settings are toggled
    /// </summary>
    [SerializeField]
    private FilterSettingsPage filterPage;

    /// <summary>
    /// The default page this overlay should display in resting state
    /// </summary>
    [SerializeField]
    private CardViewSettingsPage defaultPage;

    /// <summary>
    /// The toggle for the Filter page.
    /// </summary>
    [SerializeField]
    private ImprovedToggle filterToggle;

    /// <summary>
    /// The toggle for the Sorting page.
    /// </summary>
    [SerializeField]
    private ImprovedToggle sortingToggle;

    /// <summary>
    /// The toggle group for capturing and processing toggle events.
    /// </summary>
    [SerializeField]
    private ImprovedToggleGroup toggleGroup;

    /// <summary>
    /// Setup the settings pages that need it
    /// </summary>
    public void Setup()
    {
        // Only the page that defaultPage points to gets set up here; the other page is set up
        // later when SetPage shows it.
        if (IsSortingPage && sortingPage)
        {
            sortingPage.Setup();
        }
        else
        {
            if (filterPage)
                filterPage.Setup();
        }
    }

    /// <summary>
    /// Convenience method for reverting back to all setting defaults for sorting settings
    /// </summary>
    public void SetDefaultSorting()
    {
        if(sortingPage)
            sortingPage.SetToDefaults();
    }

    /// <summary>
    /// Performs additional initialization required for overlay to work.
    /// </summary>
    public void Start()
    {
        // The callback is registered once, in Start, because OnEnable runs on every re-show.
        categorySelector.AddCategoryChangedCallback(SetPagesOnCategoryChanged);
    }

    /// <summary>
    /// Performs common operations when this overlay is reenabled, including reselecting the correct page.
    /// </summary>
    private void OnEnable()
    {
        Setup();
        UpdateCategoryNameDisplay();
        UpdateHeaderForMode(HUBGameModeController.gameMode);

        // The toggles are set silently so that the page switch is done just once, by SetPage
        // below, instead of through toggle events.
        bool isSortPage = defaultPage is SortingSettingsPage;

        if (sortingToggle)
        {
            sortingToggle.SetState_Silent(isSortPage);
        }

        if (filterToggle)
        {
            filterToggle.SetState_Silent(isSortPage == false);
        }

        SetPage(defaultPage);
    }

    private void UpdateHeaderForMode(MatchLogic.GameMode gameMode)
    {
        // Only the REFORGE mode uses the expanded header; every other mode shows the standard one.
        bool isExpanded = gameMode == MatchLogic.GameMode.REFORGE;
        standardHeader.SetActive(isExpanded == false);
        expandedHeader.SetActive(isExpanded);
    }

    /// <summary>
    /// Updates clear filter button
    /// </summary>
    private void OnDisable()
    {
        // Refreshes the clear-filter button when the overlay closes, so it matches whatever
        // filters were left on.
        if (filterPage)
            filterPage.UpdateCollectionClearFilterButtonVisibility();
    }

    /// <summary>
    /// Sets the display state I.E toggles between sorting and filter page
    /// </summary>
    /// <param name="page">The sorting or filter settings page to display.</param>
    private void SetPage(CardViewSettingsPage page)
    {
        // Hide the other page and its reset button
        if (page is SortingSettingsPage)
        {
            if (filterPage)
            {
                filterPage.gameObject.SetActive(false);
                // The page is deactivated before its reset button is updated, so that update sees
                // the page as hidden.
                filterPage.SetResetButtonVisibility();
            }
        }
        else
        {
            if (sortingPage)
            {
                sortingPage.gameObject.SetActive(false);
                sortingPage.SetResetButtonVisibility();
            }
        }

        // Show selected setting page
        page.gameObject.SetActive(true);
        // On portrait display, do initial show turnoff for all settings groups to preserve screen real estate
        if (page is FilterSettingsPage && !filterPage.LayoutHasBeenInitialized && !GameManager.IsLandscapeAspectRatio())
        {
            // In portrait, setup runs only until the first groups exist, to avoid redoing the
            // layout work.
            filterPage.Setup();
        }
        else if (GameManager.IsLandscapeAspectRatio() && page.isActiveAndEnabled)
        {
            // If this is a landscape display, regardless of layout initialization state we will need to run setup on the page to preserve screen real estate
            // This is not done on initial load on android in order to preserve performance
            page.Setup();
        }

        // Must come after Setup so that newly spawned groups are included.
        page.ShowAppropriateGroups();
        page.SetResetButtonVisibility();

        // Update scroll rect content to represent new page content
        scroller.content = page.transform as RectTransform;
        // A value of 1 scrolls the new page back to the top.
        scroller.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Update  category name display based on current selection
    /// </summary>
    private void UpdateCategoryNameDisplay()
    {
        if (categoryNameDisplay)
        {
            // A null or empty FilterName is replaced with an empty ID.
            categoryNameDisplay.SetTextByID(string.IsNullOrEmpty(categorySelector.CurrentSelectedTab.FilterName)? "" : categorySelector.CurrentSelectedTab.FilterName);
        }
    }

    /// <summary>
    /// Sets the pages of the overlay to the appropriate category
    /// </summary>
    /// <param name="cat">The new category.</param>
    public void SetPagesOnCategoryChanged(CardCategory cat)
    {
        UpdateCategoryNameDisplay();

        // Update configurable filter sub menus to current category
        bool wasFilterShown = filterPage && filterPage.gameObject.activeSelf;
        if (filterPage)
        {
            // Both pages are passed through SetPage so that each one refreshes for the new
            // category; the page that was shown before is set again last so it stays shown.
            SetPage(filterPage);
        }
        
        if (sortingPage)
        {
            SetPage(sortingPage);
        }

        if (wasFilterShown)
        {
            SetPage(filterPage);
        }
    }

    /// <summary>
    /// Triggered when the filter toggle is pressed. Sets the page we should be showing
    /// </summary>
    public void FilterWindowToggled()
    {
        SetPage(filterPage);
    }

    /// <summary>
    /// Triggered when the sorting toggle is pressed. Sets the page we should be showing
    /// </summary>
    public void SortingWindowToggled()
    {
        SetPage(sortingPage);
    }

    /// <summary>
    /// Sets the default page for this filter sorting, I.E whether or not to use sorting or filter page when redisplaying
    /// this overlay
    /// </summary>
    public void SetDefaultPage(CardViewSettingsPage page)
    {
        // This only takes effect the next time OnEnable runs; the page showing now is left as it
        // is.
        defaultPage = page;
    }
}
