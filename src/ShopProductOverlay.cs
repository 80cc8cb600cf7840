/*
 * Shows the contents of one shop item set as summary slots and runs the purchase of that set. The
 * display passed to Activate drives OnActivate, which rebuilds the slots from the
 * ItemSetDatabaseManager's item set and subscribes to in-app purchase events that Deactivate
 * removes again. OnClickPurchase picks either the event-driven store purchase, guarded by a
 * ten-second fulfillment timeout coroutine, or an awaited Commerce.PurchaseAsync call. Both
 * successful paths end in HandlePurchaseComplete, which plays a currency or item-granting
 * presentation and then refreshes inventory, collection and decks. The purchasing flag, shared by
 * every handler, blocks a second request while one is pending.
 */
using DataTypes = SharedLogicUtils.source.DataTypes;
using SharedLogicUtils;
using RainierClientSDK.source.Commerce;
using CardDatabase.DataAccess;
using LANNOLIX.UI.Parser;
using LANNOLIX.UI.ServerData.Products;
using LANNOLIX.UI.Screens.ShopScreen;
using RainierClientSDK.source.Inventory;
using System.Collections.Generic;
using Platform.Sdk.Models.Commerce;
using System.Collections;
using System;
using System.Linq;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using UnityEngine;

public class ShopProductOverlay : OverlayScreenGroup
{
    /// <summary>
    /// The display is stored first because OnActivate reads productDisplay for the header and for
    /// the item set id.
    /// </summary>
    public void Activate(ProductDisplay productDisplay)
    {
        this.productDisplay = productDisplay;
        base.Activate();
    }
    ProductDisplay productDisplay;

    [Header("Templates")]
    public ProductItemSummarySlot productItemTemplate;
    public ProductItemSummarySlot deckItemTemplate;

    [Header("References")]
    public Transform productItemHolder;
    public ShopProductController productHeader;

    /// <summary>
    /// Slots created by SpawnItem for the current activation; CreateProductItem offers each new
    /// item to these before spawning another slot.
    /// </summary>
    List<ProductItemSummarySlot> spawnedProductItems = new List<ProductItemSummarySlot>();

    /// <summary>
    /// Card rows collected from Card items as they are spawned, handed to every slot's Initialize
    /// so slots can consult the cards already listed.
    /// </summary>
    List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();

    ItemSet currentItemSet;
    /// <summary>
    /// The running timeout enumerator, kept so StopIAPTimeoutTimer can pass the same instance to
    /// StopCoroutine.
    /// </summary>
    IEnumerator iapTimeoutCoroutine;

    /// <summary>
    /// True from the start of a purchase until a completion, cancel, failure or timeout handler
    /// clears it; OnClickPurchase ignores clicks while it is set and the timeout acts only while it
    /// is set.
    /// </summary>
    bool purchasing;

    /// <summary>
    /// Activate screen given
    /// </summary>
    public override void OnActivate()
    {
        base.OnActivate();
        this.productHeader.Initialize(productDisplay);

        // Slots from a previous activation are destroyed and both lists are cleared, so merging
        // and card lookups start from an empty set.
        foreach (Transform t in productItemHolder)
        {
            Destroy(t.gameObject);
        }
        spawnedProductItems.Clear();

        cardDataList.Clear();

        // With no matching item set, the method returns before subscribing to purchase events; the
        // header is already initialized but no slots exist, and the later unsubscribes in
        // Deactivate have nothing to remove.
        if (!ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(productDisplay.itemSet.itemSetId, out currentItemSet))
        {
            return;
        }

        // Hidden first so that the button shows only when this item set contains a Booster.
        boosterButton?.SetActive(false);

        foreach (ItemData itemData in currentItemSet.itemSet)
        {
            //Show odds button if this shop item contains a booster. Since there is only support for one booster type.
            if (itemData.itemType == ItemData.ItemType.Booster)
            {
                boosterButton?.SetActive(true);
            }

            // Recipes become a deck slot plus their extra items; every other item passes the
            // default-item filter and may be merged into an existing slot.
            if (itemData.itemType == ItemData.ItemType.Recipe)
            {
                CreateDeckItem(itemData);
            }
            else
            {
                // Don't display default items.
                if (ContentItemGrantingServerUtils.IsDefaultItem(itemData.clientId))
                {
                    continue;
                }

                CreateProductItem(itemData);
            }
        }

        // Each subscription here is paired with an unsubscribe in Deactivate, so the handlers
        // respond only while the overlay is active.
        CommerceManager.instance.InAppPurchasing.OnPurchaseSuccess += HandleIAPPurchaseSuccess;

        CommerceManager.instance.InAppPurchasing.OnPurchaseCanceled += HandleIAPPurchaseCanceled;

        CommerceManager.instance.InAppPurchasing.OnPurchaseFailed += HandleIAPPurchaseFailed;

        CommerceManager.instance.InAppPurchasing.OnFulfillmentFailed += HandleIAPFulfillmentFailed;

        CommerceManager.instance.InAppPurchasing.OnFulfillmentSuccess += HandleIAPFulfillmentSuccess;
    }

