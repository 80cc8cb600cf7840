/*
 * Extends the large card overlay with a single-card purchase. Setting up a card dims it when
 * unowned, shows a buy panel while fewer than four are owned, and fills in the cached shop price.
 * The buy button sends the one-entry request built during setup and shows a pending overlay.
 * Depending on the returned status, it then closes that overlay or opens an error overlay,
 * recording start, error and success insights along the way.
 */
using CardDatabase.DataAccess;
using Platform.Sdk.Models.Commerce;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using LANNOLIX.UI.Screens;
using LANNOLIX.UI.Screens.ShopScreen;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using RainierClientSDK.source.Commerce;

public class PurchaseableCardOverlayController : BigCardOverlayController
{
    public GameObject purchaseUI;
    public Button purchaseBtn;
    public LocText purchaseBtnText;
    public LocText purchaseCost;

    /// <summary>
    /// Applied to the card graphic when OwnedQuantity is 0; Awake sets its brightness to 0.5.
    /// </summary>
    private Card.CardMaterialProperties unownedMaterialProperties = new Card.CardMaterialProperties();
    /// <summary>
    /// Holds one lowercased card id with count 1. Each SetupLargeCard rebuilds it while the buy
    /// panel shows, and PurchaseCard reads it.
    /// </summary>
    private Dictionary<string, int> purchaseRequest = new Dictionary<string, int>();

    protected override void Awake(){
        base.Awake();
        unownedMaterialProperties.brightness = 0.5f;
        // The listener added here is removed in OnDestroy.
        purchaseBtn.onClick.AddListener(PurchaseCard);
    }

    private void OnDestroy() {
        if (purchaseBtn != null) {
            purchaseBtn.onClick.RemoveListener(PurchaseCard);
        }
    }

    protected override void SetupLargeCard(CardDataRow archetypeCard){
        var loader = selectedCardParts.GetGraphicLoader() as CardBasicGraphicLoader;
        if (loader != null){
            loader.SetMaterialProperties(archetypeCard.OwnedQuantity == 0 ? unownedMaterialProperties : null);
        }

        // Owned counts from 0 to 3 show the buy panel. A count of 4 or more hides it and leaves
        // purchaseRequest as it was last set.
        var canPurchase = archetypeCard.OwnedQuantity < 4;
        purchaseUI.SetActive(canPurchase);
        if (canPurchase){
            var cardID = archetypeCard.CardID.ToLower();
            purchaseRequest.Clear();
            purchaseRequest.Add(cardID, 1);

            // Without a cached offering, the panel still shows, but with a not-available label and
            // no price.
            if (RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(cardID,
                out var shopOffer)){
                purchaseBtnText.SetTextByID("global_confirm_purchase");
                purchaseCost.SetTextByIDFormat(purchaseCost.startResourceId, shopOffer.PriceEntry[SharedLogicUtils.source.DataTypes.CurrencyType.UNIVERSAL]);
            }
            else {
                purchaseBtnText.SetTextByID("not_available_for_purchase");
                purchaseCost.ClearText();
            }
        }

        base.SetupLargeCard(archetypeCard);
    }

    private async void PurchaseCard(){
        // The button stays disabled and the pending overlay stays open for the whole request.
        purchaseBtn.interactable = false;
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance
            .pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing");
        
        // Insight calls are queued on the main-thread dispatcher and skipped when it has no
        // instance.
        UnityMainThreadDispatcher.Instance()?.Enqueue(() => {
            ShopPageUtils.SendPurchaseStartInsight(purchaseRequest.First().Key, "Trader");
        });
        var response = await RainierClientSDK.source.Commerce.Commerce.PurchaseAsync(purchaseRequest, ActionGroupType.ACQUISITION,
            errorResponse => { 
                UnityMainThreadDispatcher.Instance()?.Enqueue(() => {
                    ShopPageUtils.SendPurchaseErrorInsight(purchaseRequest.First().Key, "Trader", errorResponse.ToString());
                }); 
            });
        PurchaseStatus status = default;
        // If the status string does not parse, status is set to PurchaseStatus's zero value and
        // handled by whichever case matches that value.
        System.Enum.TryParse(response.purchaseStatus, out status);

        // For PENDING_RDC, the pending overlay stays open and the button stays disabled. Every
        // other status closes the overlay and re-enables the button before it is handled below.
        if (status != PurchaseStatus.PENDING_RDC) {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay();
            purchaseBtn.interactable = true;
        }

        switch (status) {
            case PurchaseStatus.SUCCESS:
                UnityMainThreadDispatcher.Instance()?.Enqueue(() => {
                    ShopPageUtils.SendPurchaseSuccessInsight(purchaseRequest.First().Key, "Trader");
                });
                // Refreshes the player's card collection after a successful purchase.
                ManagerSingleton<PlayerInventoryManager>.instance.UpdateCardCollection();
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();
                break;
            case PurchaseStatus.DENIED:
                // DENIED puts response.error and response.message into the denied message. The
                // remaining non-success statuses take their text from GetShopPageErrorText.
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat("shop_purchaserequesetdenied", response.error, response.message);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance
                    .errorOverlay);
                break;
            case PurchaseStatus.PENDING_PURCHASER_ACTION:
                ShopPageUtils.GetShopPageErrorText(response, out var error1,out var error1Param, out var userAction1);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(error1, error1Param);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(userAction1);
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
            default:
                ShopPageUtils.GetShopPageErrorText(response, out var error, out var errorParam, out var userAction);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(error, errorParam);
                ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(userAction);
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
                break;
        }
    }
}
