/*
 * Builds the shop's paged screen from ShopDataManager.liveShopPages. Initialize must run first: it
 * caches the root canvas and a resize trigger, then starts LoadShopData. For each known page type,
 * LoadPageData creates a sub-screen and a tab. Pages, page rects and tabs are appended together,
 * so one index identifies a page across all three lists and in drag.currentPage. Switching pages
 * unloads the old page's content before loading the new one, and OnActivate and OnDeactivate
 * reload or unload the current page. The lookup methods route a product section to whichever of
 * the four typed screens owns it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LANNOLIX.Coroutines;
using LANNOLIX.Sequencer;
using System.Collections.Generic;
using System.Collections;
using LANNOLIX.Audio;

public class ShopBuilder : MonoBehaviour {

    [Header("Variables")]
    public float navTabMargins = 20f;

    [SerializeField] PageDragManager drag;
    [SerializeField] HUBShopScreenController controller;
    /// <summary>
    /// tabs and pageRects are appended together with shopSubScreens in CreatePageAndTab, so entry i
    /// in each refers to the same page. LoadShopData replaces these lists with new ones.
    /// </summary>
    List<PageDragTab> tabs = new List<PageDragTab>();
    List<RectTransform> pageRects = new List<RectTransform>();

 
    [Header("Tab Nav Bar")]
    [SerializeField] PageDragTab tabTemplate;
    [SerializeField] RectTransform tabHolder;
    [SerializeField] ImprovedToggleGroup toggleGroup;
   
    [Header("Sub Screens")]
    [SerializeField] RectTransform screenResizeReference;
    [SerializeField] ShopPageSubScreen genericSubScreenTemplate;
    [SerializeField] ShopPageFeaturedScreen featuredSubScreenTemplate;
    [SerializeField] ShopPageBundlesScreen bundleSubScreenTemplate;
    [SerializeField] ShopPageExpansionsScreen expansionsSubScreenTemplate;
    [SerializeField] ShopPageCurrencyScreen currencySubScreenTemplate;
    [SerializeField] ShopPageCodeCardScreen codeCardRedemptionScreenTemplate;
    [SerializeField] Transform subScreenHolder;
    /// <summary>
    /// This list stays null until LoadShopData runs, so SetMainPage, OnActivate and OnDeactivate
    /// need loading to have started.
    /// </summary>
    List<ShopPageSubScreen> shopSubScreens;

    [Header("Product Collections")]
    public ShopProductCollection collectionTemplate_Banner;
    public ShopProductCollection collectionTemplate_Grid;
    public ShopProductCollection collectionTemplate_GridBottomFeature;
    public ShopProductCollection collectionTemplate_Vertical;

    ShopData shopData;

    /// <summary>
    /// The x position for the next tab; CreateTab advances it and LoadShopData sizes the tab holder
    /// from it.
    /// </summary>
    private float nextTabX;
    private Canvas canvas;
    private RectResizeEventTrigger resizeEvent;

    /// <summary>
    /// The root canvas and the resize trigger are cached before loading starts, because
    /// LoadPageData fires the trigger after every page. If the reference has no trigger, one is
    /// added.
    /// </summary>
    public void Initialize()
    {
        canvas = gameObject.GetComponentInParent<Canvas>().rootCanvas;
        resizeEvent = screenResizeReference.GetComponent<RectResizeEventTrigger>();
        if (resizeEvent == null)
        {
            resizeEvent = screenResizeReference.gameObject.AddComponent<RectResizeEventTrigger>();
        }

        AnywhereCoroutine.Instance.Run(LoadShopData, true);
    }

    IEnumerator LoadShopData()
    {
        // Every collection is rebuilt from scratch so a reload starts from empty lists and the
        // first tab sits at the margin again.
        shopSubScreens = new List<ShopPageSubScreen>();
        tabs = new List<PageDragTab>();
        pageRects = new List<RectTransform>();

        nextTabX = navTabMargins;
        foreach (ShopPageData pageData in ShopDataManager.liveShopPages)
        {
            LoadPageData(pageData);
        }
        // Several "expansion" pages feed one screen, so it is finished only once all pages have
        // been read.
        expansionsScreen?.FinishLoadingExpansions();

        // The drag manager gets arrays with matching indices, so tab i selects page rect i.
        drag.Initialize(tabs.ToArray(), pageRects.ToArray(), toggleGroup);
        // Example: two 200-wide tabs with margin 20 move nextTabX from 20 to 240 to 460, and the
        // holder becomes 510 wide.
        tabHolder.SetSizeDeltaX(nextTabX + 50);
            

        yield return null; // Wait a tick so the page content can build up
        resizeEvent.OnRectTransformSizeChanged.Invoke(canvas.GetComponent<RectTransform>()); // Needed because we sometimes set the .anchoredPosition to one that is technically out of bounds

    }
    /// <summary>
    /// One reference per typed screen, used by GetProduct, GetCollection, GetScrollRectForScreen
    /// and ResizeCollectionHolder. Each stays null when the shop data has no page of that type.
    /// </summary>
    private ShopPageExpansionsScreen expansionsScreen;
    private ShopPageFeaturedScreen featuredScreen;
    private ShopPageCurrencyScreen currencyScreen;
    private ShopPageBundlesScreen bundlesScreen;
    /// <summary>
    /// Chooses the template by pageTypeKey. A key outside the five cases gets no page and no tab,
    /// yet the resize event still fires.
    /// </summary>
    void LoadPageData(ShopPageData pageData)
    {
        switch (pageData.pageTypeKey)
        {
            case "bundles":
                {
                    bundlesScreen = (ShopPageBundlesScreen)CreatePageAndTab(bundleSubScreenTemplate, pageData);
                    break;
                }
            case "redemption":
                {
                    // The redemption screen is not kept, so none of the lookup methods can reach
                    // it.
                    CreatePageAndTab(codeCardRedemptionScreenTemplate, pageData);
                    break;
                }
            case "currency":
                {
                    currencyScreen = (ShopPageCurrencyScreen)CreatePageAndTab(currencySubScreenTemplate, pageData);
                    break;
                }
            case "featured":
                {
                    featuredScreen = (ShopPageFeaturedScreen)CreatePageAndTab(featuredSubScreenTemplate, pageData);
                    break;
                }
            case "expansion":
                {
                    // Only the first "expansion" page creates a screen and a tab. Later ones
                    // re-initialize that same screen with their own data, so all expansion entries
                    // share one tab.
                    if (expansionsScreen == null)
                    {
                        expansionsScreen = (ShopPageExpansionsScreen)CreatePageAndTab(expansionsSubScreenTemplate, pageData);
                    } else
                    {
                        expansionsScreen.Initialize(controller, pageData);
                    }
                    break;
                }
            default: break;
        }

        resizeEvent.OnRectTransformSizeChanged.Invoke(canvas.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Returns null and adds nothing when the template or data is missing, or when CreatePage
    /// fails. A page is added to shopSubScreens and pageRects before its tab is made.
    /// </summary>
    ShopPageSubScreen CreatePageAndTab(ShopPageSubScreen pageTemplate, ShopPageData pageData)
    {
        if (pageTemplate == null || pageData == null)
        {
            return null;
        }

        ShopPageSubScreen newPage = CreatePage(pageTemplate, pageData);
        if (newPage == null)
        {
            return null;
        }
        shopSubScreens.Add(newPage);
        pageRects.Add(newPage.rectTransform);

        // The tab's index is the position of the page just added; the third page created gets
        // index 2.
        PageDragTab newTab = CreateTab(pageData, shopSubScreens.Count - 1);
        if (newTab == null)
        {
            return null;
        }
        tabs.Add(newTab);
        
        return newPage;
     }


    ShopPageSubScreen CreatePage(ShopPageSubScreen pageTemplate, ShopPageData pageData)
    {
        if (pageTemplate == null || pageData == null)
        {
            return null;
        }
        // The page is placed under subScreenHolder at a fixed offset from its parent.
        var newPage = GameObject.Instantiate(pageTemplate, subScreenHolder);
        newPage.transform.localPosition = new Vector3(3000, -4000, 0);

        // An exception derived from SystemException thrown by Initialize is swallowed, so the page
        // is still wired up and registered. Other exception types propagate out of the load.
        try { newPage.Initialize(controller, pageData); }
        catch (System.SystemException) { }

        ScrollRect scrollRect = newPage.scrollRect;
        if (scrollRect != null)
        {
            // The page's own scroll view is turned off while the page is being dragged
            // horizontally.
            drag.dragDetection.AddObjectToDisableOnDrag(scrollRect);
        }

        IDragDetectionListener dragDetection_listener = newPage.GetComponent<IDragDetectionListener>();
        if (dragDetection_listener != null)
        {
            // Each drag-detection event is forwarded to the page if it implements the listener
            // interface. OnDragChange is a plain C# event, so it is added with += and not through
            // AddListener.
            drag.dragDetection.BeginDragAction.AddListener(dragDetection_listener.OnBeginDrag);
            drag.dragDetection.EndDragAction.AddListener(dragDetection_listener.OnEndDrag);
            drag.dragDetection.DragLeftAction.AddListener(dragDetection_listener.OnDragLeftAction);
            drag.dragDetection.DragRightAction.AddListener(dragDetection_listener.OnDragRightAction);
            drag.dragDetection.TransitionComplete.AddListener(dragDetection_listener.OnTransitionComplete);
            drag.dragDetection.ReturnTransitionComplete.AddListener(dragDetection_listener.OnReturnTransitionComplete);
            drag.dragDetection.OnDragChange += dragDetection_listener.OnDragChange;
        }

        IPageDragManagerUser pageDragUser = newPage.GetComponent<IPageDragManagerUser>();
        if (pageDragUser != null)
        {
            // Pages that need to drive page changes themselves are handed the shared drag manager.
            pageDragUser.pageDragManager = drag;
        }


        return newPage;
    }

    /// <summary>
    /// Places the tab at nextTabX, sets its text and gives its toggle a new event whose handler
    /// carries this page index. It then moves nextTabX past the tab, plus the margin. Example: a
    /// 150-wide tab at x 20 puts the next tab at 190. Replacing onValueChanged drops any listeners
    /// that came with the template's toggle.
    /// </summary>
    PageDragTab CreateTab(ShopPageData pageData, int index)
    {
        PageDragTab tab = GameObject.Instantiate(tabTemplate, tabHolder);
        try
        {
            if (tab.rectTransform == null)
            {
                // Returns early with a tab that has no text and no handler. nextTabX does not
                // move, and SetActive below is skipped.
                return tab;
            }  

            tab.rectTransform.anchoredPosition = new Vector2(nextTabX, 0);
            tab.SetText(pageData.titleLocID);

            //doing this so we can call the switch functionality externally when we need to
            Toggle.ToggleEvent toggleEvent = new Toggle.ToggleEvent();
            toggleEvent.AddListener((bool isOn) => OnPageDragTabToggle(isOn, index, tab));
            tab.toggle.onValueChanged = toggleEvent;

            RefreshableListenerUtility.RefreshAttachedListeners(tab.toggle.gameObject);

            nextTabX += tab.rectTransform.rect.width + navTabMargins;
        }
        catch (System.SystemException)
        {
        }

        // Reached even when a step above threw, so a half-set-up tab is still shown and added to
        // tabs.
        tab.gameObject.SetActive(true);
        return tab;
    }

    /// <summary>
    /// Only a toggle turning on counts; turning off does nothing. The current screen may claim the
    /// press and call SetMainPage itself later through the callback. If it does, the switch is not
    /// made here.
    /// </summary>
    private void OnPageDragTabToggle(bool isOn, int index, PageDragTab sender)
    {
        if (isOn)
        {
            // Handle tab press
            bool setMainPage = true;
            GameObject currentScreen = drag.GetCurrentScreen();
            if (currentScreen)
            {
                IPageDragTabHandler currentScreenTabHandler = currentScreen.GetComponent<IPageDragTabHandler>();
                if (currentScreenTabHandler != null)
                {
                    // tabs[drag.currentPage] is the tab of the page being left, passed along with
                    // the tab that was pressed.
                    setMainPage = !currentScreenTabHandler.WillHandleTabPress(tabs[drag.currentPage], sender, () => SetMainPage(index));
                }
            }
            if (setMainPage)
            {
                SetMainPage(index);
            }
        }
    }

    /// <summary>
    /// The old screen is read before drag.SetMainPage changes currentPage. A sequence unloads the
    /// old content before loading the new. Selecting the current page again unloads it and reloads
    /// it. An index out of range still goes to the drag manager, but no content is loaded.
    /// </summary>
    public void SetMainPage(int index)
    {
        int oldPageIndex = drag.currentPage;
        ShopPageSubScreen oldScreen = null;
        if (oldPageIndex >= 0 && oldPageIndex < shopSubScreens.Count)
        {
            oldScreen = shopSubScreens[oldPageIndex];
        }
        drag.SetMainPage(index);

        if (index >= 0 && index < shopSubScreens.Count)
        {
            if (oldScreen != null)
            {
                CommandSequenceBuilder sequence = new CommandSequenceBuilder();
                sequence.ThenYield(oldScreen.UnloadContent);
                sequence.ThenYield(shopSubScreens[index].LoadContent);
                sequence.BuildAndRun();
            } else
            {
                // With no valid previous page, such as a currentPage of -1, the new page is just
                // loaded.
                AnywhereCoroutine.Instance.unmanaged.StartCoroutine(shopSubScreens[index].LoadContent());
            }
        }
    }


    public void OnActivate()
    {
        // A pending unload from OnDeactivate is stopped first, so it cannot unload the page that
        // is about to be reloaded.
        if (unloadCo != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(unloadCo);
            unloadCo = null;
        }
        SetMainPage(drag.currentPage);
    }

    /// <summary>
    /// Set only in OnDeactivate and cleared only in OnActivate, so a second OnDeactivate without an
    /// OnActivate in between starts no second unload.
    /// </summary>
    Coroutine unloadCo;
    public void OnDeactivate()
    {
        int oldPageIndex = drag.currentPage;
        // An out-of-range current page, or no screen there, means nothing is unloaded.
        if (oldPageIndex < 0 || oldPageIndex >= shopSubScreens.Count)
        {
            return;
        }
       
        ShopPageSubScreen oldScreen = shopSubScreens[oldPageIndex];
        if (oldScreen == null)
        {
            return;
        }

        if (unloadCo == null)
        {
            unloadCo = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(oldScreen.UnloadContent());
        }
    }

    /// <summary>
    /// Matches the tab's localization text ID without regard to case. It returns the first match,
    /// or null when no tab has that ID.
    /// </summary>
    public Toggle GetTabButton(string tabID)
    {
        foreach (var tab in tabs)
        {
            if (tab.GetLocTextID().Equals(tabID, System.StringComparison.OrdinalIgnoreCase))
            {
                return tab.toggle;
            }
        }
        return null;
    }

    /// <summary>
    /// Entry is refused when there is no current screen or it has no ShopPageSubScreen. CanExit
    /// below allows leaving in those same cases.
    /// </summary>
    public bool CanEnter()
    {
        GameObject screen = drag.GetCurrentScreen();
        if (screen)
        {
            ShopPageSubScreen subscreen = screen.GetComponent<ShopPageSubScreen>();
            if (subscreen)
            {
                return subscreen.CanActivate();
            }
        }
        return false;
    }

    public bool CanExit(MainMenuNavigation navigation, System.Action navigationAction)
    {
        GameObject screen = drag.GetCurrentScreen();
        if (screen)
        {
            ShopPageSubScreen subscreen = screen.GetComponent<ShopPageSubScreen>();
            if (subscreen)
            {
                return subscreen.CanNavigateAway(navigation, navigationAction);
            }
        }
        return true;
    }

    /// <summary>
    /// Routes a section to the screen that holds it: popular, latest and leaving to bundles; decks
    /// and boosters to expansions; challenge pass, featured and specials to featured; soft and hard
    /// currency to currency. It returns null when that screen was never created or the section is
    /// in none of these groups.
    /// </summary>
    public ShopProductController GetProduct(string id, ShopScreenButtonController.ShopScreenElement section)
    {
        switch (section)
        {
            case ShopScreenButtonController.ShopScreenElement.PopularProduct:
            case ShopScreenButtonController.ShopScreenElement.LatestProduct:
            case ShopScreenButtonController.ShopScreenElement.LeavingProduct:
                {
                    if (bundlesScreen != null) return bundlesScreen.GetProduct(id, section);
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.DecksProduct:
            case ShopScreenButtonController.ShopScreenElement.BoosterProduct:
                {
                    if (expansionsScreen != null) return expansionsScreen.GetProduct(id, section);
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.ChallengePassProduct:
            case ShopScreenButtonController.ShopScreenElement.FeaturedProduct:
            case ShopScreenButtonController.ShopScreenElement.SpecialsProduct:
                {
                    if (featuredScreen != null) return featuredScreen.GetProduct(id, section);
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.SoftCurrencyProduct:
            case ShopScreenButtonController.ShopScreenElement.HardCurrencyProduct:
                {
                    if (currencyScreen != null) return currencyScreen.GetProduct(id, section);
                    break;
                }
        }
        return null;
    }

    /// <summary>
    /// Uses the same section-to-screen mapping as GetProduct, keyed by the FTUE product type.
    /// </summary>
    public ShopProductCollection GetCollection(FTUEShopProduct.ProductType productType)
    {
        switch (productType)
        {
            case FTUEShopProduct.ProductType.PopularProduct:
            case FTUEShopProduct.ProductType.LatestProduct:
            case FTUEShopProduct.ProductType.LeavingProduct:
                {
                    if (bundlesScreen != null) return bundlesScreen.GetCollection(productType);
                    break;
                }
            case FTUEShopProduct.ProductType.DecksProduct:
            case FTUEShopProduct.ProductType.BoosterProduct:
                {
                    if (expansionsScreen != null) return expansionsScreen.GetCollection(productType);
                    break;
                }
            case FTUEShopProduct.ProductType.ChallengePassProduct:
            case FTUEShopProduct.ProductType.FeaturedProduct:
            case FTUEShopProduct.ProductType.SpecialsProduct:
                {
                    if (featuredScreen != null) return featuredScreen.GetCollection(productType);
                    break;
                }
            case FTUEShopProduct.ProductType.SoftCurrencyProduct:
            case FTUEShopProduct.ProductType.HardCurrencyProduct:
                {
                    if (currencyScreen != null) return currencyScreen.GetCollection(productType);
                    break;
                }
        }
        return null;
    }

    /// <summary>
    /// Returns the scroll view of the screen that GetProduct would use for this section, or null.
    /// </summary>
    public ScrollRect GetScrollRectForScreen(ShopScreenButtonController.ShopScreenElement section)
    {
        switch (section)
        {
            case ShopScreenButtonController.ShopScreenElement.PopularProduct:
            case ShopScreenButtonController.ShopScreenElement.LatestProduct:
            case ShopScreenButtonController.ShopScreenElement.LeavingProduct:
                {
                    if (bundlesScreen != null) return bundlesScreen.scrollRect;
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.DecksProduct:
            case ShopScreenButtonController.ShopScreenElement.BoosterProduct:
                {
                    if (expansionsScreen != null) return expansionsScreen.scrollRect;
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.ChallengePassProduct:
            case ShopScreenButtonController.ShopScreenElement.FeaturedProduct:
            case ShopScreenButtonController.ShopScreenElement.SpecialsProduct:
                {
                    if (featuredScreen != null) return featuredScreen.scrollRect;
                    break;
                }
            case ShopScreenButtonController.ShopScreenElement.SoftCurrencyProduct:
            case ShopScreenButtonController.ShopScreenElement.HardCurrencyProduct:
                {
                    if (currencyScreen != null) return currencyScreen.scrollRect;
                    break;
                }
        }
        return null;
    }
    public ShopPageExpansionsScreen GetExpansionScreen()
    {
        return expansionsScreen;
    }

    public Button GetExpansionDrawerButton()
    {
        if (expansionsScreen != null)
        {
            return expansionsScreen.GetExpansionDrawerButton();
        }
        return null;
    }

    public PageDragManager GetPageDragManager()
    {
        return drag;
    }

    /// <summary>
    /// Resizes the collection holder on the screen that owns this product type. Nothing happens
    /// when that screen is missing or has been destroyed, because the checks use Unity's object
    /// truth test.
    /// </summary>
    public void ResizeCollectionHolder(FTUEShopProduct.ProductType productType)
    {

        switch (productType)
        {
            case FTUEShopProduct.ProductType.PopularProduct:
            case FTUEShopProduct.ProductType.LatestProduct:
            case FTUEShopProduct.ProductType.LeavingProduct:
                {
                    if (bundlesScreen)
                    {
                        bundlesScreen.ResizeCollectionHolder();
                    }
                    break;
                }
            case FTUEShopProduct.ProductType.DecksProduct:
            case FTUEShopProduct.ProductType.BoosterProduct:
                {
                    if (expansionsScreen)
                    {
                        expansionsScreen.ResizeCollectionHolder();
                    }
                    break;
                }
            case FTUEShopProduct.ProductType.ChallengePassProduct:
            case FTUEShopProduct.ProductType.FeaturedProduct:
            case FTUEShopProduct.ProductType.SpecialsProduct:
                {
                    if (featuredScreen)
                    {
                        featuredScreen.ResizeCollectionHolder();
                    }
                    break;
                }
            case FTUEShopProduct.ProductType.SoftCurrencyProduct:
            case FTUEShopProduct.ProductType.HardCurrencyProduct:
                {
                    if (currencyScreen)
                    {
                        currencyScreen.ResizeCollectionHolder();
                    }
                    break;
                }
        }
    }
}