    public override void Deactivate()
    {
        productHeader.Clear();

        CommerceManager.instance.InAppPurchasing.OnPurchaseSuccess -= HandleIAPPurchaseSuccess;
        CommerceManager.instance.InAppPurchasing.OnPurchaseCanceled -= HandleIAPPurchaseCanceled;
        CommerceManager.instance.InAppPurchasing.OnPurchaseFailed -= HandleIAPPurchaseFailed;
        CommerceManager.instance.InAppPurchasing.OnFulfillmentFailed -= HandleIAPFulfillmentFailed;
        CommerceManager.instance.InAppPurchasing.OnFulfillmentSuccess -= HandleIAPFulfillmentSuccess;
        base.Deactivate();
    }

    public GameObject boosterButton;

    public void OnClickBoosterOdds()
    {
        BoosterDropRatesScreenController.GoToBoosterOddsWebsite();
    }

    /// <summary>
    /// The first entry of the deck's item list stands for the deck itself; its amount is replaced
    /// by the recipe's total card count, so a recipe of {A: 3, B: 2} shows 5. The remaining entries
    /// are spawned directly as product slots, skipping default items and bypassing the merge in
    /// CreateProductItem.
    /// </summary>
    void CreateDeckItem(ItemData itemData)
    {
        DeckThumbnailGraphicsLoader.DeckData deckData = DeckThumbnailGraphicsLoader.GetDeckItemData(itemData.clientId);
        if (deckData == null)
        {
            Debug.LogError("Unable to create  deck product item: " + itemData.clientId);
            return;
        }

        // Set deck item data
        ItemData deckItemData = deckData.itemList[0];
        int deckCardCount = 0;
        foreach (KeyValuePair<string,int> pair in deckData.deckRecipe.cards)
        {
            deckCardCount += pair.Value;
        }
        deckItemData.amount = deckCardCount;

        ProductItemSummarySlot deckItem = SpawnItem(deckItemTemplate, deckItemData);
        deckItem.SetDeckData(deckData.deckRecipe);

        for (int i = 1; i < deckData.itemList.Count; i++)
        {
            // Don't create default item
            if (ContentItemGrantingServerUtils.IsDefaultItem(deckData.itemList[i].clientId))
            {
                continue;
            }

            SpawnItem(productItemTemplate, deckData.itemList[i]);
        }
    }

    /// <summary>
    /// Every existing slot is offered the item, and a true result from Initialize means that slot
    /// took it in; if any slot returns true no new slot is spawned. The loop does not stop at the
    /// first match, so all slots see the item.
    /// </summary>
    void CreateProductItem(ItemData itemData)
    {
        //check for an item that has been added to and return
        bool alreadyExists = false;
        foreach (ProductItemSummarySlot slot in spawnedProductItems)
        {
            if (slot.Initialize(itemData, cardDataList))
            {
                alreadyExists = true;
            }
        }

        if (!alreadyExists)
        {
            SpawnItem(productItemTemplate, itemData);
        }
    }

