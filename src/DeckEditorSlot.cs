/*
 * Supports a deck editor screen. It packs card stacks into fixed-width rows for an
 * EnhancedScroller and plays a staggered reveal animation on the rows it shows. It also builds
 * card filter groups from CardFilterGroup data and keeps a settings page's reset button in step
 * with those groups. SetupScroller splits the stacks into ScrollerData rows and reloads the
 * scroller, which then pulls row counts, sizes and cell views back through the delegate methods.
 * Filter group parts configure their FilterSettingGroup, create one toggle per option and size
 * themselves once layout has run. ExpandableFilterSettingGroup animates between a collapsed and an
 * expanded height while it shifts the scroll content pivot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LANNOLIX.Localization;
using LANNOLIX.Coroutines;
using LANNOLIX.UI;
using static CardFiltersData;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Serves as the data delegate for the EnhancedScroller on the same object. Each scroller cell is
/// one row holding up to numColumns card stacks.
/// </summary>
[RequireComponent(typeof(EnhancedScroller))]
public class ScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Copied into each ScrollerData when rows are built, so a SetCellViewHeight call only affects
    /// rows built by a later SetupScroller.
    /// </summary>
    [SerializeField] public float cellViewHeight = 460;

    /// <summary>
    /// Rows handed to the scroller. SetupScroller creates the list before its first ReloadData, and
    /// the delegate methods index it directly.
    /// </summary>
    private List<ScrollerData> data;
    /// <summary>
    /// Fetched and wired lazily on the first SetupScroller that gets past the main-menu check, and
    /// null before then.
    /// </summary>
    private EnhancedScroller myScroller;
    /// <summary>
    /// Passed unchanged to every cell in GetCellView.
    /// </summary>
    public CardStubParts.QuantityDisplayMode countMode = CardStubParts.QuantityDisplayMode.DECK_COLLECTION;

    public CardThumbnailCellView cellViewPrefab;
    /// <summary>
    /// Hash of the bool animator parameter "Active", computed once and shared by all instances.
    /// </summary>
    private static int cardReveal = Animator.StringToHash("Active");

    /// <summary>
    /// Built once in Start so RevealCards does not allocate a new wait object on every yield.
    /// </summary>
    private WaitForSeconds cardRevealDelay;
    private static float cardRevealDelaySeconds = 0.01f;

    [SerializeField] private GameObject emptySearchResultMessage;

    /// <summary>
    /// Set by SetupScroller and cleared by Update once the reveal coroutine starts, so each setup
    /// triggers one reveal on a later frame.
    /// </summary>
    private bool needToReveal = false;

    /// <summary>
    /// Zero means the column count is not yet known. SetupScroller retries the calculation and
    /// builds no rows if the count is still not positive.
    /// </summary>
    private int numColumns = 0;
    [SerializeField] private CardDropTarget cardDropTarget;
    /// <summary>
    /// Stored by SetupScroller and forwarded to each cell in GetCellView.
    /// </summary>
    private Transform dragParent;
    private HUBEditDeckController deckController;

    public void Start()
    {
        cardRevealDelay = new WaitForSeconds(cardRevealDelaySeconds);

        // Skips the calculation when SetCardCellViewPrefab has already run before Start, so an
        // earlier prefab choice is kept.
        if (numColumns == 0)
        {
            SetCardCellViewPrefab(cellViewPrefab);
        }
    }

    public void Update()
    {
        // Starts the reveal here rather than in SetupScroller, so it runs on the frame after the
        // data is reloaded and the cell views exist.
        if (gameObject.activeSelf && needToReveal)
        { 
            StartCoroutine(RevealCards());
            needToReveal = false;
        }
    }

    public void SetCardCellViewPrefab(CardThumbnailCellView cardCellViewPrefab)
    {
        // The column count comes from the prefab's image slot count: a prefab with 3 images gives
        // 3 columns, and a null prefab falls back to 4.
        cellViewPrefab = cardCellViewPrefab;
        // This way we don't need to care what external loops look like, they just need to
        // be a multiple of the corresponding column count
        numColumns = cellViewPrefab ? cellViewPrefab.GetComponent<CardThumbnailCellView>().images.Count : 4;
    }

    public void SetCellViewHeight(float height)
    {
        cellViewHeight = height;
    }

    // Sets up scrolling
    public void SetupScroller(IEnumerable<ArchetypeDBCards> cardStacks, Transform dragParent = null, HUBEditDeckController deckController = null)
    {
        // These are stored before the early return below, so they are kept even when setup stops
        // there.
        this.dragParent = dragParent;
        this.deckController = deckController;

        // Exits before any scroller or data change when there is no current main-menu screen,
        // which leaves the previously built rows in place.
        if (!ManagerSingleton<RainierManager>.instance._mainMenuController || !ManagerSingleton<RainierManager>.instance._mainMenuController.navigation ||
            !ManagerSingleton<RainierManager>.instance._mainMenuController.navigation.currentScreen) return;

        // The first successful call fetches the scroller and registers this object as its delegate
        // and scroll callback. Later calls reuse that setup.
        if (!myScroller)
        {
            myScroller = GetComponent<EnhancedScroller>();
            myScroller.Delegate = this;
            myScroller.scrollerScrolled = new ScrollerScrolledDelegate( OnScrollerScrolled );
        }

        // The list is reused across calls and only cleared, so the scroller keeps referring to the
        // same list.
        if (data == null)
        {
            data = new List<ScrollerData>();
        }
        else
        {
            data.Clear();
        }

        // Get rid of any existing scrolled cards
        myScroller.ClearAll();
        // Reloads while the list is empty so the old cells disappear before the new rows are
        // counted.
        myScroller.ReloadData();

        // The column count is recalculated if it was never set. If it is still not positive, setup
        // stops with no rows and the empty-result message is left unchanged.
        if (numColumns <= 0)
        {
            SetCardCellViewPrefab(cellViewPrefab);
            if (numColumns <= 0)
                return;
        }

        // Rows are filled greedily in enumeration order. With 10 stacks and 4 columns the rows
        // hold 4, 4 and 2 stacks, giving 3 rows.
        ScrollerData currentRow = null;

        foreach (ArchetypeDBCards cardStack in cardStacks)
        {
            if (currentRow == null)
            {
                currentRow = new ScrollerData()
                {
                    cardStackData = new List<ArchetypeDBCards>(),
                    cellSize = cellViewHeight
                };
            }
            currentRow.cardStackData.Add(cardStack);
            // A row is committed as soon as it reaches numColumns, and the next stack starts a
            // fresh row.
            if (currentRow.cardStackData.Count == numColumns)
            {
                data.Add(currentRow);
                currentRow = null;
            }
        }

        // Adds the last partial row. With no input stacks, currentRow stays null and nothing is
        // added.
        if (currentRow != null)
        {
            data.Add(currentRow);
        }

        myScroller.ReloadData();
        // Asks Update to start RevealCards on a later frame, after the reloaded cells exist.
        needToReveal = true;

        if (emptySearchResultMessage != null)
        {
            // The message shows only when no rows were built, meaning the card stack sequence was
            // empty.
            emptySearchResultMessage.SetActive(data.Count == 0);
        }
    }

    private void OnScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollposition)
    {
    }

    /// <summary>
    /// Asks every CardThumbnailCellView currently under this object to redraw itself.
    /// </summary>
    public void RefreshAllOwnedCardsDisplay()
    {
        foreach (var cell in GetComponentsInChildren<CardThumbnailCellView>())
        {
            cell.RefreshCellView();
        }
    }

    /// <summary>
    /// Allows the scroller to update the values it uses for calculating the number of visible stacks.
    /// </summary>
    public void RefreshVisibleStacks()
    {
        // Does nothing until SetupScroller has fetched the scroller.
        if (myScroller)
        {
            myScroller.RefreshActiveCellViews();
        }
    }

    // Animates cards on reveal
    private IEnumerator RevealCards()
    {
        // Cells are collected once, so cells created while the coroutine runs are not animated by
        // this pass.
        CardThumbnailCellView[] cellViews = GetComponentsInChildren<CardThumbnailCellView>();

        // The first pass turns every animator off at once, so all cards start hidden before the
        // staggered pass turns them back on.
        foreach (var cell in cellViews)
        {
            foreach (var cardAnimator in cell.GetComponentsInChildren<Animator>())
            {
                if (cardAnimator)
                {
                    cardAnimator.SetBool(cardReveal, false);
                }
            }
        }

        // Each animator waits for its own delay before turning on, so the cards appear one after
        // another. Each step takes at least 0.01 s, and 12 animators take at least 0.12 s in
        // total.
        foreach (var cell in cellViews)
        {
            foreach (var cardAnimator in cell.GetComponentsInChildren<Animator>())
            {
                yield return cardRevealDelay;
                // Checked after the wait because an animator can be destroyed while the coroutine
                // is suspended.
                if (cardAnimator)
                {
                    cardAnimator.SetBool(cardReveal, true);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Tells the scroller how many rows exist, which is the row count from the last SetupScroller.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return data.Count;
    }

    /// <summary>
    /// Each row reports the cellViewHeight that was captured when the row was built.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return data[dataIndex].cellSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller supplies a cell view from cellViewPrefab. The cast yields null if that view
        // is not a CardThumbnailCellView, and the null is then returned as is.
        var cellView = scroller.GetCellView(cellViewPrefab) as CardThumbnailCellView;

        if (cellView)
        {
            ScrollerData tableViewData = data[dataIndex];
            // Hands the cell its row's stacks along with the drag parent, drop target, deck
            // controller and count mode stored on this controller.
            cellView.SetData(tableViewData, dragParent, cardDropTarget, deckController, countMode);
        }

        return cellView;
    }

    /// <summary>
    /// Forwards the callback to the drop target as is.
    /// </summary>
    public void SetFtueDrop(UnityEngine.Events.UnityAction ftueDrop) {
     cardDropTarget.SetFtueDrop(ftueDrop);
    }
    
    //Get cell view button for FTUE
    public void GetCardButton(int index, string id, Action<CardStubParts> getCardAction) {
        // Maps a card position to a row, treating positions as starting at 1. With 4 columns,
        // positions 1–4 give row 0 and position 5 gives ceil(1.25) − 1 = 1.
        int dataId =  Mathf.CeilToInt((float) index / numColumns) - 1;
        //scroll to appropriate index of card then call getCardAction
        myScroller.JumpToDataIndex(dataId, scrollerOffset: Single.Epsilon, 
        cellOffset: Single.Epsilon, useSpacing: false, tweenType: EnhancedScroller.TweenType.linear, tweenTime: 0.25f, 
        jumpComplete: () =>
        {
            // After the jump tween completes, the card lookup runs on the shared AnywhereCoroutine
            // runner rather than on this behaviour.
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitForCards(id, getCardAction));
        });
    }

    private IEnumerator WaitForCards(string id, Action<CardStubParts> getCardAction)
    {
        myScroller.StopBounce();
        // Waits one frame so the scroller has rebuilt its cell views at the new position before
        // they are searched.
        yield return null; //wait one frame to recreate cell views
        getCardAction(GetCardButton(id));
    }

    //find appropriate button using id and return to FTUE
    private CardStubParts GetCardButton(string id) {
        // Searches only the cells the scroller currently shows. It returns the first image whose
        // cardId matches case-insensitively, or null if the card is not on screen.
        var activeCellViews = myScroller.ActiveCellViews;
        for (int i = 0; i < activeCellViews.Count; i++)
        {
            if (activeCellViews.data[i] is CardThumbnailCellView cardCell)
            {
                foreach (var image in cardCell.images)
                {
                    if (image.cardId.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        return image;
                    }
                } 
            }
        }
        return null;
    }
}

/// <summary>
/// One scroller row, made of up to numColumns card stacks plus the height that row reports to the
/// scroller.
/// </summary>
public class ScrollerData
{
    public List<ArchetypeDBCards> cardStackData;
    public float cellSize;
}

/// <summary>
/// Opens the shared modal drawer under the "deck_options" key with the option entries set in the
/// inspector.
/// </summary>
public class DeckEditorSettings : MonoBehaviour
{
	[SerializeField] private List<IconButtonModalOption.IconButtonSetupData> Entries = new List<IconButtonModalOption.IconButtonSetupData>();
	
	public void Open()
	{
		ManagerSingleton<RainierManager>.instance.genericModalDrawer.SetupModalDrawer("deck_options", null, Entries);
	}
}

#region Base Slot Classes
// Used to define Decks and Collections
public class DeckEditorSlot : MonoBehaviour 
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
#endregion

#region Slot Elements
/// <summary>
/// Its Start and Update bodies are empty.
/// </summary>
public class CardInCollectionSlot : DeckEditorSlot
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

/// <summary>
/// Its Start and Update bodies are empty.
/// </summary>
public class CardInDeckSlot : DeckEditorSlot
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
#endregion

/// <summary>
/// After the base toggle handling, the new value is passed to toggleAction, which the filter parts
/// point at their group's ToggleAllCardFilters.
/// </summary>
public class CardFilterSelectAllToggle : ImprovedToggle
{
    public UnityAction<bool> toggleAction;

    protected override void OnToggleChanged(bool newValue)
    {
        base.OnToggleChanged(newValue);
        toggleAction?.Invoke(newValue);
    }
}

/// <summary>
/// A toggle group that is shown only for its listed card categories and that reports every change
/// to its settings page.
/// </summary>
public class CardViewSettingsGroup : ImprovedToggleGroup
{
    [SerializeField]
    private CardCategory[] applicableCategories;
    [SerializeField]
    private CardViewSettingsPage parentPage;

    public bool IsRelevantToCategory(CardCategory category)
    {
        return applicableCategories.Contains(category);
    }

    public void SetVisibilityForCategory(CardCategory category)
    {
        gameObject.SetActive(IsRelevantToCategory(category));
    }

    // When child toggle is checked
    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // Reports every child toggle change, silent or not, so the page can re-evaluate its reset
        // button.
        parentPage.OnSettingGroupChanged(this);
    }

    public void SetParentPage(CardViewSettingsPage parent)
    {
        parentPage = parent;
    }

    public void SetApplicableCategories(CardCategory[] categories)
    {
        applicableCategories = categories;
    }
}

/// <summary>
/// Holds the setting groups for one page, filters them by the selected card category and drives the
/// reset button from their default state.
/// </summary>
public class CardViewSettingsPage : MonoBehaviour
{
    [SerializeField]
    protected List<CardViewSettingsGroup> SettingsGroups = new List<CardViewSettingsGroup>();
    [SerializeField]
    private Button resetButton;
    [SerializeField]
    protected GlobalCategorySelector cardCategorySelector;

    /// <summary>
    /// Subclasses can override this to hide the reset button. SetResetButtonVisibility reads it.
    /// </summary>
    protected virtual bool ShowResetButton => true;

    public virtual void Setup()
    {

    }

    public void ShowAppropriateGroups()
    {
        foreach (var settingsGroup in SettingsGroups)
        {
            if (settingsGroup)
            {
                // Shows or hides each group according to the category currently chosen in the
                // selector.
                settingsGroup.SetVisibilityForCategory(cardCategorySelector.CurrentVal);
            }
        }
    }

    /// <summary>
    /// Resets every group, including those hidden for the current category. ResetCategory resets
    /// only the relevant ones.
    /// </summary>
    public void ResetAll()
    {
        foreach (var settingsGroup in SettingsGroups)
        {
            settingsGroup.SetToDefault();
        }
    }

    public void ResetCategory()
    {
        foreach (var settingsGroup in GetAppropriateGroups())
        {
            settingsGroup.SetToDefault();
        }
    }

    public bool AreAllSettingsDefault()
    {
        // All over an empty sequence is true, so a category with no relevant groups counts as all
        // default and leaves the reset button non-interactable.
        return GetAppropriateGroups().All(
            (settingGroup) => {
                return settingGroup.IsDefault();
            }
            );
    }

    protected IEnumerable<CardViewSettingsGroup> GetAppropriateGroups()
    {
        return SettingsGroups.Where(
                (group) => {
                    // Skips destroyed or unassigned entries as well as groups that do not list the
                    // current category.
                    return group && group.IsRelevantToCategory(cardCategorySelector.CurrentVal);
                }
            );
    }

    public void OnSettingGroupChanged(CardViewSettingsGroup changedGroup)
    {
        // A non-default group is enough to enable reset at once. A group back at default needs a
        // full recheck, because other groups may still differ from their defaults.
        if (!changedGroup.IsDefault())
        {
            if (resetButton)
            {
                resetButton.interactable = true;
            }
        }
        else
        {
            SetResetButtonVisibility();
        }
    }

    public void SetResetButtonVisibility()
    {
        if (resetButton)
        {
            resetButton.gameObject.SetActive(ShowResetButton);
            // While the page is inactive, the button is made non-interactable without checking the
            // groups.
            if (!gameObject.activeSelf)
            {
                resetButton.interactable = false;
                return;
            }

            resetButton.interactable = !AreAllSettingsDefault();
        }
    }

}

/// <summary>
/// Base for the filter group builders. Both members throw unless a subclass overrides them.
/// </summary>
public class BaseFilterGroupParts : MonoBehaviour
{
    public virtual void Setup(CardFiltersData.CardFilterGroup cardFilterGroup, CardViewSettingsPage parentPage, ScrollRectNormalizedPositionHelper scrHelper)
    {
        throw new System.NotImplementedException("BaseFilterGroupParts must be inherited.");
    }

    public virtual FilterSettingGroup GetFilterSettingGroup()
    {
        throw new System.NotImplementedException("BaseFilterGroupParts must be inherited.");
    }
}

/// <summary>
/// Keeps the CardFilterOption that a toggle represents, so the option can be read back from the
/// component.
/// </summary>
public class CardFilterOptionDataHolder : MonoBehaviour
{
    [SerializeField] private CardFilterOption cardFilterOption;

    public void SetCardFilterOption(CardFilterOption option) 
    {
        this.cardFilterOption = option;
    }

    public CardFilterOption GetCardFilterOption() { return this.cardFilterOption; }
}

/// <summary>
/// Builds the energy filter group UI: it configures the sibling FilterSettingGroup, creates one
/// energy toggle per option and sizes the element from its grid.
/// </summary>
[RequireComponent(typeof(FilterSettingGroup))]
public class EnergyFilterGroupParts : BaseFilterGroupParts
{
    private FilterSettingGroup filterSettingGroup;

    [Header("Local References")]
    public LANNOLIX.Localization.LocText titleText;

    public Transform toggleOptionsParent;

    public RectTransform headerRect;

    public CardFilterSelectAllToggle selectAllToggle;

    [Header("Asset References")]
    public EnergyFilterToggleParts togglePrefab;
    
    /// <summary>
    /// Non-null while a height coroutine is pending, which stops a repeated Setup from starting a
    /// second one.
    /// </summary>
    private Coroutine setHeightCo;

    public override void Setup(CardFiltersData.CardFilterGroup cardFilterGroup, CardViewSettingsPage parentPage, ScrollRectNormalizedPositionHelper scrHelper)
    {
        // Setup does nothing for a null group or for any group type other than
        // SINGLE_GROUP_ENERGY.
        if(cardFilterGroup == null)
        {
            return;
        }

        // NOTE! This ui element for the filter grouping is specific to Energy! 
        if(cardFilterGroup.groupType != CardFiltersData.CardFilterGroup.CardFilterGroupType.SINGLE_GROUP_ENERGY)
        {
            return;
        }

        filterSettingGroup = GetComponent<FilterSettingGroup>();
        filterSettingGroup.SetParentPage(parentPage);
        // The group's category list is copied into an array, so later changes to the source list
        // do not reach the group.
        filterSettingGroup.SetApplicableCategories(cardFilterGroup.applicableCategories.ToArray());

        if (selectAllToggle)
        {
            // With unique selection the select-all toggle is hidden, though its action is still
            // wired.
            if (filterSettingGroup.UseUniqueSelection)
            {
                selectAllToggle.gameObject.SetActive(false);
            }
            selectAllToggle.toggleAction = filterSettingGroup.ToggleAllCardFilters;
        }

        if (titleText && cardFilterGroup.groupTitleId != null) 
        { 
            titleText.SetTextByID(cardFilterGroup.groupTitleId);
        } 

        if(togglePrefab && cardFilterGroup.filterGroupOptions != null) 
        {
            // All toggles are instantiated first, and each one is then bound to its option and
            // attached to the group's ImprovedToggleGroup in the same order.
            EnergyFilterToggleParts[] filterToggles = new EnergyFilterToggleParts[cardFilterGroup.filterGroupOptions.Length];
            for (int i = 0; i < cardFilterGroup.filterGroupOptions.Length; i++)
            {
                filterToggles[i] = Instantiate<EnergyFilterToggleParts>(togglePrefab, toggleOptionsParent);
            }

            ImprovedToggleGroup filterSettingGroupToggleGroup = filterSettingGroup.GetComponent<ImprovedToggleGroup>();
            for (int i = 0; i < cardFilterGroup.filterGroupOptions.Length; i++)
            {
                filterToggles[i].Setup(cardFilterGroup.filterGroupOptions[i], filterSettingGroupToggleGroup);
            }
        }

        // Set Height StuffZ
        LayoutGroup filterGroupLayout = toggleOptionsParent.GetComponent<LayoutGroup>();
        LayoutElement myLayoutElement = transform.GetComponent<LayoutElement>();
        // The height is sized after a frame when the toggle parent has a LayoutGroup and no sizing
        // is already pending. Otherwise the group disables its toggle parent's layout group
        // immediately.
        if (filterGroupLayout && setHeightCo == null)
        {
            // Resize whole UI element based off given grid layout size
            setHeightCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SetHeightAfterAFrame(filterGroupLayout, myLayoutElement));
        }
        else
        {
            filterSettingGroup.DisableLayoutGroupOnToggleParent();
        }
    }

    public override FilterSettingGroup GetFilterSettingGroup()
    {
        return filterSettingGroup;
    }

    /// <summary>
    /// WaitForEndOfFrame lets the layout system compute the grid's height before it is read.
    /// </summary>
    private IEnumerator SetHeightAfterAFrame(LayoutGroup gridLayout, LayoutElement layoutEle)
    {
        //set height based off grid layout + header's rect size
        yield return new WaitForEndOfFrame();

        // Without a header the height is the grid alone. For example, a 300-unit grid plus a
        // 60-unit header gives 360.
        float headerRectHeight = headerRect ? headerRect.rect.height : 0f;
        float totalHeight = gridLayout.GetComponent<RectTransform>().rect.height + headerRectHeight;
        // A LayoutElement gets the height as its minimum. Without one, the RectTransform's own
        // height is set instead.
        if (layoutEle)
        {
            layoutEle.minHeight = totalHeight;
        }
        else
        {
            (transform as RectTransform).SetSizeDeltaY(totalHeight);
        }

        // The grid layout is disabled once measured, which stops further automatic rearranging of
        // the toggles.
        gridLayout.enabled = false;

        // Cleared so a later Setup can size the element again.
        setHeightCo = null;
    }

}

/// <summary>
/// A single energy toggle that records its option, joins the group, shows the option's state and
/// loads the option's sprite.
/// </summary>
public class EnergyFilterToggleParts : CardFilterOptionDataHolder
{
    public ImprovedToggle improvedToggle;

    public Image energyImage;

    public void Setup(CardFilterOption optionData, ImprovedToggleGroup parentGroup)
    {
        this.SetCardFilterOption(optionData);

        if (improvedToggle)
        {
            // The toggle joins the group before its state is set, and the state is set silently so
            // no change notification fires during setup.
            improvedToggle.SetParentGroup(parentGroup);
            // Intentionally does the client-side level Setup of our toggle(green/cleared) before servers confirmation
            improvedToggle.SetState_Silent(optionData.GetOptionState());
        }

        if (energyImage)
        {
            // Loads the sprite from Resources at "Energy/Type/" plus the option id. A missing
            // asset leaves the sprite null.
            energyImage.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>("Energy/Type/" + optionData.optionId);
        }
    }
}

/// <summary>
/// Builds an expandable filter group of type SINGLE_GROUP and configures its default count,
/// selection rules and scroll helper before any toggles are created.
/// </summary>
[RequireComponent(typeof(ExpandableFilterSettingGroup))]
public class ExpandableFilterGroupParts : BaseFilterGroupParts
{
    private ExpandableFilterSettingGroup expandableFilterSettingGroup;

    [Header("Local References")]
    public LANNOLIX.Localization.LocText titleText;
    
    public Transform toggleOptionsParent;

    public RectTransform headerRect;

    public CardFilterSelectAllToggle selectAllToggle;

    [Header("Asset References")]
    public FilterToggleParts togglePrefab;
    
    private Coroutine setHeightCo;

    public override void Setup(CardFiltersData.CardFilterGroup cardFilterGroup, CardViewSettingsPage parentPage, ScrollRectNormalizedPositionHelper scrHelper)
    {
        if (cardFilterGroup == null)
        {
            return;
        }

        // NOTE! This ui element for the filter grouping is specific to Expandable Groups! 
        if (cardFilterGroup.groupType != CardFiltersData.CardFilterGroup.CardFilterGroupType.SINGLE_GROUP)
        {
            return;
        }

        // Setting these before the toggles exist means CalculateDefaultHeight below uses the new
        // default count.
        expandableFilterSettingGroup = GetComponent<ExpandableFilterSettingGroup>();
        expandableFilterSettingGroup.SetParentPage(parentPage);
        expandableFilterSettingGroup.SetScrollRectNormalizedPositionHelper(scrHelper);
        expandableFilterSettingGroup.SetApplicableCategories(cardFilterGroup.applicableCategories.ToArray());

        expandableFilterSettingGroup.SetNumDefaultOptions(cardFilterGroup.numShownDefault);
        expandableFilterSettingGroup.SetAllowNoneSelected(cardFilterGroup.allowNoneSelected);
        expandableFilterSettingGroup.SetUseUniqueSelection(cardFilterGroup.useUniqueSelection);

        if (selectAllToggle)
        {
            if (expandableFilterSettingGroup.UseUniqueSelection)
            {
                selectAllToggle.gameObject.SetActive(false);
            }
            selectAllToggle.toggleAction = expandableFilterSettingGroup.ToggleAllCardFilters;
        }

        if (titleText && cardFilterGroup.groupTitleId != null)
        {
            titleText.SetTextByID(cardFilterGroup.groupTitleId);
        }

        if (togglePrefab && cardFilterGroup.filterGroupOptions != null)
        {
            FilterToggleParts[] filterToggles = new FilterToggleParts[cardFilterGroup.filterGroupOptions.Length];
            for (int i = 0; i < cardFilterGroup.filterGroupOptions.Length; i++)
            {
                filterToggles[i] = Instantiate<FilterToggleParts>(togglePrefab, toggleOptionsParent);
            }

            ImprovedToggleGroup filterSettingGroupToggleGroup = expandableFilterSettingGroup.GetComponent<ImprovedToggleGroup>();
            for (int i = 0; i < cardFilterGroup.filterGroupOptions.Length; i++)
            {
                filterToggles[i].Setup(cardFilterGroup.filterGroupOptions[i], filterSettingGroupToggleGroup);
            }
        }
        // Recomputed after the toggles are instantiated, because both heights depend on the toggle
        // count and Awake ran before those toggles existed.
        expandableFilterSettingGroup.CalculateDefaultHeight();

        // Only in landscape is the element sized from its grid, and then only when both layout
        // components are present. Other aspect ratios disable the toggle parent's layout group.
        if (ManagerSingleton<GameManager>.instance && GameManager.IsLandscapeAspectRatio()) { 
            LayoutGroup filterGroupLayout = toggleOptionsParent.GetComponent<LayoutGroup>();
            LayoutElement myLayoutElement = transform.GetComponent<LayoutElement>();
            if (myLayoutElement && filterGroupLayout && setHeightCo == null)
            {
                //  Resize whole UI element based off given grid layout size
                setHeightCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SetHeightAfterAFrame(filterGroupLayout, myLayoutElement));
            }
        }
        else
        {
            expandableFilterSettingGroup.DisableLayoutGroupOnToggleParent();
        }
    }

    public override FilterSettingGroup GetFilterSettingGroup()
    {
        return expandableFilterSettingGroup;
    }

    /// <summary>
    /// The earlier check guarantees layoutEle is non-null here, so its minimum height is set
    /// directly to the grid height plus the header height.
    /// </summary>
    private IEnumerator SetHeightAfterAFrame(LayoutGroup gridLayout, LayoutElement layoutEle)
    {
        //set height based off grid layout + header's rect size
        yield return new WaitForEndOfFrame();

        float headerRectHeight = headerRect ? headerRect.rect.height : 0f;
        layoutEle.minHeight = gridLayout.GetComponent<RectTransform>().rect.height + headerRectHeight;
        gridLayout.enabled = false;

        setHeightCo = null;
    }

}

/// <summary>
/// A filter group that shows NumItemsShownByDefault toggles when collapsed and animates to its full
/// height when expanded.
/// </summary>
public class ExpandableFilterSettingGroup : FilterSettingGroup
{
    #region "References"
    /// <summary>
    /// The number of toggles visible while collapsed. It feeds into defaultHeight.
    /// </summary>
    [SerializeField]
    private int NumItemsShownByDefault = 1;
    [SerializeField]
    private LocText moreLessLabel;
    [SerializeField]
    private Transform expandArrow;
    [SerializeField]
    private AnimationCurve expansionCurve;
    [SerializeField]
    private RectTransform headerRect;
    [SerializeField]
    private RectTransform footerRect;
    [SerializeField]
    private float transitionDuration = .3f;
    [SerializeField]
    private ScrollRectNormalizedPositionHelper helper;
    #endregion

    private RectTransform myRect;
    private bool isExpanded = false;

    // tracking to ensure we don't start the change coroutines until the current one is finished
    private Coroutine motion;
    /// <summary>
    /// A non-null value means the matching animation is still running. ToggleExpandedState ignores
    /// input while either is set.
    /// </summary>
    private Coroutine rotation;

    /// <summary>
    /// Header plus footer plus NumItemsShownByDefault toggle heights.
    /// </summary>
    private float defaultHeight;
    /// <summary>
    /// Header plus footer plus one toggle height for every child toggle.
    /// </summary>
    private float expandedHeight;

    private void Awake()
    {
        CalculateDefaultHeight();
    }

    public void CalculateDefaultHeight()
    {
        myRect = (RectTransform)transform;

        float ownHeight = headerRect.sizeDelta.y;
        // Every toggle is assumed to share the first child's height, and the height is 0 when
        // there are no toggles.
        float toggleHeight = toggleParent.childCount > 0 ? ((RectTransform)toggleParent.GetChild(0)).sizeDelta.y : 0;
        float footerHeight = footerRect.sizeDelta.y;

        // With 2 shown by default, 40-unit toggles, a 60-unit header and a 30-unit footer, the
        // collapsed height is 170. With 6 toggles the expanded height is 6·40 + 90 = 330.
        defaultHeight = NumItemsShownByDefault * toggleHeight + ownHeight + footerHeight;
        expandedHeight = toggleParent.childCount * toggleHeight + ownHeight + footerHeight;

        // hide button if there aren't any hidden toggles
        if (toggleParent.childCount == NumItemsShownByDefault)
        {
            // The expand controls are hidden only when the child count equals
            // NumItemsShownByDefault exactly.
            moreLessLabel.gameObject.SetActive(false);
            expandArrow.gameObject.SetActive(false);
            GetComponent<Button>().interactable = false;
        }
        // The element always snaps to the collapsed height here.
        myRect.SetSizeDeltaY(defaultHeight);
    }

    /// <summary>
    /// Toggles the group's expanded state
    /// </summary>
    public void ToggleExpandedState()
    {
        // Input is ignored while either animation runs, so sizes, arrow and label cannot get out
        // of step.
        if (motion != null || rotation != null) return;

        if (myRect == null) myRect = (RectTransform)transform;

        // The current height is passed in so the animation continues from where the element
        // actually is.
        motion = StartCoroutine(isExpanded ? ChangeSize(expandedHeight, defaultHeight, myRect.sizeDelta.y) : ChangeSize(defaultHeight, expandedHeight, myRect.sizeDelta.y));
        if (rotation != null) StopCoroutine(rotation);
        rotation = StartCoroutine(isExpanded ? FlipArrow(180, 0, expandArrow.transform.localRotation.eulerAngles.z) : FlipArrow(0, 180, expandArrow.transform.localRotation.eulerAngles.z));
        // The label names the next available action: after expanding, it shows "filter_less".
        moreLessLabel.SetTextByID(isExpanded ? "filter_more" : "filter_less");
        isExpanded = !isExpanded;
    }

    /// <summary>
    /// Animate the expanding or collapsing of the group
    /// </summary>
    /// <param name="startSize">Float value representing the height of the group when we start the animation</param>
    /// <param name="endSize">Float value representing the height of the group when we end the animation</param>
    /// <returns></returns>
    private IEnumerator ChangeSize(float startSize, float endSize, float currSize)
    {
        // calculate the time left in the animation based on the size delta from where we started
        float remainingDuration = transitionDuration * Mathf.InverseLerp(endSize, startSize, currSize);
        // set the pivot to the place that we want to grow and shrink from
        SetPivotToKeepContentInViewport();
        // The run time is scaled by how far the element still has to go. With a 0.3 s transition,
        // 170→330 from 170 takes 0.3 s, and from 250 it takes 0.15 s.
        for (var t = 0f; t < remainingDuration; t += Time.smoothDeltaTime)
        {
            myRect.SetSizeDeltaY(Mathf.Lerp(currSize, endSize, expansionCurve.Evaluate(t / remainingDuration)));
            // The parent layout is marked for rebuild every frame so sibling groups move along
            // with the changing height.
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
            yield return null;
        }
        // The exact final height is set after the loop, because the last step of the loop may stop
        // short of it.
        myRect.SetSizeDeltaY(endSize);
        // reset the pivot at the end to prevent snapping of the hidden contents
        ResetPivotToTop();
        motion = null;
    }

    private IEnumerator FlipArrow(float startRotation, float endRotation, float currRotation)
    {
        // The same remaining-fraction rule applies to the arrow, turning it between 0 and 180
        // degrees about z.
        float remainingPercentage = Mathf.InverseLerp(endRotation, startRotation, currRotation);
        float remainingDuration = transitionDuration * remainingPercentage;

        Quaternion startQuat = Quaternion.Euler(0, 0, currRotation);
        Quaternion endQuat = Quaternion.Euler(0,0,endRotation);
        for (var t = 0f; t < remainingDuration; t += Time.smoothDeltaTime)
        {
            expandArrow.localRotation = Quaternion.Slerp(startQuat, endQuat, expansionCurve.Evaluate(t / remainingDuration));
            yield return null;
        }
        // The exact final rotation is set after the loop, and the cleared handle allows the next
        // toggle.
        expandArrow.localRotation = endQuat;
        rotation = null;
    }

    /// <summary>
    /// A buffer reused across calls so reading the corners does not allocate an array each time.
    /// </summary>
    Vector3[] worldCorners = new Vector3[4];
    /// <summary>
    /// Set the pivot from the top to a dynamic location depending on where the element is on screen
    /// This keeps the header visible when it is relevant in the view and prevents the content from "popping" due to the pivot change while hidden
    /// </summary>
    public void SetPivotToKeepContentInViewport()
    {
        myRect.GetWorldCorners(worldCorners);
        // Corner index 1 of GetWorldCorners is the top-left corner.
        Vector2 topLeftNormalizedPos = helper.NormalizedViewportPos(worldCorners[1]);

        // At viewport y ≤ 0.3 the pivot is the element's bottom, at ≥ 0.8 its top, and in between
        // it is interpolated. At 0.55 the pivot sits halfway between the two.
        const float MIN_PROXIMITY_TO_START_MOVING = .3f;
        const float MAX_PROXIMITY_TO_START_MOVING = .8f;

        // This code dynamically calculates the position of the pivot
        float top = helper.NormalizedContentPos(worldCorners[1]).y; // top
        float bottom = helper.NormalizedContentPos(worldCorners[0]).y; // bottom

        // The content pivot y is placed between the element's bottom and top content positions,
        // weighted by where its top-left corner sits in the viewport.
        helper.SetContentPivot(new Vector2(0.5f, Mathf.Lerp(bottom, top, Mathf.InverseLerp(MIN_PROXIMITY_TO_START_MOVING, MAX_PROXIMITY_TO_START_MOVING, topLeftNormalizedPos.y))));
    }

    /// <summary>
    /// Sets the pivot back to the top - this is useful because it allows the user to know that we 
    /// have finished rendering this element, and that it will appear from the top when expanded
    /// </summary>
    public void ResetPivotToTop()
    {
        // Puts the content pivot back at the top centre once an animation has finished.
        helper.SetContentPivot(new Vector2(0.5f, 1));
    }

    public void SetScrollRectNormalizedPositionHelper(ScrollRectNormalizedPositionHelper scrHelper)
    {
        helper = scrHelper;
    }

    /// <summary>
    /// Only stores the value. ExpandableFilterGroupParts calls CalculateDefaultHeight afterwards so
    /// the heights reflect it.
    /// </summary>
    public void SetNumDefaultOptions(int numShownByDefault)
    {
        NumItemsShownByDefault = numShownByDefault;
    }
}
