using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a set of sub-pages parented to left, center and right holders so a drag can reveal the
/// neighbours, and keeps the tabs, marker and header in step with the current page.
/// </summary>
public class PageDragManager : MonoBehaviour
{
    public DragDetection dragDetection;

    [SerializeField] private bool isLooping = false;
    [SerializeField] private int defaultPage;
    [SerializeField] private ScrollRect tabScrollRect;
    [SerializeField] private PageDragTab[] tabSelections = null;

    [SerializeField] private RectTransform[] subPages = null;
    [SerializeField] private TabSelectionMarker selectionMarker;
    [SerializeField] private HeaderVisibilityOnScroll headerVisibilityController = null;

    [SerializeField] private ScrollRect[] scrollRects = null;

    #region Variable Exposure
    public bool isAnimating => selectionMarker.IsMarkerAnimating;
    
    // These are indicies into the subPages array for 
    // the previous and next pages
    private int _prevPage;
    private int _currentPage;
    private int _nextPage;
    
    public int prevPage
    {
        get { return _prevPage; }
        private set { _prevPage = value; }
    }
    public int currentPage {
        get { return _currentPage; }
        private set { _currentPage = value; }
    }
    public int nextPage {
        get { return _nextPage; }
        private set { _nextPage = value; }
    }
    public int pageCount {
        get { return subPages.Length; }
    }
    #endregion

    void Start ()
    {
        if (subPages != null && subPages.Length > 0)
        {
            // @Note: If using via interface, Initialize() will get called by that method.
            Initialize();
        }
    }

    public void Initialize(PageDragTab[] tabSelections, RectTransform[] subPages, ImprovedToggleGroup toggleGroup)
    {
        this.tabSelections = tabSelections;

        if (toggleGroup != null)
        {
            for (int i = 0; i < tabSelections.Length; i++)
            {
                tabSelections[i].SetParentGroup(toggleGroup);
            }
        }

        this.subPages = subPages;
        scrollRects = new ScrollRect[subPages.Length];
        for (int i = 0; i < subPages.Length; i++)
        {
            scrollRects[i] = subPages[i].GetComponentInChildren<ScrollRect>();
        }    

        Initialize();
    }

    public void Initialize()
    {
        // defaultPage is not range-checked; the tab display only snaps the marker when it lands
        // inside the tab array.
        currentPage = defaultPage;

        // Start positions are appended, not replaced, so calling Initialize a second time adds
        // entries after the first set and ReturnPage keeps reading the first set.
        foreach (RectTransform rect in subPages)
            subPageStartPos.Add(rect.anchoredPosition);

        InitializeCategoryTabDisplay();
        UpdateHeaverVisibility();
        SetSubPages();
    }

    public void SetSubPages()
    {
        if (isLooping) {
            // When looping, page 0's previous page is the last page and the last page's next page
            // is page 0.
            prevPage = currentPage <= 0 ? subPages.Length  - 1 : currentPage - 1;
            nextPage = currentPage == subPages.Length - 1 ? 0 : currentPage + 1;
        } else {
            // Without looping these can be -1 or subPages.Length; the parenting below checks both
            // bounds before using them.
            prevPage = currentPage - 1;
            nextPage = currentPage + 1;
        }

        // Return all pages to their start positions
        for (int i = 0; i < subPages.Length; i++)
        {
            // This condition holds for every index, so every page is returned first and then the
            // three visible ones are re-parented below.
            if (i != prevPage || i != nextPage || i != currentPage)
            {
                ReturnPage(i);
            }
        }

        // Set the current page parent
        SetPageParent(dragDetection.pageHolderCenter, currentPage);
        
        // Set the prev page parent if prev page isnt null
        if(prevPage >= 0)
        {
            SetPageParent(dragDetection.pageHolderLeft, prevPage);
        }
        
        // Set the next page parent if next page isnt null
        if(nextPage <= subPages.Length - 1) {
            SetPageParent(dragDetection.pageHolderRight, nextPage);
        }
    }
    
    /// <summary>
    /// Any positive direction becomes +1 and any negative one becomes -1, so one call moves at most
    /// one page.
    /// </summary>
    public void IncrementSubPage(int direction)
    {
        if(direction == 0)
            return;
        
        if (direction >= 1)
        {
            // Clean up any potentially conflicting valus
            direction = 1;
            
            // we are going right, so check if we are going past the end of our page array
            if (!isLooping && currentPage + direction >= subPages.Length)
            {
                // At an edge without looping, the drag is snapped back rather than moving to a
                // page that does not exist.
                dragDetection.ReturnToDefault();
                return;
            }
        }    
        else if (direction <= 1)
        {
            // Clean up any potentially conflicting valus
            direction = -1;

            // we are going left, so check if we are going past the start of our page array
            if(!isLooping && currentPage + direction < 0)
            {
                dragDetection.ReturnToDefault();
                return;
            }
        }   
        
        // Perform the increment
        SetCurrentPage(currentPage + direction);
    }

