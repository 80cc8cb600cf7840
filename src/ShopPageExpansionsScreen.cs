/*
 * One sub-screen serves every expansion page. Each Initialize call appends that page's data.
 * FinishLoadingExpansions then reverses the list, creates a selection per expansion, sets up the
 * series filter buttons and loads the first entry. Loading an expansion swaps the screen's data,
 * logos, header selection and the deck and booster views. Clicking a different expansion unloads
 * graphics, switches the expansion and reloads graphics in a coroutine on
 * AnywhereCoroutine.Instance; clicking the current expansion only toggles the expansion menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;
using static ShopPageExpansionData;

public class ShopPageExpansionsScreen : ShopPageSubScreen
{
    List<ShopPageExpansionData> expansionsData = new List<ShopPageExpansionData>();
    List<ExpansionSelection> expansionSelections = new List<ExpansionSelection>();
    /// <summary>
    /// Static and shared across instances. It is set from index 0 after the reversal, which is the
    /// page whose Initialize ran last, and stays null until FinishLoadingExpansions runs with data.
    /// </summary>
    public static string latestExpansionId { get; private set; }
    /// <summary>
    /// Starts at -1 so that the first LoadExpansion(0) call is never treated as a repeat.
    /// </summary>
    int currentExpansionI = -1;

#pragma warning disable // Inspector-assigned
    [SerializeField]
    ExpansionLogoLoader[] logoLoaders;
    [SerializeField]
    ExpandableSeriesSelector seriesSelector;
    [SerializeField]
    ExpansionMenuController expansionMenu;
    [SerializeField]
    DraggableDrawer expansionDrawer;
    [SerializeField]
    Button expansionDrawerButton;
    [SerializeField]
    ScrollRect scrollRect;
    [SerializeField]
    Transform expansionSelectionHolderSCVI;
    [SerializeField]
    Transform expansionSelectionHolderSWSH;
    [SerializeField]
    GameObject[] expansionDividers;
    [SerializeField]
    ExpansionSelection expansionSelection;

    [Header("Templates")]
    [SerializeField]
    ExpansionSelection expansionSelectionTemplate;

    [Header("Expansion Collections")]
    [SerializeField]
    ShopProductCollection decksCollection;
    [SerializeField]
    ShopProductCollection boosterCollection;
#pragma warning restore

    Coroutine refreshCo;
    Coroutine expansionCo;


    public ScrollRect ScrollRect => scrollRect;

    protected override ShopProductCollection[] allCollections
    {
        get
        {
            return new ShopProductCollection[] { decksCollection, boosterCollection };
        }
    }


    public override IEnumerator LoadContent()
    {
        yield return base.LoadContent();

        yield return RefreshExpansionData();
    }

    public override IEnumerator UnloadContent()
    {
        // Closes the expansion menu before the base class unloads graphics and disables scrolling.
        expansionMenu.Toggle(false);

        return base.UnloadContent();
    }

    public IEnumerator RefreshExpansionData()
    {
        // Refreshes the header selection first, then one list entry per frame to spread the work
        // out.
        expansionSelection.RefreshExpansionData();
        yield return null;

        foreach (var expansionSelection in expansionSelections)
        {
            expansionSelection.RefreshExpansionData();
            yield return null;
        }
    }


    public override void Initialize(HUBShopScreenController controller, ShopPageData data)
    {
        base.Initialize(controller, data);

        var expansionData = (ShopPageExpansionData)data;
        // Adds to the list rather than replacing it, so this must run once per expansion page
        // before FinishLoadingExpansions.
        expansionsData.Add(expansionData);
    }

    public void FinishLoadingExpansions()
    {
        if (expansionsData.Count == 0)
        {
            return;
        }

        // After reversing, the last-initialized expansion sits at index 0 and is the one loaded by
        // default. The indices handed to the selections follow this reversed order.
        expansionsData.Reverse();
        latestExpansionId = expansionsData[0].expansionId;

        Dictionary<CardSeries, ExpansionSelection> cardSeriesDict = new Dictionary<CardSeries, ExpansionSelection>();

        int i = 0;
        foreach (var expansionData in expansionsData)
        {
            // SV expansions go under the SV holder; every other series, including the older ones,
            // goes under the SWSH holder.
            var selectionHolder = expansionData.cardSeriesId == CardSeries.SV ? expansionSelectionHolderSCVI : expansionSelectionHolderSWSH;
            var selectionInst = Instantiate(expansionSelectionTemplate, selectionHolder);

            // The index lets OnClickExpansion map a click back to expansionsData.
            selectionInst.Initialize(i, expansionData, OnClickExpansion);

            expansionSelections.Add(selectionInst);

            if (selectionInst.seriesId != CardSeries.All)
            {
                // A later entry of the same series overwrites an earlier one, so each series keeps
                // the selection that comes last in the reversed list.
                cardSeriesDict[selectionInst.seriesId] = selectionInst;
            }

            i++;
        }


        var seriesSelectionsList = cardSeriesDict.Values.ToList();
        seriesSelectionsList.Reverse();
        seriesSelector.InitializeSeriesSelectionButtons(seriesSelectionsList, FilterItems);

        LoadExpansion(0);

        if (expansionDrawer)
        {
            expansionDrawer.Initialize(null);
        }
    }

    private void FilterItems(CardSeries seriesFilter)
    {
        // Dividers are shown only when the filter is All.
        ToggleDividers(seriesFilter == CardSeries.All);

        for (int i = 0; i < expansionSelections.Count; i++)
        {
            var expansionSelection = expansionSelections[i];
            // HasFlag requires every bit of seriesId to be present in the filter. With All (48),
            // an SWSH entry (16) stays visible and an SM entry (8) is hidden. An entry whose
            // seriesId is SERIES_INVALID shows only under a filter that also has every bit set.
            expansionSelection.gameObject.SetActive(seriesFilter.HasFlag(expansionSelection.seriesId));
        }
    }

    void ToggleDividers(bool show)
    {
        for (int i = 0; i < expansionDividers.Length; i++)
        {
            expansionDividers[i].SetActive(show);
        }
    }

    public void LoadExpansion(int i)
    {
        // Out-of-range indices, including any call made while the list is empty, do nothing.
        if (i < 0 || i >= expansionsData.Count)
        {
            return;
        }

        if (currentExpansionI == i)
        {
            return;
        }

        currentExpansionI = i;
        var expansionData = expansionsData[i];
        // Replaces the base data, so CreateCollection below tints the views with this expansion's
        // colour.
        data = expansionData;

        foreach (var logoLoader in logoLoaders)
        {
            logoLoader.Load(expansionData.expansionId, null);
        }

        // The header selection always gets index 0 and no click callback.
        expansionSelection.Initialize(0, expansionData, null);

        // Reinitializes the existing deck and booster views in place; their graphics load later,
        // in LoadContent.
        CreateCollection(decksCollection, expansionData.deckCollection);
        CreateCollection(boosterCollection, expansionData.boosterCollection);
    }

    public void OnClickExpansion(int expansionIndex)
    {
        if (currentExpansionI == expansionIndex)
        {
            // Don't need to bother reloading. 
            expansionMenu.ToggleExpansion();
            return;
        }

        // Cancels a switch still in progress, so only the latest click completes.
        if (expansionCo != null)
        {
            AnywhereCoroutine.Instance.StopCoroutine(expansionCo);
        }

        expansionCo = AnywhereCoroutine.Instance.StartCoroutine(LoadNewExpansion(expansionIndex));
    }

    IEnumerator LoadNewExpansion(int expansionIndex)
    {
        expansionMenu.Toggle(false);
        // Order matters: the old graphics are unloaded before the data changes, and LoadContent
        // then loads the new graphics and refreshes every selection.
        yield return UnloadContent();
        LoadExpansion(expansionIndex);
        yield return LoadContent();
    }


    public void OnClickGallery()
    {
        // Needs an expansion to have been loaded first, because currentExpansionI starts at -1.
        OverlayManager.instance.expansionGalleryOverlay.ActivateExpansion(expansionsData[currentExpansionI]);
    }


    public ShopProductController GetProduct(string id, ShopScreenButtonController.ShopScreenElement section)
    {
        switch (section)
        {
            case ShopScreenButtonController.ShopScreenElement.DecksProduct:
                return decksCollection.GetProduct(id);

            case ShopScreenButtonController.ShopScreenElement.BoosterProduct:
                return boosterCollection.GetProduct(id);

            default:
                return null;
        }
    }

    public ShopProductCollection GetCollection(FTUEShopProduct.ProductType productType)
    {
        switch (productType)
        {
            case FTUEShopProduct.ProductType.DecksProduct:
                return decksCollection;

            case FTUEShopProduct.ProductType.BoosterProduct:
                return boosterCollection;

            default:
                return null;
        }
    }

    public Button GetExpansionDrawerButton()
    {
        return expansionDrawerButton;
    }

    public ExpansionMenuController GetExpansionMenu()
    {
        return expansionMenu;
    }
  
    public Button GetExpansionButton(string id)
    {
        // Compares expansion IDs ignoring case, and returns null when no selection has that ID.
        var expansionSelection = expansionSelections.Find(expansion => expansion.expansionId.Equals(id, StringComparison.OrdinalIgnoreCase));
        if (expansionSelection == null)
        {
            return null;
        }

        return expansionSelection.GetExpansionButton();
    }
}
