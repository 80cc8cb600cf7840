/*
 * Shows configured gift item sets that the player has not yet claimed, one at a time, and claims
 * each one when its button is pressed. Start fetches the gift info and the time-gated gift config
 * on a coroutine runner that is not this component. CheckForUnclaimedGifts compares the config's
 * gifts with the claimed list and starts GiveGifts. GiveGifts waits until no navigation or overlay
 * is busy, fills the overlay through Activate, and then waits for the claim callback. GrantGift
 * closes the overlay, claims the gift behind a pending popup, shows the granted items, and then
 * calls the callback that lets GiveGifts move on to the next gift.
 */
using System.Collections;
using RainierClientSDK.source.Gift;
using System.Collections.Generic;
using SharedLogicUtils.Config;
using System;
using SharedLogicUtils.DataTypes;
using System.Threading.Tasks;
using GiftsData = SharedLogicUtils.source.DataTypes.Gifts.GiftsData;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using RainierClientSDK;
using RainierClientSDK.Inventory;

public class GiftsOverlay : OverlayScreenGroup
{
    // This is the reward to display on the gift overlay.
    [SerializeField]
    private ProductItemSummarySlot rewardTemplate;

    // This is the container of where the reward can appear on the gift overlay.
    [SerializeField]
    private Transform rewardHolder;

    // This is the main splash image on the gift overlay.
    [SerializeField]
    private ThumbnailAssetBundleLoader marketingArtImageLoader;

    // This is the background image for the gift overlay for when a device is in portrait mode.
    [SerializeField]
    private ThumbnailAssetBundleLoader portraitBackgroundImageLoader;

    // This is the background image for the gift overlay for when a device is in landscape mode.
    [SerializeField]
    private ThumbnailAssetBundleLoader landscapeBackgroundImageLoader;

    // This is the super title text on the gift overlay.
    [SerializeField]
    private LocText superTitleLoc;

    // This is the title text on the gift overlay.
    [SerializeField]
    private LocText titleLoc;
    
    // This is the body text on the gift overlay.
    [SerializeField]
    private LocText bodyLoc;

    [SerializeField]
    private LocText buttonLoc;

    [SerializeField]
    private LocText giftNameLoc;

    [SerializeField]
    private GameObject giftGroup;
        
    [SerializeField]
    private Button claimButton;

    /// <summary>
    /// Shared by all instances, so the gate on repeated config fetches applies across the whole app
    /// rather than per overlay.
    /// </summary>
    private static readonly ProfileServiceManager.TimeGatedRequest giftsDataRequest = new ProfileServiceManager.TimeGatedRequest(FetchGiftsDataFromConfigService, 2);

    /// <summary>
    /// Filled by FetchGiftsDataFromConfigService and read by CheckForUnclaimedGifts; it stays null
    /// until a fetch stores a result.
    /// </summary>
    private static GiftsData.GiftsConfigContent giftsConfigContent = null;

    /// <summary>
    /// Non-null while a GiveGifts loop is running; CheckForUnclaimedGifts refuses to start a second
    /// loop until this is cleared.
    /// </summary>
    private Coroutine giveGiftsCoroutine = null;

    /// <summary>
    /// Slots made for the current gift; GrantGift destroys them and clears the list before the next
    /// gift is shown.
    /// </summary>
    private List<ProductItemSummarySlot> instantiatedRewardTemplates = new List<ProductItemSummarySlot>();
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();

    /// <summary>
    /// Awaits the config document for the gift key and stores it in the static field; the request
    /// is reported as done by returning true.
    /// </summary>
    private static async Task<bool> FetchGiftsDataFromConfigService() {
        giftsConfigContent = await ConfigManager.GetDataFromConfigAsync<GiftsData.GiftsConfigContent>(ConfigUtils.GetGiftsDoc_V_1_0(), ConfigUtils.GetGiftKey(), delegate(ErrorResponse response)
        {
			return;
        });
        return true;
    }

    // Start is called before the first frame update
    protected override void Start() {
        // Both fetches run on the shared coroutine runner, so they are not stopped by anything
        // that happens to this component.
        base.Start();

        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(GetGiftInfo());
        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(GetGiftConfig());
    }

    private IEnumerator GetGiftInfo() {
        yield return Gift.UpdateGiftInfoAsync(delegate(ErrorResponse response)
        {
            Debug.LogError(response.ToString());
        });
    }