    /// <summary>
    /// The target page is placed in the holder on the side it comes from, so a jump of several
    /// pages animates like a single swipe.
    /// </summary>
    public void SetMainPage(int pageIdx)
    {
        if(pageIdx == currentPage)
            return;
        
        // wrapper for increment(prev or next) that takes the hacky numeral explicitly
        if(pageIdx > currentPage)
        {
            ReturnPage(nextPage);
            SetPageParent(dragDetection.pageHolderRight, pageIdx);

            SetCurrentPage(pageIdx);
            // The sign passed to SelectCategory is the opposite of the side the target page was
            // placed on.
            dragDetection.SelectCategory(-1);
        }
        else
        {
            ReturnPage(prevPage);
            SetPageParent(dragDetection.pageHolderLeft, pageIdx);

            SetCurrentPage(pageIdx);
            dragDetection.SelectCategory(+1);
        }

        // Close any main screen overlays that may be open.
        if(ManagerSingleton<RainierManager>.instance != null) {
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.CloseAllOverlays();
        }
    }

    public void ResetSelectionMarker()
    {
        selectionMarker.MoveMarkerToCurrentParent(0.5f);
    }

    /// <summary>
    /// Out-of-range indices wrap around: -1 becomes the last page and Length becomes 0, even when
    /// isLooping is false.
    /// </summary>
    private void SetCurrentPage (int pageIdx)
    {
        if(pageIdx == currentPage)
            return;

        // Clean up out of range values
        if (pageIdx < 0)
        {
            currentPage = subPages.Length - 1;
        }
        else if (pageIdx >= subPages.Length)
        {
            currentPage = 0;
        }
        else
        {
            currentPage = pageIdx;
        }
        
        for (int i = 0; i < tabSelections.Length; i++)
        {
            tabSelections[i].SetSilentToggle(i == currentPage);
        }

        UpdateHeaverVisibility();

        selectedNewCategory();
        
        // Close any open overlays
        ManagerSingleton<OverlayManager>.instance.CloseAllOverlays();
    }

    private void UpdateHeaverVisibility()
    {   
        // Pages without an entry in scrollRects leave the header following its previous scroller.
        if (headerVisibilityController != null && currentPage < scrollRects.Length)
        {
            headerVisibilityController.SetNewScroller(scrollRects[currentPage]);
        }
    }

    private void ReturnPage(int pageIdx)
    {
        subPages[pageIdx].SetParent(transform);
        subPages[pageIdx].anchoredPosition = subPageStartPos[pageIdx];
    }

    // change the page's parent to place it where we want it to go
    private void SetPageParent(RectTransform parent, int pageIdx)
    {
        subPages[pageIdx].SetParent(parent);
        subPages[pageIdx].anchoredPosition = Vector3.zero;
    }

    private void selectedNewCategory()
    {
        // This function represents change in screen numeral to categories. It animates the marker sliding across the screen.
        selectionMarker.MoveMarkerToTarget(tabSelections[currentPage]);
    }

    private void InitializeCategoryTabDisplay()
    {
        for (int i = 0; i < tabSelections.Length; i++)
        {
            tabSelections[i].SetSilentToggle(i == currentPage);
        }

        if (currentPage >= 0 && currentPage < tabSelections.Length)
        {
            selectionMarker.SnapMarkerToTarget(tabSelections[currentPage]);
            // Scrolls the tab strip to match the page. For example, page 2 of 5 tabs gives 2 / 4 =
            // 0.5. With a single tab this divides by zero.
            tabScrollRect.horizontalNormalizedPosition = currentPage / (tabSelections.Length - 1f);
        }

        // The handler is added every time Initialize runs, so calling it twice subscribes twice.
        dragDetection.OnDragChange += SelectionMarkerFeedback;
    }

    void SelectionMarkerFeedback(float newVal)
    {
        // The marker is nudged opposite to the drag at one tenth of its size; for example, a drag
        // of 200 moves it to -20.
        if(newVal != 0)
        {
            selectionMarker.SetAnchoredPosX(-newVal * 0.1f);
        }
    }

    public GameObject GetCurrentScreen()
    {
        if (subPages == null)
        {
            return null;
        }

        if (currentPage >= 0 && currentPage < subPages.Length)
        {
            if (subPages[currentPage])
            {
                return subPages[currentPage].gameObject;
            }
            else
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Indexed by page, and filled in subPages order by Initialize.
    /// </summary>
    List<Vector3> subPageStartPos = new List<Vector3>();
}
