/*
 * Base class for shop sub-screens. Initialize stores the page data and the shop controller. The
 * class either instantiates collection views or initializes existing ones, tinting them with the
 * page colour, and it manages their graphics around activation. LoadContent shows a popup overlay,
 * loads each collection's graphics one per frame, hides the overlay, enables scrolling and forces
 * the chosen components to redraw. UnloadContent releases those graphics and disables scrolling.
 * Subclasses supply the collection list and may block activation or navigation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public abstract class ShopPageSubScreen : HUBSubScreen
{
    public ShopPageData data { get; protected set; }

    ScrollRect _scrollRect;
    /// <summary>
    /// Set once a search finds no ScrollRect, so later reads return null without searching again.
    /// </summary>
    bool missingScroll;
    public ScrollRect scrollRect
    {
        get
        {
            if (!missingScroll)
            {
                if (_scrollRect == null)
                {
                    _scrollRect = GetComponentInChildren<ScrollRect>(); // We need to be able to do this even if the base is already active

                    if (_scrollRect == null)
                    {
                        missingScroll = true;
                    }
                }
            }

            return _scrollRect;
        }
    }

#pragma warning disable // Inspector-assigned
    [Header("References")]
    [SerializeField]
    RectTransform collectionHolder;
    [FormerlySerializedAs("forceRedraw")]
    [SerializeField]
    MonoBehaviour[] componentsToForceRedraw;
#pragma warning restore

    HUBShopScreenController shopController;
    protected abstract ShopProductCollection[] allCollections { get; }

    public virtual void Initialize(HUBShopScreenController controller, ShopPageData data)
    {
        Initialize(controller);

        // Sets data and shopController, which CreateCollection needs for the colour and the
        // templates; collections cannot be built before this call.
        this.data = data;
        shopController = controller;
    }

    /// <summary>
    /// Wraps loose product displays into grid-mode collection data and builds a view from it.
    /// Returns null when there are no displays.
    /// </summary>
    protected virtual ShopProductCollection CreateCollection(string friendlyName, string titleLocId, LANNOLIX.UI.ServerData.Products.ProductDisplay[] productDisplays)
    {
        var collectionData = new ShopProductCollectionData();
        collectionData.friendlyName = friendlyName;
        collectionData.visualMode = ShopProductCollectionData.ShopCollectionVisualMode.Grid;
        collectionData.productDisplays = productDisplays;
        collectionData.titleLocID = titleLocId;

        return CreateCollection(collectionData);
    }

    protected void CreateCollection(ShopProductCollection collection, ShopProductCollectionData collectionData)
    {
        // Reuses a view that already exists instead of instantiating one, tinting it with the
        // current page colour.
        collection.Initialize(data.color, collectionData, "");
    }

    protected ShopProductCollection CreateCollection(ShopProductCollectionData collectionData)
    {
        // A missing or empty display list produces no view, and callers get null.
        if (collectionData.productDisplays == null || collectionData.productDisplays.Length == 0)
        {
            return null;
        }

        // Grid is the fallback for any visual mode not listed below.
        var prefab = shopController.builder.collectionTemplate_Grid;
        switch (collectionData.visualMode)
        {
            case ShopProductCollectionData.ShopCollectionVisualMode.Banner:
                prefab = shopController.builder.collectionTemplate_Banner;
                break;

            case ShopProductCollectionData.ShopCollectionVisualMode.Grid:
                prefab = shopController.builder.collectionTemplate_Grid;
                break;

            case ShopProductCollectionData.ShopCollectionVisualMode.Grid_BottomFeature:
                prefab = shopController.builder.collectionTemplate_GridBottomFeature;
                break;

            case ShopProductCollectionData.ShopCollectionVisualMode.Vertical:
                prefab = shopController.builder.collectionTemplate_Vertical;
                break;
        }

        // Created under collectionHolder. The template must be a ShopProductCollection, because
        // the 'as' cast gives null otherwise.
        var collection = GameObject.Instantiate(prefab, collectionHolder) as ShopProductCollection;
        collection.Initialize(data.color, collectionData, "");
        return collection;
    }

    public virtual bool CanActivate()
    {
        return true;
    }

    public virtual bool CanNavigateAway(MainMenuNavigation navigation, Action defaultAction)
    {
        // By default navigation is allowed and defaultAction is not called.
        return true;
    }

    /// <summary>
    /// Rebuilds the collection holder layout and forces the configured components to redraw.
    /// </summary>
    public void ResizeCollectionHolder()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(collectionHolder);

        ForceRedraw();
    }

    /// <summary>
    /// Turning each component off and on runs its OnDisable and OnEnable, which makes it redraw.
    /// Disabled or destroyed entries are skipped so they stay as they are.
    /// </summary>
    void ForceRedraw()
    {
        if (componentsToForceRedraw == null)
        {
            return;
        }

        foreach (var component in componentsToForceRedraw)
        {
            if (component == null || !component.enabled)
            {
                continue;
            }

            component.enabled = false;
            component.enabled = true;
        }
    }

    public virtual IEnumerator LoadContent()
    {
        // A page with no collection list skips the overlay and leaves the scroll state unchanged.
        if (allCollections == null)
        {
            yield break;
        }

        // Show loading screen until resources are brought in
        OverlayManager.instance.popupOverlay.Activate();
        // Waits one frame so the overlay can appear before loading begins.
        yield return null;

        // Graphics load for one collection per frame.
        for (int i = 0; i < allCollections.Length; i++)
        {
            allCollections[i].LoadProductGraphics();
            yield return null;
        }

        yield return null;

        // Hide loading screen
        OverlayManager.instance.popupOverlay.Deactivate();

        ActivateScroll(true);


        ForceRedraw();
    }

    public virtual IEnumerator UnloadContent()
    {
        if (allCollections == null)
        {
            yield break;
        }

        // Unloads everything within a single frame, without showing the overlay.
        for (int i = 0; i < allCollections.Length; i++)
        {
            allCollections[i].UnloadProductGraphics();
        }

        ActivateScroll(false);
    }

    private void ActivateScroll(bool active)
    {
        // Does nothing when the screen has no ScrollRect child.
        if (scrollRect != null)
        {
            scrollRect.enabled = active;
        }
    }
}
