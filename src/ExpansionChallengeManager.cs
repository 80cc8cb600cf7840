using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using RainierClientSDK.source.Commerce;
using RainierClientSDK.source.ExpansionChallenge;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Commerce;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using UnityEngine;

/// <summary>
/// A persistant data manager for the Expansion Challenge system.
/// This system provides data/status for a known list of challenges.
/// </summary>
public class ExpansionChallengeManager : ManagerSingleton<ExpansionChallengeManager> {
    public override List<Type> Dependencies => new List<Type>() { typeof(NetworkManager) };
    public class UpdatedArchiveAndProfileResult {
        public ExpansionChallengeArchiveAndProfileDataResult data;
    }

    public class ExpansionChallengeDataResult {
        public ExpansionChallengeData data;
    }

    public class PurchaseChallengePassResult {
        public PurchaseProExpansionResult data;
    }

    public class ExpansionProfileDataResult {
        public ExpansionChallengeProfileDataResult data;
    }

    public class AddXPToCurrentExpansionChallengeResult {
        public RainierClientSDK.source.ExpansionChallenge.AddXPToCurrentExpansionChallengeResult data;
    }

    public class RedeemTierRewardResult {
        public RedeemExpansionResult data;
    }

    public class PurchaseTierResult {
        public PurchaseTierResponse data;
    }

    private readonly Queue<Guid> _requestQueue = new Queue<Guid>();

    /// <summary>
    /// Action for pro update
    /// </summary>
    public Action OnUpdateProfile;

    /// <summary>
    /// Indicates whether the profile data has been initialized with a valid current expansion challenge ID.
    /// Returns true if ProfileData is not null and currentExpansionChallengeId has a value.
    /// </summary>
    public bool IsProfileDataValid => ProfileData != null && ProfileData.currentExpansionChallengeId != null;

    public bool isInitialized { get; private set; }

    public ExpansionChallengeProfileData ProfileData { get; private set; }

    public IReadOnlyList<string> ArchivedChallenges { get; private set; }

    public ExpansionChallengeData LoadedChallengeData { get; private set; }

    /// <summary>
    /// Coroutine
    /// </summary>
    protected override IEnumerator Initialize()
    {
        // Other systems can poll isInitialized; it stays false until the first archive and profile
        // load finishes, even if that load failed.
        isInitialized = false;

        // ... do any async setup that is needed without blocking the loading screen!
        yield return UpdateArchiveProfileAndChallengeData();
        isInitialized = true;
    }

    /// <summary>
    /// Calculates the number of rewards available for collection within an expansion challenge based on the player's progress.
    /// </summary>
    /// <param name="profileData">The player's expansion challenge profile data, defaults to ProfileData if not provided</param>
    /// <param name="expansionChallengeData">The expansion challenge configuration data, defaults to LoadedChallengeData if not provided</param>
    /// <returns>A TierRewardsInfo struct containing the count of collectible rewards and the first available free/paid reward tiers</returns>
    public TierRewardsInfo GetTierRewardsInfoForExpansionChallenge(ExpansionChallengeProfileData profileData = null,
        ExpansionChallengeData expansionChallengeData = null)
    {
        if (profileData == null)
        {
            profileData = ProfileData;
        }

        if (expansionChallengeData == null)
        {
            expansionChallengeData = LoadedChallengeData;
        }

        TierRewardsInfo tierRewardsInfo;
        tierRewardsInfo.NumberOfCollectableRewards = 0;
        // int.MaxValue means no collectable tier was found; callers should check for it before
        // using these fields as indices.
        tierRewardsInfo.FirstCollectableFreeTier = int.MaxValue;
        tierRewardsInfo.FirstCollectablePaidTier = int.MaxValue;

        // Check if we have the data we require
        if (profileData != null && expansionChallengeData != null)
        {
            // Get our current expansion challenge details
            List<ExpansionTier> tiers = expansionChallengeData.expansionTiers;
            ExpansionChallengeTierRewardsProgress currentExpansionTierProgress =
                profileData.GetRewardsProgressById(expansionChallengeData.serverId);

            // We'll search from where the first missed reward is up to the highest unlocked tier
            if (currentExpansionTierProgress != null)
            {
                // Start after the lower of the two claimed tiers, so both tracks are scanned from
                // their earliest unclaimed tier. Without the pro pass the paid track is ignored by
                // using int.MaxValue. Example: claimedFree 3, claimedPaid 1 with pro gives a start
                // of 2; without pro it gives 4.
                int missedRewardsStart =
                    Mathf.Min(currentExpansionTierProgress.claimedFreeTier,
                        currentExpansionTierProgress.hasProExpansion ? currentExpansionTierProgress.claimedPaidTier : int.MaxValue) + 1;
                // Stops at the highest unlocked tier and never indexes past the configured tier
                // list, even if the profile reports more tiers unlocked than the config holds.
                for (int i = missedRewardsStart; i <= currentExpansionTierProgress.currentUnlockedTier && i < expansionChallengeData.expansionTiers.Count; i++)
                {
                    // Check if we have claimed this reward or not
                    if (tiers[i].freeTierRewardIds != null && tiers[i].freeTierRewardIds.Count != 0 && tiers[i].freeTierRewardIds[0] != "-")
                    {
                        // Needed because the scan can start below claimedFreeTier when the paid
                        // track lags behind.
                        if (i > currentExpansionTierProgress.claimedFreeTier)
                        {
                            tierRewardsInfo.NumberOfCollectableRewards++;
                            if (i < tierRewardsInfo.FirstCollectableFreeTier)
                            {
                                tierRewardsInfo.FirstCollectableFreeTier = i;
                            }
                        }
                    }

                    // Additionally check for any uncollected Pro Tier rewards buffered into the total count for the icon display
                    if (currentExpansionTierProgress.hasProExpansion)
                    {
                        if (tiers[i].paidTierRewardIds != null && tiers[i].paidTierRewardIds.Count != 0 && tiers[i].paidTierRewardIds[0] != "-")
                        {
                            if (i > currentExpansionTierProgress.claimedPaidTier)
                            {
                                tierRewardsInfo.NumberOfCollectableRewards++;
                                if (i < tierRewardsInfo.FirstCollectablePaidTier)
                                {
                                    tierRewardsInfo.FirstCollectablePaidTier = i;
                                }
                            }
                        }
                    }
                }
            }
        }

        return tierRewardsInfo;
    }