    private IEnumerator GetGiftConfig() {
        yield return giftsDataRequest.DoRequest();
        switch (giftsDataRequest.GetResult())
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                {
                    break;
                }
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING:
                {
                    break;
                }
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                {
                    break;
                }
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                {
                    break;
                }
        }
    }

    public void CheckForUnclaimedGifts()
    {
        // The check does nothing until the config content, its gift list and the claimed list all
        // exist, and while a give loop is already running.
        if (giftsConfigContent != null 
            && giftsConfigContent.giftSetConfigData != null 
            && giftsConfigContent.giftSetConfigData.gifts != null 
            && Gift.claimedGifts_V_1_0 != null
            && giveGiftsCoroutine == null)
        {
            // The list is created only when the first unclaimed gift is found. For example, with
            // config gifts A, B and C and B already claimed, the list becomes [A, C].
            List < GiftsData.GiftSetData > giftsToGive = null;
            foreach (var gift in giftsConfigContent.giftSetConfigData.gifts)
            {
                if (!Gift.claimedGifts_V_1_0.Contains(gift.itemSetName))
                {
                    if (giftsToGive == null)
                    {
                        giftsToGive = new List<GiftsData.GiftSetData>();
                    }
                    giftsToGive.Add(gift);
                    Debug.Log("Need to gift (" + gift.itemSetName + ") itemset to the player.");
                }
            }
            if (giftsToGive != null && giftsToGive.Count > 0)
            {
                // The handle is kept so later calls see that a loop is running.
                giveGiftsCoroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(GiveGifts(giftsToGive));
            }
        }
    }

    private IEnumerator GiveGifts(List<GiftsData.GiftSetData> giftsToGive)
    {
        // Always works on the head of the list; each pass ends only when grantDoneAction removes
        // that head.
        while (giftsToGive != null && giftsToGive.Count > 0)
        {
            // Declared inside the loop, so each gift's closure gets its own flag.
            var givingGift = true;
            var giftToGive = giftsToGive[0];
            Action grantDoneAction = () => 
            {
                givingGift = false;
                giftsToGive.RemoveAt(0);
            };
            // Null entries, and item sets missing from the database, are dropped at once without
            // showing the overlay.
            if (giftToGive == null)
            {
                grantDoneAction();
            }
            else if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.ContainsKey(giftToGive.itemSetName))
            {
                // Waits until main-menu navigation is idle and no other overlay is open, so the
                // gift overlay never opens on top of another one.
                while (ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy || ManagerSingleton<OverlayManager>.instance.currentOverlay != null)
                {
                    yield return null;
                }
                Activate(giftToGive, grantDoneAction);              
                // Spins one frame at a time until the claim flow calls grantDoneAction. A gift
                // whose claim failed is also removed, because GrantGift calls the callback on
                // failure too.
                while (givingGift)
                {
                    yield return null;
                }
            }
            else
            {
                grantDoneAction();
            }
        }
        // After one more frame the handle is cleared, which lets CheckForUnclaimedGifts start a
        // new loop.
        yield return null;
        giveGiftsCoroutine = null;
    }

    // Prepares reward slots and images for a given gift.
    private void Activate(GiftsData.GiftSetData giftToGive, Action grantDoneAction)
    {        
        // Turns the top controller off while the gift is shown; the claim callback turns it back
        // on.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);

        var stuffsInTheBag = ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets[giftToGive.itemSetName].itemSet;
        // An item set that is null or empty hides the reward group and still shows the texts,
        // images and claim button.
        if (stuffsInTheBag == null || stuffsInTheBag.Count == 0)
        {
            if (giftGroup)
            {
                giftGroup.SetActive(false);
            }
        }
        else
        {
            if (giftGroup)
            {
                giftGroup.SetActive(true);
            }

            foreach (var reward in stuffsInTheBag)
            {
                // Instantiate a template of the product item object.
                var templateInstance = Instantiate(rewardTemplate, rewardHolder);
                this.instantiatedRewardTemplates.Add(templateInstance);

                // Show this since the prefab is hidden.
                templateInstance.gameObject.SetActive(true);
                // Each slot is given the shared card list before this reward's own card entry is
                // appended to it.
                templateInstance.Initialize(reward, this.cardDataList);
                if (reward.itemType == ItemData.ItemType.Card) {
                    var cardData = new ArchetypeDBCards(ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(reward.clientId));
                    this.cardDataList.Add(cardData);
                }
            }
        }
      
        // Any text whose tag is empty or LocText.Blank is hidden by SetLoc rather than shown
        // empty.
        SetLoc(superTitleLoc, giftToGive.superTitleLocTag);
        SetLoc(titleLoc, giftToGive.titleLocTag);
        SetLoc(bodyLoc, giftToGive.bodyLocTag);
        SetLoc(buttonLoc, giftToGive.buttonLocTag);
        SetLoc(giftNameLoc, giftToGive.itemSetName);
        
        // The splash image and background are picked by the current aspect ratio; an empty
        // background name hides that background loader.
        if (GameManager.IsLandscapeAspectRatio())
        {
            if (marketingArtImageLoader)
            {
                marketingArtImageLoader.Load(giftToGive.splashImageLandscape);
            }

            if (landscapeBackgroundImageLoader)
            {
                if (giftToGive.backgroundLandscape.IsNullOrEmpty())
                {
                    landscapeBackgroundImageLoader.gameObject.SetActive(false);
                }
                else
                {
                    landscapeBackgroundImageLoader.gameObject.SetActive(true);
                    landscapeBackgroundImageLoader.Load(giftToGive.backgroundLandscape);
                }
            }
        }
        else
        {
            if (marketingArtImageLoader)
            {
                marketingArtImageLoader.Load(giftToGive.splashImagePortrait);
            }

            if (portraitBackgroundImageLoader)
            {
                if (giftToGive.backgroundPortrait.IsNullOrEmpty())
                {
                    portraitBackgroundImageLoader.gameObject.SetActive(false);
                }
                else
                {
                    portraitBackgroundImageLoader.gameObject.SetActive(true);
                    portraitBackgroundImageLoader.Load(giftToGive.backgroundPortrait);
                }
            }
        }


        claimButton.enabled = true;
        // Removing old listeners first keeps an earlier gift's claim handler from firing for this
        // gift.
        claimButton.onClick.RemoveAllListeners();
        claimButton.onClick.AddListener(
            () =>
            {
                // Disabling the button on the first press stops a second press from starting
                // another claim.
                claimButton.enabled = false;
                LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(GrantGift(giftToGive, () =>
                {
                    // Runs when granting ends, whether or not the claim succeeded: it restores the
                    // top controller and then releases GiveGifts through grantDoneAction.
                    ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(true);

                    if (grantDoneAction != null) {
                        grantDoneAction();
                    }                    
                }));
            });
        claimButton.gameObject.RefreshAttachedListeners();

        // Calls the parameterless Activate overload, which is separate from this two-argument
        // method.
        this.Activate();
    }

    /// <summary>
    /// Does nothing when the component is missing; otherwise shows it with the localized text, or
    /// hides it when the ID is empty or Blank.
    /// </summary>
    private void SetLoc(LocText locTextComponent, string locID) {
        if (locTextComponent) {
            if (!locID.IsNullOrEmpty() && locID != LocText.Blank) {
                locTextComponent.gameObject.SetActive(true);
                locTextComponent.SetTextByID(locID);
            }  else {
                locTextComponent.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator GrantGift(GiftsData.GiftSetData gift, Action doneWithGiftGranting)
    {
        // Closes the gift overlay and destroys its reward slots before the pending popup opens.
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        foreach (ProductItemSummarySlot r in this.instantiatedRewardTemplates)
        {
            Destroy(r.gameObject);
        }
        this.instantiatedRewardTemplates.Clear();

        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ec_receiving_rewards", false);        

        // The claim task is polled once per frame instead of awaited, because this is a coroutine.
        var rewardsTask = Gift.ClaimGiftsAsync(gift.itemSetName, SharedLogicUtils.source.DataTypes.Analytics.ActionGroupType.StorySplashScreen, delegate (ErrorResponse response)
        {
            Debug.LogError(response.ToString());
        });
        while (!rewardsTask.IsCompleted)
        {
            yield return null;
        }

        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        
        // IsFaulted is checked first so Result is never read on a faulted task, since reading it
        // there would throw. On failure or a null result, the callback still runs so GiveGifts can
        // move on.
        if (rewardsTask.IsFaulted || rewardsTask.Result == null)
        {
            if (doneWithGiftGranting != null)
            {
                doneWithGiftGranting();
            }
            yield break;
        }
        // Shows the granted items. The done callback is passed through to the granting overlay,
        // and the command fetches the player's currency.
        yield return ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(
            rewardsTask.Result.ToArray(),
            "ec_receiving_rewards",
            SharedLogicUtils.source.DataTypes.Analytics.ActionGroupType.StorySplashScreen,
            doneWithGiftGranting,
            LANNOLIX.Commands.Command.Obtain(() =>
            {
                RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync(delegate (ErrorResponse errorResponse)
                {                    
                });
            })
        );
        // Requests deck customizations with an empty dictionary once the granting overlay step has
        // finished.
        InventoryService.GetDeckCustomizationsAsync(new Dictionary<string, int>(), delegate (ErrorResponse response)
        {
        });
    }
}