    /// <summary>
    /// The new slot is initialized before its own card row is appended, so it sees cardDataList as
    /// built by earlier items only; Card items whose database lookup returns null add no row.
    /// </summary>
    ProductItemSummarySlot SpawnItem(ProductItemSummarySlot itemTemplate, ItemData itemData)
    {
        ProductItemSummarySlot newItem = Instantiate(itemTemplate, productItemHolder);
        newItem.Initialize(itemData, cardDataList);

        spawnedProductItems.Add(newItem);

        if (itemData.itemType == ItemData.ItemType.Card)
        {
            CardDataRow cardDataRow = CardDatabaseManager.instance.TryGetCardFromDatabase(itemData.clientId);
            // May be null if retrieval service isn't fully updated.
            if(cardDataRow is not null)
            {
                cardDataList.Add(new ArchetypeDBCards(cardDataRow));
            }
        }

        return newItem;
    }

    /// <summary>
    /// A missing cached offering shows a not-available message and leaves purchasing unset;
    /// otherwise the offering decides whether the store or the Commerce purchase path is used.
    /// </summary>
    public void OnClickPurchase()
    {
        if (purchasing)
        {
            // Can only make one request at a time
            return;
        }

        RainierShopOffering shopOffering;
        if (!Commerce.TryGetCachedShopOffering(productDisplay.itemSet.itemSetId, out shopOffering))
        {
            RainierManager.instance.DisplayMessage("", "purchase_not_available");
            return;
        }

        if (CommerceManager.instance.RequiresInAppPurchase(shopOffering))
        {
            InitiateIAPPurchase(shopOffering);
        }
        else
        {
            InitiateNonIAPPurchase(shopOffering);
        }
    }

    /// <summary>
    /// Sets purchasing and shows the pending popup before asking the store. A missing product id or
    /// a false return from InitiatePurchase goes straight to the failure handler, with the product
    /// id or an empty string.
    /// </summary>
    void InitiateIAPPurchase(RainierShopOffering shopOffering)
    {
        purchasing = true;
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("purchase_communication", false);

        String productId;
        if (CommerceManager.instance.GetInAppPurchaseProductId(shopOffering, out productId))
        {
            if (!CommerceManager.instance.InAppPurchasing.InitiatePurchase(productId))
            {
                HandleIAPPurchaseFailed(productId);
            }
        }
        else
        {
            HandleIAPPurchaseFailed(String.Empty);
        }
    }

    /// <summary>
    /// A store purchase success is not the end of the flow: the popup switches to fulfilling text
    /// and the timeout starts while fulfillment success or failure is awaited.
    /// </summary>
    void HandleIAPPurchaseSuccess(String productId)
    {
        StartIAPTimeoutTimer(productId);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("purchase_fulfilling", false);
    }

    void HandleIAPPurchaseCanceled(String productId)
    {
        OverlayManager.instance.CloseOverlay(OverlayManager.instance.pendingPopupOverlay);
        purchasing = false;
    }

    /// <summary>
    /// Reached only from the timeout coroutine while purchasing is still true; it closes every
    /// overlay and shows a fulfillment-in-progress message rather than the purchase error.
    /// </summary>
    void HandleIAPPurchaseTimeout(String productId)
    {
        OverlayManager.instance.CloseAllOverlays();
        purchasing = false;
        OverlayManager.instance.errorOverlay.SetErrorLocText("purchase_fulfillment_progress_title");
        OverlayManager.instance.errorOverlay.SetUserActionLocText("purchase_fullfillment_progress");
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
    }

    /// <summary>
    /// Shared by store failure, fulfillment failure and a failed initiation, so it stops any
    /// running timeout before closing the popup, clearing the flag and showing the error overlay.
    /// </summary>
    void HandleIAPPurchaseFailed(String productId)
    {
        StopIAPTimeoutTimer();

        OverlayManager.instance.CloseOverlay(OverlayManager.instance.pendingPopupOverlay);
        purchasing = false;
        OverlayManager.instance.errorOverlay.SetErrorLocText("purchase_error");
        OverlayManager.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
    }