    /// <summary>
    /// Update profile and archive data, and expansion data if the current challenge ID changes or none is loaded.
    /// </summary>
    public IEnumerator UpdateArchiveProfileAndChallengeData()
    {
        // An empty string stands for no earlier profile, so the first successful load always
        // differs and triggers a config fetch.
        var previousExpansionChallengeId = ProfileData != null ? ProfileData.currentExpansionChallengeId : "";
        yield return GetUpdatedArchiveAndProfileData();
        // Challenge config is refetched only when the current challenge ID changes or no config is
        // loaded yet, which avoids reloading settings on every profile refresh.
        if (ProfileData != null && (!string.Equals(previousExpansionChallengeId, ProfileData.currentExpansionChallengeId) || LoadedChallengeData == null))
        {
            yield return GetCurrentExpansionChallengeData();
        }
    }

    /// <summary>
    /// WaitForTurn() is used by other methods to implement a FIFO queue.
    /// This prevents calls to the server from interfering with each other.
    /// Calling methods are responsible for dequeing the task from the queue when complete.
    /// </summary>
    private IEnumerator WaitForTurn(string source)
    {
        var guid = Guid.NewGuid();
        _requestQueue.Enqueue(guid);
        // Every caller enqueues a fresh Guid and only proceeds once it reaches the head, so server
        // calls run strictly in arrival order. A caller that never dequeues blocks every later
        // caller forever, and Peek throws if the queue is emptied by an extra Dequeue while others
        // still wait.
        while (_requestQueue.Peek() != guid)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Gets profile data for the specified user and populates ProfileData.
    /// </summary>
    private IEnumerator GetUpdatedArchiveAndProfileData(UpdatedArchiveAndProfileResult result = null)
    {
        // The label passed here is not used by WaitForTurn; it only names the caller.
        yield return WaitForTurn($"{nameof(GetUpdatedArchiveAndProfileData)}()");

        var getUpdatedArchiveAndDataTask = ExpansionChallenge.GetUpdatedExpansionChallengeArchiveAndProfileData(OnQueryServiceError);
        while (!getUpdatedArchiveAndDataTask.IsCompleted) yield return null;

        if (!getUpdatedArchiveAndDataTask.IsFaulted)
        {
            // The raw result is handed back even when success is false, so callers can inspect the
            // failure; shared state is replaced only on success.
            if (result != null) result.data = getUpdatedArchiveAndDataTask.Result;
            if (getUpdatedArchiveAndDataTask.Result != null && getUpdatedArchiveAndDataTask.Result.success)
            {
                ArchivedChallenges = getUpdatedArchiveAndDataTask.Result.archivedChallenges;
                ProfileData = getUpdatedArchiveAndDataTask.Result.profileData;
                OnUpdateProfile?.Invoke();
            }
        }

        // This dequeue runs whether the task faulted or not; each queued method must reach exactly
        // one Dequeue after its WaitForTurn, or the queue stalls.
        _requestQueue.Dequeue();
    }

    public IEnumerator GetChallengeData(string expansionChallengeConfigId, ExpansionChallengeDataResult result)
    {
        // Not queued through WaitForTurn, so this config read can overlap queued server calls.
        // Errors are ignored, and result.data stays unchanged on a fault.
        var getDataTask = ConfigManager.GetDataFromConfigAsync<ExpansionChallengeData>(expansionChallengeConfigId, "data", (ErrorResponse response) => { });
        while (!getDataTask.IsCompleted) yield return null;
        if (!getDataTask.IsFaulted)
        {
            result.data = getDataTask.Result;
        }
    }

    private IEnumerator GetCurrentExpansionChallengeData()
    {
        var result = new ExpansionChallengeDataResult();
        yield return GetChallengeData(ProfileData.currentExpansionChallengeId, result);
        // Set even when the fetch failed, so LoadedChallengeData can become null and reward counts
        // then return zero.
        LoadedChallengeData = result.data;
    }

    public IEnumerator GetProfileData()
    {
        yield return WaitForTurn($"{nameof(GetProfileData)}()");

        var getDataTask = ExpansionChallenge.GetExpansionChallengeProfileData(OnQueryServiceError);
        while (!getDataTask.IsCompleted) yield return null;
        if (!getDataTask.IsFaulted)
        {
            if (getDataTask.Result != null && getDataTask.Result.success)
            {
                ProfileData = getDataTask.Result.profileData;
                OnUpdateProfile?.Invoke();
            }
        }

        _requestQueue.Dequeue();
    }

    public IEnumerator SetWelcomeSeen(bool welcomeSeen)
    {
        yield return WaitForTurn($"{nameof(SetWelcomeSeen)}()");

        var setWelcomeTask = ExpansionChallenge.SetExpansionChallengeWelcomeSeen(welcomeSeen, OnQueryServiceError);
        while (!setWelcomeTask.IsCompleted) yield return null;
        if (!setWelcomeTask.IsFaulted)
        {
            if (setWelcomeTask.Result != null && setWelcomeTask.Result.success)
            {
                ProfileData = setWelcomeTask.Result.profileData;
                OnUpdateProfile?.Invoke();
            }
        }

        _requestQueue.Dequeue();
    }

    /// <summary>
    /// Purchase the challenge pass.
    /// </summary>
    public IEnumerator PurchaseChallengePass(PurchaseChallengePassResult result, bool withPlus, ActionGroupType actionGroupType) {
        // Requires LoadedChallengeData to be loaded; the item set chosen depends on whether the
        // plus variant is bought.
        var itemSetId = withPlus ? LoadedChallengeData.expansionPassPlusItemId : LoadedChallengeData.expansionPassItemId;

        // Funds are checked client-side against the cached balances before any server call, so a
        // shortfall returns early without entering the queue.
        if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(itemSetId, out var itemSet)) {
            // Calculate missing funds client-side
            var missingFunds = new Dictionary<CurrencyType, long>();

            var curCurrency = Commerce.GetCachedCurrency();
            // A missing currency entry leaves the balance at 0, so the full cost counts as
            // missing.
            curCurrency.TryGetValue(CurrencyType.HardCurrency, out long hardBalance);
            long costDelta = itemSet.costs.hard - hardBalance;
            if (costDelta > 0) {
                missingFunds[CurrencyType.HardCurrency] = costDelta;
            }

            curCurrency.TryGetValue(CurrencyType.SoftCurrency, out long softBalance);
            costDelta = itemSet.costs.soft - softBalance;
            if (costDelta > 0) {
                missingFunds[CurrencyType.SoftCurrency] = costDelta;
            }

            curCurrency.TryGetValue(CurrencyType.TradeCurrency, out long tradeBalance);
            costDelta = itemSet.costs.trade - tradeBalance;
            if (costDelta > 0) {
                missingFunds[CurrencyType.TradeCurrency] = costDelta;
            }

            if (missingFunds.Count > 0) {
                // Error out now if we are missing funds
                result.data.missingFunds = missingFunds;
                result.data.status = PurchaseProExpansionResult.Status.MissingFunds;
                result.data.message = "Client side check for funds failed. Not enough Currency.";
                yield break;
            }
        } else {
            // This should not ever happen unless we typo in our config
            result.data.status = PurchaseProExpansionResult.Status.ServerError;
            result.data.message = $"Client side lookup of the ItemSet failed. ({itemSetId}) was not found.";
            yield break;
        }

        // Queued only after the funds check, so both early exits skip both enqueue and dequeue.
        yield return WaitForTurn($"{nameof(PurchaseChallengePass)}(withPlus:{withPlus})");
        var purchaseChallengePassTask = ExpansionChallenge.PurchaseProExpansionPass(OnQueryServiceError, withPlus, actionGroupType);
        while (!purchaseChallengePassTask.IsCompleted) yield return null;

        // Currency is refreshed after the purchase whatever the outcome, so the cached balances
        // reflect any charge before the next client-side check.
        var getCurrencyTask = Commerce.GetCurrencyAsync(response => { });
        while (!getCurrencyTask.IsCompleted) yield return null;

        if (!purchaseChallengePassTask.IsFaulted) {
            if (purchaseChallengePassTask.Result.success) {
                // Only the flag is set locally instead of reloading the whole profile.
                ProfileData.hasChallengePass = true;
                OnUpdateProfile?.Invoke();
            }
            result.data = purchaseChallengePassTask.Result;
        }
        _requestQueue.Dequeue();
    }

