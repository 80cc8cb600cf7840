/*
 * Builds the currency shop from a JSON text asset and runs purchases of its offers. Start calls
 * Initialize, which spawns one CurrencyPurchaseItem per entry, and each item calls AttemptPurchase
 * when clicked. AttemptPurchase asks for confirmation and, on confirm, routes the item to the cash
 * handler or the in-game currency handler. Both handlers keep a pending overlay open while
 * awaiting Commerce.PurchaseAsync. The in-game handler also sends start, error and success
 * insights and shows an error overlay for failed statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Platform.Sdk.Models.Commerce;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Responses;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.UI.Screens.ShopScreen;
using UnityEngine;
using UnityEngine.Events;

public class CurrencyShop : MonoBehaviour
{   
    [Header("Asset References")] 
    [SerializeField] private TextAsset currencyShopContentsFile;
    [SerializeField] private CurrencyPurchaseItem coinItemPrefab;
    [SerializeField] private CurrencyPurchaseItem  gemItemPrefab;
    
    [Header("Child References")]
    [SerializeField] private Transform coinItemParent;
    [SerializeField] private Transform gemItemParent;
    
    /// <summary>
    /// Set by Initialize and null until then.
    /// </summary>
    private CurrencyShopContents shopContents;
    
    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Creates one purchase item per coin and gem offer of the contents file, under its parent.
    /// </summary>
    public void Initialize()
    {
        // Keys missing from the JSON leave the matching list empty, so that category spawns no
        // items.
        shopContents = JsonConvert.DeserializeObject<CurrencyShopContents>(currencyShopContentsFile.text);
        foreach (CurrencyShopEntry entry in shopContents.CoinPurchaseOptions)
        {
            // Setup gives each item this shop as its click listener and its entry for display and
            // pricing.
            Instantiate(coinItemPrefab, coinItemParent).Setup(this, entry);
        }
        foreach (CurrencyShopEntry entry in shopContents.GemPurchaseOptions)
        {
            Instantiate(gemItemPrefab, gemItemParent).Setup(this, entry);
        }
    }

    public void AttemptPurchase(CurrencyPurchaseItem selectedItem)
    {
        //If you purchase with cash, we send you to the cashier flow and deliver whatever the item was for
        CommandDelegate<CurrencyPurchaseItem> purchaseAction = AcceptOtherPurchase;
        
        // Only a CASH cost uses the cash handler; every other cost type goes through
        // AcceptOtherPurchase.
        if(selectedItem.CostType == CurrencyType.CASH)
            purchaseAction = AcceptCashPurchase;

        // The reward amount and type are passed as format parameters for the purchase_message text
        // of the confirmation modal.
        object[] purchaseMessageParams = {selectedItem.RewardAmount, selectedItem.RewardType};
        // Confirming runs the chosen handler with the selected item through the command's Execute;
        // cancelling calls CancelPurchase.
        ManagerSingleton<RainierManager>.instance.genericModalDrawer.ConfirmDestructiveAction(Command.Obtain(selectedItem, purchaseAction).Execute, CancelPurchase, "global_confirm_purchase", "purchase_message", purchaseMessageParams, "global_purchase", "global_cancel");
    }

    private async void AcceptCashPurchase(CurrencyPurchaseItem item)
    {
        // The request is keyed by the reward type's enum name, with the reward amount as the
        // value, and holds one entry per call.
        Dictionary<string, int> purchases = new Dictionary<string, int>
        {
            { item.RewardType.ToString(), item.RewardAmount }
        };
        
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing", false);
        // Errors go to an empty callback and the response is not read; the overlay closes once the
        // awaited call returns.
        await Commerce.PurchaseAsync(purchases, ActionGroupType.shop, (ErrorResponse response) => { });
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
    }
    
    private async void AcceptOtherPurchase(CurrencyPurchaseItem item)
    {   
        Dictionary<string, int> purchases = new Dictionary<string, int>
        {
            { item.RewardType.ToString(), item.RewardAmount }
        };

        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing", false);

        // Insights are queued through the main thread dispatcher, and the null-conditional call
        // skips them when Instance returns null; purchases.First().Key is the reward type name.
        UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
            ShopPageUtils.SendPurchaseStartInsight(purchases.First().Key, "Shop"));

        // The error callback only reports an error insight; the status in the response decides
        // what the user sees.
        RainierPurchaseShopOfferingsResponse purchaseResponse = await Commerce.PurchaseAsync(purchases, ActionGroupType.shop, (ErrorResponse response) =>
            {
                UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
                    ShopPageUtils.SendPurchaseErrorInsight(purchases.First().Key, "Shop",
                        response.ToString()));
            });

        // If purchaseStatus does not parse, status keeps PurchaseStatus's zero value and the
        // switch handles that value.
        Enum.TryParse(purchaseResponse.purchaseStatus, out PurchaseStatus status);
        
        if (status != PurchaseStatus.Reserved) // this won't close the loader if the user needs to accept a receipt.
        {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        }
        
        switch (status)
        {
            case PurchaseStatus.Completed:
                UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
                    ShopPageUtils.SendPurchaseSuccessInsight(purchases.First().Key, "Shop"));
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();
                break;
            case PurchaseStatus.RequestDenied:
                // A denied request puts the response's error and message into the denied-purchase
                // text and adds a try-again-later hint.
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat("shop_purchaserequesetdenied", purchaseResponse.error, purchaseResponse.message);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
            case PurchaseStatus.UserNotOwner:
                // ShopPageUtils picks the error key, the contact value and the user action text
                // from the response.
                ShopPageUtils.GetShopPageErrorText(purchaseResponse, out var errorKey, out var contact, out var valueForUserActionKeyText);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(errorKey, contact);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(valueForUserActionKeyText);
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
            // Any status without its own case shows the same kind of error overlay as
            // UserNotOwner.
            default:
                ShopPageUtils.GetShopPageErrorText(purchaseResponse,  out var errorKey2, out var contact2, out var valueForUserActionKeyText2);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(errorKey2, contact2);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(valueForUserActionKeyText2);
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
        }
    }
    
    private void CancelPurchase()
    {
        // Only closes the modal drawer; nothing about the purchase has changed before
        // confirmation.
        ManagerSingleton<RainierManager>.instance.genericModalDrawer.CloseDrawer();
    }
}
