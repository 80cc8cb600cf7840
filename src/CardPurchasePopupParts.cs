/*
 * Drives a card purchase popup where the player picks how many copies of a card to buy, sees the
 * total price and confirms. SetPurchaseCard and Setup must be called before the popup is used,
 * because RefreshTexts reads the card's ID to look up its price. Confirming starts one
 * RequestCardPurchase coroutine. It fetches currency, checks funds, refreshes the collection and
 * re-checks the ownership limit, then buys through a TimeGatedRequest and closes the popup. The
 * purchaseCardsCo field is both the guard against a second start and the abort signal between
 * these steps, and each path that ends the flow clears it.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Rainier.Config;
using CardDatabase.DataAccess;

/// <summary>
/// The required AnimatedSetActive is what lets ShowPurchasePopup and HidePurchasePopup call
/// GetComponent without a null check.
/// </summary>
[RequireComponent(typeof(AnimatedSetActive))]
public class CardPurchasePopupParts : MonoBehaviour
{
    [Header("Required Local References")]
    [SerializeField] private LocText cardCountText = null;
    [SerializeField] private LocText currencyText = null;
    [SerializeField] private Button purchaseButton = null;
    [SerializeField] private Button increaseCountButton = null;
    [SerializeField] private Button decreaseCountButton = null;

    [Header("Optional External References")] 
    [SerializeField] private OwnedCardsLabelParts ownedCardsLabelParts = null;
    [SerializeField] private AddCardOverlayManager addCardOverlayManager = null;

    private CardDataRow purchaseCard = null;
    private int cardCount = 1;
    private int numOwned = 0;
    private int maxOwnableCards = 0;

    /// <summary>
    /// Remaining copies the player may still own; for example, maxOwnableCards 3 and numOwned 1
    /// gives 2.
    /// </summary>
    private int maxNumCardsToPurchase => maxOwnableCards - numOwned;
    /// <summary>
    /// True only when numOwned is negative, and then the count limit switches from
    /// maxNumCardsToPurchase to the format's named-card maximum.
    /// </summary>
    private bool unownedCards => numOwned < 0;
    /// <summary>
    /// Checked after the collection refresh; for example, 2 owned plus 2 chosen against a maximum
    /// of 3 fails, and the popup closes without buying.
    /// </summary>
    private bool CanPurchaseCard => numOwned + cardCount <= maxOwnableCards;

    private ProfileServiceManager.TimeGatedRequest purchaseCardsRequest = null;
    private ProfileServiceManager.TimeGatedRequest getCurrencyRequest = null;
    private ProfileServiceManager.TimeGatedRequest updateCollectionRequest = null;
    private AnimatedSetActive _animatedSetActive;
    /// <summary>
    /// Total price for cardCount copies, written by RefreshTexts and read by the funds check in
    /// RequestCardPurchase. It is only computed when currencyText is assigned, and otherwise keeps
    /// its last value.
    /// </summary>
    private int calculatedCurrencyAmount = 0;

    /// <summary>
    /// Caches the component on first read; ShowPurchasePopup and HidePurchasePopup call
    /// GetComponent directly instead.
    /// </summary>
    public AnimatedSetActive AnimatedSetActive
    {
        get
        {
            if (!_animatedSetActive)
            {
                return _animatedSetActive = GetComponent<AnimatedSetActive>();
            }
            return _animatedSetActive;
        }
    }

    public void Awake()
    {
        // Each request wraps one async call, so these must exist before
        // ConfirmPurchaseButtonActions or RequestTraderCurrency runs.
        purchaseCardsRequest = new ProfileServiceManager.TimeGatedRequest(() => PurchaseCardsAsync());
        getCurrencyRequest = new ProfileServiceManager.TimeGatedRequest(() => GetCurrencyAsync());
        updateCollectionRequest = new ProfileServiceManager.TimeGatedRequest(() => UpdateCollectionAsync());
    }

    public void SetPurchaseCard(CardDataRow card)
    {
        purchaseCard = card;
    }

    public CardDataRow GetPurchaseCard() 
    {
        return purchaseCard;
    }

    public void ShowPurchasePopup()
    {
        GetComponent<AnimatedSetActive>().Show();
        if (ownedCardsLabelParts)
        {
            ownedCardsLabelParts.Show();
        }
    }

    /// <summary>
    /// Replaces all three counters at once, then redraws the text and buttons so the price and
    /// limits match. purchaseCard must already be set when currencyText is assigned.
    /// </summary>
    public void Setup(int numToPurchase, int numOwnedCards, int maxOwnable)
    {
        cardCount = numToPurchase;
        numOwned = numOwnedCards;
        maxOwnableCards = maxOwnable;
        RefreshTexts();
        RefreshButtonStates();
    }

    public void HidePurchasePopup() 
    {
        GetComponent<AnimatedSetActive>().Hide();
        if (ownedCardsLabelParts)
        {
            ownedCardsLabelParts.Hide();
        }
    }
    
    public void IncreaseCardCountActions()
    {
        int maxRestrictedCardCount= Rainier.Deck.DeckValidation.DeckValidationUtils.GetMaxNamedCardCount(ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
        // For example, with numOwned 1 and maxOwnableCards 3 the count can rise to 2; with
        // numOwned -1 it can rise to the format's named-card maximum instead.
        if (cardCount <  (unownedCards ? maxRestrictedCardCount : maxNumCardsToPurchase))
        {
            cardCount++;
            RefreshTexts();
            RefreshButtonStates();
        }
    }

    public void DecreaseCardCountActions()
    {
        // Lets the count reach 0, though RefreshButtonStates disables the decrease button once the
        // count is 1 or less.
        if (cardCount > 0)
        {
            cardCount -= 1;
            RefreshTexts();
            RefreshButtonStates();
        }
    }

    private void RefreshButtonStates()
    {
        int maxRestrictedCardCount= Rainier.Deck.DeckValidation.DeckValidationUtils.GetMaxNamedCardCount(ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
        if (increaseCountButton)
        {
            // The button is disabled only when the count equals the limit, using the same choice
            // of limit as IncreaseCardCountActions.
            increaseCountButton.interactable = cardCount != (unownedCards ? maxRestrictedCardCount : maxNumCardsToPurchase);
        }

        if (decreaseCountButton)
        {
            decreaseCountButton.interactable = cardCount > 1;
        }
    }

    private Coroutine purchaseCardsCo;

    public void ConfirmPurchaseButtonActions()
    {
        // A non-null handle means a purchase flow is already running, so further presses are
        // ignored until the flow clears it.
        if (purchaseCardsCo == null)
        {
            purchaseCardsCo = StartCoroutine(RequestCardPurchase());
        }
    }

    private void RefreshTexts()
    {
        if (cardCountText)
        {
            // One copy and several copies use different localization IDs.
            cardCountText.SetTextByIDFormat(cardCount == 1 ? "card_xcard_single" : "card_xcard_plural", cardCount);
        }

        if (currencyText)
        {
            // Start at 1 below valid price to use in case of any failure in calculation, revert to "ERR"
            calculatedCurrencyAmount = -1;
            // The price comes from the cached shop offering only; for example, a price of 50 with
            // cardCount 3 gives 150. A missing offering, a missing price entry or a failed
            // conversion leaves -1.
            if (RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(purchaseCard.CardID, out var shopOffering) &&
                shopOffering.PriceEntry != null &&
                shopOffering.PriceEntry.ContainsKey(SharedLogicUtils.source.DataTypes.CurrencyType.RAINER_CURRENCY))
            {
                try
                {
                    calculatedCurrencyAmount = Convert.ToInt32(shopOffering.PriceEntry[SharedLogicUtils.source.DataTypes.CurrencyType.RAINER_CURRENCY]) * cardCount;
                }
                catch (Exception)
                {
                }
            }

            // A count of 0 also lands here, since zero copies cost 0, so "err" is shown instead of
            // a price.
            if (calculatedCurrencyAmount <= 0)
            {
                currencyText.SetTextDirect("err");
            }
            else
            {
                currencyText.SetTextByIDFormat("global_tc_num", calculatedCurrencyAmount);
            }
        }

        if (ownedCardsLabelParts)
        {
            // Negative owned counts are displayed as 0.
            ownedCardsLabelParts.SetText(numOwned < 0 ? 0 : numOwned);
        }
    }

    private async Task<bool> PurchaseCardsAsync()
    {
        bool returnSuccess = true;
            
        // The request body maps the single card ID to the chosen count.
        var cardPurchaseData = new Dictionary<string, int>
        {
            {
                purchaseCard.CardID, cardCount
            }
        };
            
        var result = await RainierClientSDK.source.Commerce.Commerce.PurchaseAsync(cardPurchaseData, SharedLogicUtils.source.DataTypes.Analytics.ActionGroupType.DECK_EDITING,
            errorResponse =>
            {
                UnityMainThreadDispatcher.Instance()?.Enqueue(() =>
                {
                    LANNOLIX.UI.Screens.ShopScreen.ShopPageUtils.SendPurchaseErrorInsight(cardPurchaseData.First().Key, "Trader", errorResponse.ToString());
                });
                returnSuccess = false;
            });

        // A reported status other than SUCCESS also fails the purchase, even when no error
        // callback ran.
        Enum.TryParse(result.purchaseStatus, out Platform.Sdk.Models.Commerce.PurchaseStatus purchaseResult);
        if (returnSuccess && purchaseResult != Platform.Sdk.Models.Commerce.PurchaseStatus.SUCCESS)
        {
            returnSuccess = false;
        }

        return returnSuccess;
    }

    /// <summary>
    /// Starts empty, so the funds check finds no currency key and is skipped until a fetch assigns
    /// this field.
    /// </summary>
    private ReadOnlyDictionary<SharedLogicUtils.source.DataTypes.CurrencyType, long> currencies = new ReadOnlyDictionary<SharedLogicUtils.source.DataTypes.CurrencyType, long>(new Dictionary<SharedLogicUtils.source.DataTypes.CurrencyType, long>());
    private async Task<bool> GetCurrencyAsync()
    {
        bool returnSuccess = true;
        // The error callback only flips the returned flag; currencies still receives whatever the
        // call returns.
        currencies = await RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync(errorResponse =>
        {
            returnSuccess = false;
        });
        return returnSuccess;
    }

    private async Task<bool> UpdateCollectionAsync()
    {
        return await ManagerSingleton<PlayerInventoryManager>.instance.UpdateCardCollectionAsync();
    }

    public IEnumerator RequestTraderCurrency() 
    {
        // The result code decides how RequestCardPurchase continues. A time-gate block falls back
        // to cached currency, while a failure or any unlisted code clears purchaseCardsCo, which
        // the caller treats as an abort.
        yield return getCurrencyRequest.DoRequest();
        switch (getCurrencyRequest.GetResult()) 
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                currencies = RainierClientSDK.source.Commerce.Commerce.GetCachedCurrency();
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                purchaseCardsCo = null;
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                break;
            default:
                purchaseCardsCo = null;
                break;
        }
    }
    
    public IEnumerator RequestCardPurchase() 
    {
        yield return RequestTraderCurrency();

        // purchaseCardsCo is null here only when the currency step cleared it.
        if (purchaseCardsCo == null)
        {
            yield break;
        }
        else if (currencies.ContainsKey(SharedLogicUtils.source.DataTypes.CurrencyType.RAINER_CURRENCY) && currencies[SharedLogicUtils.source.DataTypes.CurrencyType.RAINER_CURRENCY] < calculatedCurrencyAmount) 
        {
            // Reached when the balance is below the total price; for example, holding 100 against
            // 150 needed reports a shortfall of 50.
            var errorOverlay = ManagerSingleton<OverlayManager>.instance.errorOverlay;
            if (errorOverlay)
            {
                var difference = calculatedCurrencyAmount - currencies[SharedLogicUtils.source.DataTypes.CurrencyType.RAINER_CURRENCY];
                var numberBuilder = new StringBuilder();

                var currencyString = LocalizationManager.Instance.GetString("currency_credits");
                var separator = LocalizationManager.Instance.GetString("currency_value_separator");
                // The localized separator acts as a format string, taking the currency name and
                // the shortfall as its two arguments.
                numberBuilder.AppendLine($"{string.Format(separator, currencyString, difference)}");

                errorOverlay.SetErrorLocTextFormat("shop_insufficient_funds", numberBuilder);
                errorOverlay.SetUserActionLocText("buy_more_credits");
                ManagerSingleton<OverlayManager>.instance.OpenOverlay(errorOverlay);

                purchaseCardsCo = null;
                yield break;
            }
        }
        
        // Reloads owned counts from the updated collection so the limit check below uses fresh
        // numbers.
        yield return RefreshCardCollectionAndRelevantUI();
        
        if (!CanPurchaseCard)
        {
            HidePurchasePopup();
            purchaseCardsCo = null;
            yield break;
        }

        var purchaseRequestOverlay = ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay;
        if (purchaseRequestOverlay)
        {
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(purchaseRequestOverlay);
            purchaseRequestOverlay.SetDisplayText("ui_purchasing", false);
        }

        // The pending overlay stays open while the request runs; its text then reports the
        // outcome.
        yield return purchaseCardsRequest.DoRequest();

        switch (purchaseCardsRequest.GetResult())
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                if (purchaseRequestOverlay)
                {
                    purchaseRequestOverlay.SetDisplayText("purchase_success", false);
                }

                // Bumped so that the refresh below draws the new count; that refresh then
                // overwrites numOwned with the card's OwnedQuantity.
                numOwned += cardCount;
                // Keeps the success text visible for one second before closing. A failure waits
                // two seconds, and a time-gate block does not wait.
                yield return new WaitForSeconds(1f);
                yield return RefreshCardCollectionAndRelevantUI();

                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                if (purchaseRequestOverlay)
                {
                    purchaseRequestOverlay.SetDisplayText("ui_purchasing_failed", true);
                }

                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                if (purchaseRequestOverlay)
                {
                    purchaseRequestOverlay.SetDisplayText("ui_purchasing_failed", true);
                }

                yield return new WaitForSeconds(2f);
                break;
        }

        // Every outcome closes the overlay and the popup and clears the handle, so a new purchase
        // can start.
        ManagerSingleton<OverlayManager>.instance.CloseOverlay(purchaseRequestOverlay);
        HidePurchasePopup();
        purchaseCardsCo = null;
    }

    private IEnumerator RefreshCardCollectionAndRelevantUI()
    {
        // Texts and buttons are redrawn with the previous numOwned, and only afterwards is
        // numOwned reloaded from purchaseCard, so callers see the fresh value once this coroutine
        // ends.
        yield return updateCollectionRequest.DoRequest();
        RefreshTexts();
        RefreshButtonStates();

        //if the card purchase popup is owned by the deck editor, call additional update code on the deck editor
        if (addCardOverlayManager)
        {
            addCardOverlayManager.UpdateDisplaysAfterCardPurchased();
        }

        //Refresh the owned cards so we can buy an unowned amount
        numOwned = purchaseCard.OwnedQuantity;
    }
}