    /// <summary>
    /// Redeem tier rewards.
    /// </summary>
    public IEnumerator RedeemTierRewards(string challengeId, int tierLevel, TierRewardType tierRewardType,
        RedeemTierRewardResult result)
    {
        yield return WaitForTurn($"{nameof(RedeemTierRewards)}(challengeId:{challengeId}, tierLevel:{tierLevel}, " +
                                 $"tierRewardType:{tierRewardType})");
        var redeemTierRewardsTask = ExpansionChallenge.RedeemTierRewardsForExpansionChallenge(challengeId, tierLevel, tierRewardType,
            OnQueryServiceError, false);

        while (!redeemTierRewardsTask.IsCompleted) yield return null;
        if (!redeemTierRewardsTask.IsFaulted)
        {
            if (redeemTierRewardsTask.Result.success)
            {
                ProfileData = redeemTierRewardsTask.Result.profileData;
                OnUpdateProfile?.Invoke();
            }

            result.data = redeemTierRewardsTask.Result;
        }

        _requestQueue.Dequeue();
    }

    /// <summary>
    /// Redeem tiered rewards.
    /// </summary>
    public IEnumerator RedeemTierRewards(int tierLevel, TierRewardType tierRewardType, RedeemTierRewardResult result)
    {
        // Uses the current challenge ID, so ProfileData must be loaded first.
        yield return RedeemTierRewards(ProfileData.currentExpansionChallengeId, tierLevel, tierRewardType, result);
    }