    /// <summary>
    /// The store product id is mapped back to a shop offering id and then to the cached offering,
    /// which is passed to HandlePurchaseComplete; the return values of both lookups are not
    /// checked.
    /// </summary>
    void HandleIAPFulfillmentSuccess(String productId)
    {
        StopIAPTimeoutTimer();

        OverlayManager.instance.CloseAllOverlays();

        String shopOfferingId;
        CommerceManager.instance.GetShopOfferingIdFromInAppPurchaseProductId(productId, out shopOfferingId);

        RainierShopOffering cachedOffering;
        Commerce.TryGetCachedShopOffering(shopOfferingId, out cachedOffering);
        HandlePurchaseComplete(cachedOffering);
    }

    void HandleIAPFulfillmentFailed(String productId)
    {
        HandleIAPPurchaseFailed(productId);
    }

    /// <summary>
    /// Any earlier timer is stopped first so at most one timeout runs for a purchase.
    /// </summary>
    void StartIAPTimeoutTimer(String productId)
    {
        StopIAPTimeoutTimer();

        iapTimeoutCoroutine = IAPTimeoutCoroutine(productId);
        StartCoroutine(iapTimeoutCoroutine);
    }

    /// <summary>
    /// After the wait, a purchase that a handler has already finished has purchasing false, so
    /// nothing happens.
    /// </summary>
    IEnumerator IAPTimeoutCoroutine(String productId)
    {
        // Wait ten seconds for the fulfillment success event.
        yield return new WaitForSeconds(10f);

        if (purchasing)
        {
            HandleIAPPurchaseTimeout(productId);
        }
    }

    void StopIAPTimeoutTimer()
    {
        if (iapTimeoutCoroutine != null)
        {
            StopCoroutine(iapTimeoutCoroutine);
        }
    }

    /// <summary>
    /// Unlike the store path, this closes the product overlay itself before showing the pending
    /// popup. The request holds a single offering id with quantity 1, and analytics calls are
    /// queued through the main-thread dispatcher, which are skipped when Instance() returns null.
    /// </summary>
    async void InitiateNonIAPPurchase(RainierShopOffering shopOffering)
    {
        purchasing = true;

        OverlayManager.instance.CloseOverlay(this);
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing", false);

        Dictionary<string, int> purchases = new Dictionary<string, int>()
        {
            { shopOffering.shopOfferingId, 1 }
        };

        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
        {           
            ShopPageUtils.SendPurchaseStartInsight(purchases.First().Key, "Shop");
        });

