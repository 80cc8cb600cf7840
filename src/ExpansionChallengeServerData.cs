/*
 * Client-side view of the player's expansion challenge progress that wraps the profile held by
 * ExpansionChallengeManager and drives the purchase and reward flows around it. Each flow is a
 * coroutine: it opens a pending overlay, calls the manager, closes the overlay, then re-reads the
 * profile and notifies listeners through onServerUpdate. Reward redemption then shows the item
 * granting overlay and refreshes cards, currency and decks in that order. Archived challenges are
 * handled separately: each one with unclaimed tiers is redeemed and shown one after another before
 * the inventory refresh starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RainierClientSDK;
using RainierClientSDK.source.Commerce.Requests;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Quest;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using SharedSDKUtils;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using RainierClientSDK.source.ExpansionChallenge;
using RainierClientSDK.Inventory;
using LANNOLIX.Tasks.Extensions;
using SharedLogicUtils.source.DataTypes.Analytics;

public class ExpansionChallengeServerData : MonoBehaviour
{
    /// <summary>
    /// Invoked with this instance whenever GetProfileDataFromManager replaces the profile, which
    /// Initialize, GetProfileDataFromServer and the successful redeem flows all go through.
    /// </summary>
    public Action<ExpansionChallengeServerData> onServerUpdate;

    /// <summary>
    /// Cap on ranks for the current challenge, overwritten by Initialize and used by
    /// challengeFinished and CollectAll.
    /// </summary>
    public int highestTotalRanks { get; private set; } = 125;

    /// <summary>
    /// True once the player's current level reaches the cap, for example level 125 against 125
    /// ranks.
    /// </summary>
    public bool challengeFinished { get => highestUnlockedRank >= highestTotalRanks; }

    /// <summary>
    /// Fraction of progress inside the current rank, for example 250 total XP at 100 XP per rank
    /// gives 50 / 100 = 0.5; returns 0 when XP per rank is 0 or no profile is loaded, avoiding a
    /// division by zero.
    /// </summary>
    public float normalizedExp { get => expPerRank == 0 ? 0 : (currentExp % expPerRank) / (float)expPerRank; }

    /// <summary>
    /// These derived values all read 0 while no profile has been loaded.
    /// </summary>
    public int highestUnlockedRank => profileData?.currentLevel ?? 0;
    public int currentExp => profileData?.expansionChallengeTotalXP ?? 0;
    public int expPerRank => profileData?.xpPerLevel ?? 0;

    /// <summary>
    /// Progress record for the current challenge's claimed free and paid tiers, or null when no
    /// profile is loaded.
    /// </summary>
    public ExpansionChallengeTierRewardsProgress highestRedeemedRank => profileData?.GetCurrentRewardsProgress();
    public bool challengePassActive => profileData != null && profileData.hasChallengePass;

    public ExpansionChallengeProfileData profileData { get; private set; }

    public void Initialize(int highestTotalRanks)
    {
        this.highestTotalRanks = highestTotalRanks;
        // Reads the manager's cached profile and notifies listeners immediately, without
        // contacting the server.
        GetProfileDataFromManager();
    }

    public void GetProfileDataFromManager()
    {
        profileData = ExpansionChallengeManager.instance.ProfileData;
        TriggerServerUpdate();
    }

    void TriggerServerUpdate()
    {
        onServerUpdate?.Invoke(this);
    }

    /// <summary>
    /// Fetches a fresh profile into the manager first, then copies it here and notifies listeners,
    /// so callers that yield on this see updated values afterwards.
    /// </summary>
    public IEnumerator GetProfileDataFromServer()
    {
        yield return ExpansionChallengeManager.instance.GetProfileData();
        GetProfileDataFromManager();
    }

    public IEnumerator TryToCollectMissedRewards()
    {
        bool collectedRewards = false;
        // Each archived challenge is checked one at a time, and the loop waits for each redemption
        // to finish before moving on to the next.
        IReadOnlyList<string> archivedChallengeConfigIds = ExpansionChallengeManager.instance.ArchivedChallenges;
        for (int i = 0; i < archivedChallengeConfigIds.Count; i++)
        {
            ExpansionChallengeTierRewardsProgress tierProgress = profileData.GetRewardsProgressById(archivedChallengeConfigIds[i]);
            if (tierProgress != null)
            {
                // Check if player has to collect new items for this tier
                if (tierProgress.currentUnlockedTier > tierProgress.claimedFreeTier || (tierProgress.hasProExpansion && tierProgress.currentUnlockedTier > tierProgress.claimedPaidTier))
                {
                    // Get archived expansion challenge tiers data
                    ExpansionChallengeManager.ExpansionChallengeDataResult expansionChallengeDataResult = new ExpansionChallengeManager.ExpansionChallengeDataResult();
                    yield return ExpansionChallengeManager.instance.GetChallengeData(archivedChallengeConfigIds[i], expansionChallengeDataResult);
                    if (expansionChallengeDataResult.data != null && expansionChallengeDataResult.data.expansionTiers != null)
                    {
                        // Clamps to the last tier index of the archived challenge, for example 30
                        // unlocked with 25 tiers gives 24, so redemption never targets a tier the
                        // challenge data does not contain.
                        int tierToClaimTo = Mathf.Min(tierProgress.currentUnlockedTier, expansionChallengeDataResult.data.expansionTiers.Count - 1);
                        // If the player has collectable items, collect them
                        if (tierToClaimTo > tierProgress.claimedFreeTier || (tierProgress.hasProExpansion && tierToClaimTo > tierProgress.claimedPaidTier))
                        {
                            // Wait until navigation panel is not moving
                            MainMenuController mainMenuController = RainierManager.instance._mainMenuController;
                            // Polls once per frame until the main menu navigation is idle, so the
                            // reward overlays are not opened while navigation is busy.
                            while (mainMenuController.navBusy)
                            {
                                yield return null;
                            }
                            collectedRewards = true;
                            yield return CollectAllFromArchivedExpansionChallenge(archivedChallengeConfigIds[i], expansionChallengeDataResult.data.expansionId, tierProgress.hasProExpansion, tierToClaimTo);
                        }
                    }
                }
            }
        }
        if (collectedRewards)
        {
            // Refresh profile because some items may have been collected and need to show as redeemed
            profileData = ExpansionChallengeManager.instance.ProfileData;
            // Run as a separate coroutine, so this method finishes without waiting for the
            // inventory and currency refresh.
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(UpdateSystemsAfterRedeemingRewards());
        }
    }

    public IEnumerator UnlockTier(int rank, ActionGroupType actionGroupType)
    {
        // The pending overlay stays open while the purchase and the follow-up profile refresh run,
        // and it is closed in both outcomes.
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing");

        ExpansionChallengeManager.PurchaseTierResult result = new ExpansionChallengeManager.PurchaseTierResult();
        yield return ExpansionChallengeManager.instance.PurchaseTier(rank, actionGroupType, result);
        if (result.data.success)
        {
            // Refresh all data
            yield return GetProfileDataFromServer();
            OverlayManager.instance.CloseOverlay();
        }
        else
        {
            OverlayManager.instance.CloseOverlay();
            RainierManager.instance.DisplayMessage("", "purchase_not_available");
        }
    }

    /// <summary>
    /// Redeems a single tier's free or paid reward, chosen by paidReward, then shows the granted
    /// items and refreshes inventory data.
    /// </summary>
    public IEnumerator RedeemTierAndClose(int rank, bool paidReward)
    {
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("ec_receiving_rewards");
        
        ExpansionChallengeManager.RedeemTierRewardResult result = new ExpansionChallengeManager.RedeemTierRewardResult();
        yield return ExpansionChallengeManager.instance.RedeemTierRewards(rank, paidReward ? TierRewardType.Paid : TierRewardType.Free, result);
        // Closed as soon as the server responds, before success is checked, so the granting
        // overlay or the error message appears without the pending popup.
        OverlayManager.instance.CloseOverlay();

        if (result.data.success)
        {
            GetProfileDataFromManager();
            // Show item granting overlay
            yield return OverlayManager.instance.contentItemGrantingOverlay.ActivateAsync(result.data.redeemedItemData.ToArray(), "ec_receiving_rewards", ActionGroupType.EC_RewardGrants, null, Command.Obtain(() => { CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub")); })).AsIEnumerator();
            // Runs only after the overlay has finished, so the inventory and currency refresh
            // follows the reward presentation.
            yield return UpdateSystemsAfterRedeemingRewards();
        }
        else
        {
            RainierManager.instance.DisplayMessage("ec_failedredeem", "service_unexpected_server_error");
        }
    }

    /// <summary>
    /// Refreshes client caches after rewards change ownership: owned cards first, then the local
    /// card collection and the shop screen built from it, then currency, then decks; the empty
    /// callbacks discard the responses.
    /// </summary>
    IEnumerator UpdateSystemsAfterRedeemingRewards()
    {
        yield return InventoryService.GetOwnedCardsAsync(new Dictionary<string, int>(), response => { }).AsIEnumerator();
        yield return PlayerInventoryManager.instance.UpdateCardCollection().AsIEnumerator();
        RainierManager.instance._mainMenuController.shopScreenController.UpdateCardCollection();
        yield return RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync(response => { }).AsIEnumerator();
        Dictionary<string, DeckInfo> decksCache = new Dictionary<string, DeckInfo>();
        // Fills decksCache with the locally cached deck collections, which are then passed to the
        // server fetch.
        InventoryService.deck.GetCachedCollections(ref decksCache);
        yield return InventoryService.deck.GetCollectionsAsync(decksCache, response => { }, true).AsIEnumerator();
    }

    public IEnumerator CollectAll()
    {
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("ec_receiving_rewards");
        ExpansionChallengeManager.RedeemTierRewardResult result = new ExpansionChallengeManager.RedeemTierRewardResult();
        // Claims both reward tracks when the challenge pass is active and only the free track
        // otherwise; the two enum values are combined as flags.
        TierRewardType tierRewardTypes = challengePassActive ? TierRewardType.Free | TierRewardType.Paid : TierRewardType.Free;
        // Caps the claim at the challenge's rank count, for example level 130 with 125 ranks
        // redeems up to 125.
        int tierToClaimTo = Mathf.Min(highestUnlockedRank, highestTotalRanks);
        yield return ExpansionChallengeManager.instance.RedeemTierRewards(tierToClaimTo, tierRewardTypes, result);
        OverlayManager.instance.CloseOverlay();

        if (result.data.success)
        {
            GetProfileDataFromManager();
            // Show item granting overlay
            yield return OverlayManager.instance.contentItemGrantingOverlay.ActivateAsync(result.data.redeemedItemData.ToArray(), "ec_receiving_rewards", ActionGroupType.EC_RewardGrants, null, Command.Obtain(() => { CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub")); })).AsIEnumerator();
            yield return UpdateSystemsAfterRedeemingRewards();
        }
        else
        {
            RainierManager.instance.DisplayMessage("ec_failedredeem", "service_unexpected_server_error");
        }
    }

    /// <summary>
    /// The challengePassActive and highestUnlockedRank parameters shadow the properties of the same
    /// name, so this method works only from the archived values passed in by
    /// TryToCollectMissedRewards.
    /// </summary>
    public IEnumerator CollectAllFromArchivedExpansionChallenge(string expansionChallengeConfigId, string expansionId, bool challengePassActive, int highestUnlockedRank)
    {
        ExpansionChallengeManager.RedeemTierRewardResult result = new ExpansionChallengeManager.RedeemTierRewardResult();
        TierRewardType tierRewardTypes = challengePassActive ? TierRewardType.Free | TierRewardType.Paid : TierRewardType.Free;
        yield return ExpansionChallengeManager.instance.RedeemTierRewards(expansionChallengeConfigId, highestUnlockedRank, tierRewardTypes, result);
        // Nothing is shown when the redemption fails or grants no items, and in that case the
        // caller continues straight to the next archived challenge.
        if (result.data.success && result.data.redeemedItemData.Count > 0)
        {
            // if there are items, show rewards
            bool collectSelected = false;
            RewardOverlaysController.ExpansionChallengeRewardsOptions rewardOptions = new RewardOverlaysController.ExpansionChallengeRewardsOptions();
            // The rewards overlay's collect button sets this flag, which the loop below polls each
            // frame to hold the coroutine until the player presses it.
            rewardOptions.OnCallToAction = () =>
            {
                collectSelected = true;
            };
            rewardOptions.buttonText = "global_collect_rewards";
            rewardOptions.expansionId = expansionId;

            OverlayManager.instance.rewardsOverlay.Activate(result.data.redeemedItemData.ToArray(), rewardOptions);
            while (!collectSelected) { yield return null; }

            bool currencyVFXDone = false;
            // Show item granting overlay
            var itemGrantingTask = OverlayManager.instance.contentItemGrantingOverlay.ActivateAsync(result.data.redeemedItemData.ToArray(), "ec_receiving_rewards", ActionGroupType.EC_RewardGrants, null, Command.Obtain(() => { CurrencyDisplay.UpdateCurrencyDisplays(CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub")); currencyVFXDone = true; }));
            // Waits for both the granting task and the currency callback, so the next archived
            // challenge is not started while either is still pending.
            while (!itemGrantingTask.IsCompleted || !currencyVFXDone) { yield return null; }
        }
    }
    
    public IEnumerator PurchaseChallengePass(bool purchasePlus, ActionGroupType actionGroupType)
    {
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.pendingPopupOverlay);
        OverlayManager.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing");
        
        ExpansionChallengeManager.PurchaseChallengePassResult result = new ExpansionChallengeManager.PurchaseChallengePassResult();
        yield return ExpansionChallengeManager.instance.PurchaseChallengePass(result, purchasePlus, actionGroupType);
        if (result.data.success)
        {
            // Refresh all data
            yield return GetProfileDataFromServer();
            OverlayManager.instance.CloseOverlay();
        }
        else
        {
            OverlayManager.instance.CloseOverlay();
            // The error overlay is opened one frame after the pending overlay closes instead of
            // immediately; result is handed to the command and arrives as r.
            AnywhereCoroutine
                .Instance
                .YieldForFrame(true)
                .ThenExecute(Command.Obtain(this, result, (self, r) => { ShowErrorOverlay(r); }));
        }
    }

    /// <summary>
    /// Builds and opens the error overlay for a failed pass purchase, listing the missing amount
    /// per currency when funds are short and the server message otherwise.
    /// </summary>
    public static void ShowErrorOverlay(ExpansionChallengeManager.PurchaseChallengePassResult result)
    {
        switch (result.data.status)
        {
            case PurchaseProExpansionResult.Status.InsufficientFunds:
            case PurchaseProExpansionResult.Status.MissingFunds:
                System.Text.StringBuilder stringBuilderAmount = new System.Text.StringBuilder();
                System.Text.StringBuilder stringBuilderMessage = new System.Text.StringBuilder();
                // Each missing currency adds one amount line and one localized buy-more hint, for
                // example missing coins and crystals give two lines in each builder.
                foreach (KeyValuePair<CurrencyType, long> missingFund in result.data.missingFunds)
                {
                    string currencyName;
                    string seperator;
                    switch (missingFund.Key)
                    {
                        case CurrencyType.Coins:
                            currencyName = LocalizationManager.Instance.GetString("currency_coins");
                            seperator = LocalizationManager.Instance.GetString("currency_value_separator");
                            stringBuilderMessage.AppendLine(LocalizationManager.Instance.GetString("buy_more_coins"));
                            break;
                        case CurrencyType.Crystals:
                            currencyName = LocalizationManager.Instance.GetString("currency_crystals");
                            seperator = LocalizationManager.Instance.GetString("currency_value_separator");
                            stringBuilderMessage.AppendLine(LocalizationManager.Instance.GetString("buy_more_crystals"));
                            break;
                        case CurrencyType.Credits:
                            currencyName = LocalizationManager.Instance.GetString("currency_credits");
                            seperator = LocalizationManager.Instance.GetString("currency_value_separator");
                            stringBuilderMessage.AppendLine(LocalizationManager.Instance.GetString("buy_more_credits"));
                            break;
                        default:
                            stringBuilderAmount.AppendLine($"{missingFund.Key}:{missingFund.Value}");
                            // Any currency other than coins, crystals or credits throws here, so
                            // no error overlay is opened for that result.
                            throw new ArgumentOutOfRangeException();
                    }
                    // The localized separator string is used as a format pattern, with the
                    // currency name as argument 0 and the missing amount as argument 1.
                    stringBuilderAmount.AppendLine(string.Format(seperator, currencyName, missingFund.Value));
                }

                OverlayManager.instance.errorOverlay.SetErrorLocTextFormat("shop_insufficient_funds", stringBuilderAmount);
                OverlayManager.instance.errorOverlay.SetUserActionLocTextDirect(stringBuilderMessage.ToString());
                break;
            default:
                OverlayManager.instance.errorOverlay.SetErrorLocTextFormat("shop_unexpected_error", result.data.message);
                OverlayManager.instance.errorOverlay.SetUserActionLocText("service_unexpected_server_error");
                break;
        }
        
        // Reached from both branches, so an error overlay is always opened unless the currency
        // switch throws.
        OverlayManager.instance.OpenOverlay(OverlayManager.instance.errorOverlay);
    }

    public IEnumerator CompleteQuest(BaseQuestData questData, Action<SharedLogicUtils.source.Quest.Responses.CompleteQuestResponse> onCompleteQuest)
    {
        var response = new SharedLogicUtils.source.Quest.Responses.CompleteQuestResponse();
        yield return QuestManager.instance.CompleteQuest(questData, response);
        // The callback runs before the profile refresh, so it sees the quest response while this
        // object still holds the earlier profile.
        onCompleteQuest?.Invoke(response);
        yield return GetProfileDataFromServer();
    }
}