    /// <summary>
    /// Purchase a tier.
    /// </summary>
    public IEnumerator PurchaseTier(int tierLevel, ActionGroupType actionGroupType, PurchaseTierResult result)
    {
        yield return WaitForTurn($"{nameof(PurchaseTier)}(tierLevel:{tierLevel})");
        var purchaseTierTask = ExpansionChallenge.PurchaseTier(tierLevel, actionGroupType, OnQueryServiceError);
        while (!purchaseTierTask.IsCompleted) yield return null;

        var getCurrencyTask = Commerce.GetCurrencyAsync(response => { });
        while (!getCurrencyTask.IsCompleted) yield return null;

        if (!purchaseTierTask.IsFaulted) {
            if (purchaseTierTask.Result.success) {
                // Only total XP is updated locally; the tier follows from the XP the server
                // returns.
                ProfileData.expansionChallengeTotalXP = purchaseTierTask.Result.currentXP;
                OnUpdateProfile?.Invoke();
            }
            result.data = purchaseTierTask.Result;
        }
        _requestQueue.Dequeue();
    }

    /// <summary>
    /// Service errors are deliberately swallowed; failures show up only through a faulted task or a
    /// false success flag.
    /// </summary>
    private static void OnQueryServiceError(ErrorResponse response) { }

    /// <summary>
    /// Stores the number of available collectable rewards and the first tier available for collection.
    /// </summary>
    public struct TierRewardsInfo
    {
        /// <summary>
        /// Number of collectable rewards available for collection.
        /// </summary>
        public int NumberOfCollectableRewards;

        /// <summary>
        /// The first collectable free tier reward available for collection.
        /// </summary>
        public int FirstCollectableFreeTier;

        /// <summary>
        /// The first collectable paid tier reward available for collection.
        /// </summary>
        public int FirstCollectablePaidTier;
    }
}