        // The error callback only records an error insight; the visible outcome is decided from
        // the returned response below.
        var response = await Commerce.PurchaseAsync(
            purchases,
            ActionGroupType.Shop,
            errorResponse =>
            {
                UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
                {
                    ShopPageUtils.SendPurchaseErrorInsight(purchases.First().Key, "Shop", errorResponse.ToString());
                });
            }
        );

        PurchaseStatus status;
        // If the status string does not match a PurchaseStatus name, TryParse leaves status at the
        // enum's zero value and the switch proceeds with that.
        Enum.TryParse(response.purchaseStatus, out status);

        // Cleared before the switch so every branch, including the error ones, leaves a new click
        // possible.
        purchasing = false;

        switch (status)
        {
            // Purchase Request Denied
            case PurchaseStatus.DECLINED:
                OverlayManager.instance.CloseAllOverlays();
                OverlayManager.instance.errorOverlay.SetErrorLocTextFormat("shop_purchaserequesetdenied", response.error, response.message);
                OverlayManager.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");
                OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
                break;
            //Purchase Request Failed
            case PurchaseStatus.FAILED:
                OverlayManager.instance.CloseAllOverlays();
                string errorLocKey;
                string errorMessage;
                string userActionlocKey;
                ShopPageUtils.GetShopPageErrorText(response, out errorLocKey, out errorMessage, out userActionlocKey);
                OverlayManager.instance.errorOverlay.SetErrorLocTextFormat(errorLocKey, errorMessage);
                OverlayManager.instance.errorOverlay.SetUserActionLocTextDirect(userActionlocKey);
                OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
                break;
            // Purchase completed
            case PurchaseStatus.COMPLETE:
                UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
                {
                    ShopPageUtils.SendPurchaseSuccessInsight(purchases.First().Key, "Shop");
                });

                HandlePurchaseComplete(shopOffering);
                break;
            // Missing funds are summed; for example 200 coins and 0 crystals missing give 200,
            // which opens the currency shop with (200, 0). Values are cast from long to int. With
            // nothing missing, the generic error text is shown with a try-again-later action.
            default:
                OverlayManager.instance.CloseAllOverlays();
                // A purchase short of coins or crystals opens the currency page with the amounts missing.
                response.missingFunds.TryGetValue(CurrencyType.Coins, out long coinsNeeded);
                response.missingFunds.TryGetValue(CurrencyType.Crystals, out long crystalsNeeded);
                if (coinsNeeded + crystalsNeeded > 0)
                {
                    OverlayManager.instance.OpenOverlay(OverlayManager.instance.shopOverlay);
                    OverlayManager.instance.shopOverlay.Open((int)coinsNeeded, (int)crystalsNeeded);
                    break;
                }
                string locText;
                string msg;
                string actionloc;
                ShopPageUtils.GetShopPageErrorText(response, out locText, out msg, out actionloc);
                OverlayManager.instance.errorOverlay.SetErrorLocTextFormat(locText, msg);
                OverlayManager.instance.errorOverlay.SetUserActionLocText("global_tryagainlater");
                OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
                break;
        }
    }

    /// <summary>
    /// onlyCurrencyPurchase stays true only if every item in the set is Currency or Pack, including
    /// for an empty set; isDeck becomes true if any item is a Recipe. Both come from
    /// currentItemSet, not from the offering passed in.
    /// </summary>
    async void HandlePurchaseComplete(RainierShopOffering shopOffering)
    {
        purchasing = false;

        bool onlyCurrencyPurchase = true;
        bool isDeck = false;
        foreach (ItemData item in currentItemSet.itemSet)
        {
            //Need to check if any item is not a currency or card pack, just a base card card
            if (item.itemType != ItemData.ItemType.Currency && item.itemType != ItemData.ItemType.Pack)
            {
                onlyCurrencyPurchase = false;
            }

            //Also check if the item set contains a recipe. This will cause an extra fetch in the inventory.
            if (item.itemType == ItemData.ItemType.Recipe)
            {
                isDeck = true;
            }
        }


        //iOS Sales Fix: Do not display spinning packs for item sets which purchase NOTHING but currency and packs
        if (onlyCurrencyPurchase)
        {
            OverlayManager.instance.CloseAllOverlays();
            // Plays the currency effect for the offering's currencies, then refreshes the mainHub
            // currency displays when the effect's command runs.
            RainierManager.instance._mainMenuController.globalObjects.currencyEffect.Init(shopOffering.Entry.currencies, LANNOLIX.Commands.Command.Obtain(() =>
            {
                CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"));
            }));
        }
        else
        {
            // The granting overlay receives every item in the set, including default items that
            // the slots hid, and its command refreshes the mainHub currency displays.
            await OverlayManager.instance.contentItemGrantingOverlay.ActivateAsync(currentItemSet.itemSet.ToArray(), ActionGroupType.Shop, null, LANNOLIX.Commands.Command.Obtain(() =>
            {
                CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"));
            }));
        }

        // Always update the owned cards after a purchase.
        PlayerInventoryManager.instance.DBOwnedQuantityUpdater.UpdateCardDatabaseOwnedCards();

        // Update card pool after purchase.
        await RainierClientSDK.Inventory.InventoryService.GetOwnedCardsAsync(new Dictionary<string, int>(), _ => { return; });

        // Runs after the owned-card fetch above so the collection is rebuilt from refreshed data.
        await PlayerInventoryManager.instance.UpdateCardCollection();

        if (isDeck)
        {
            // Only sets containing a Recipe save decks, with force false.
            await PlayerInventoryManager.instance.SaveDecksToServiceAsync(force: false);
        }

        // Update the card collection based on the masterpool in the player inventory manager since we need to check for sort.
        RainierManager.instance._mainMenuController.shopScreenController.UpdateCardCollection();
    }
}
