/*
 * Scroller cell for one tier of the expansion challenge, set up by Initialize from the tier data
 * and the screen controller's server data. It picks the locked or unlocked visuals, marks the most
 * recent tier and tells the free and paid reward controllers whether their rewards are unlocked,
 * first collectable or already redeemed. RefreshCellView re-runs Initialize with the stored
 * controller, tier and rank, so Initialize must have run once first. Clicks on rewards or on the
 * locked state are passed back to the controller with this tier's rank.
 */
using EnhancedUI.EnhancedScroller;
using LANNOLIX.Localization;
using UnityEngine;

public class ExpansionChallengeTierView : EnhancedScrollerCellView
{
    public enum State { UNLOCKED, LOCKED }

    [Header("References")]
    public ExpansionChallengeRewardController freeProductReward;
    public ExpansionChallengeRewardController paidProductReward;
    public string indexLocID_Portrait;
    public string indexLocID_Landscape;
    public LocText indexTxt_Locked;
    public LocText indexTxt_Unlocked;
    public GameObject unlockedStateHolder;
    public GameObject lockedStateHolder;
    public GameObject tiersLockedPointHolder;

    public int rank { get; private set; }
    /// <summary>
    /// A reward counts as collected when its controller reports it collected or empty;
    /// collectedAllRewards needs both tracks.
    /// </summary>
    public bool collectedFreeReward => freeProductReward.collectedOrEmpty;
    public bool collectedPaidReward => paidProductReward.collectedOrEmpty;
    public bool collectedAllRewards => collectedFreeReward && collectedPaidReward;
    State currentState;
    HUBExpansionChallengeScreenController controller;
    SharedLogicUtils.source.DataTypes.ExpansionChallenge.ExpansionTier tier;

    public void Initialize(HUBExpansionChallengeScreenController controller, SharedLogicUtils.source.DataTypes.ExpansionChallenge.ExpansionTier tier, int index)
    {
        this.controller = controller;
        this.tier = tier;
        this.rank = index;

        // Picks the rank label format by aspect ratio and writes it to both the locked and
        // unlocked labels, so either holder shows the same rank.
        if (GameManager.IsLandscapeAspectRatio())
        {
            indexTxt_Locked.SetTextByIDFormat(indexLocID_Landscape, index);
            indexTxt_Unlocked.SetTextByIDFormat(indexLocID_Landscape, index);
        }
        else
        {
            indexTxt_Locked.SetTextByIDFormat(indexLocID_Portrait, index);
            indexTxt_Unlocked.SetTextByIDFormat(indexLocID_Portrait, index);
        }


        // In horizontal mode the marker goes on the tier after the highest unlocked rank,
        // otherwise on that rank itself, for example rank 10 marks tier 11 horizontally and tier
        // 10 otherwise.
        bool isRecentTier = ((controller.tiers.viewMode == ExpansionChallengeTiersController.Mode.HORIZONTAL ? controller.serverData.highestUnlockedRank + 1 : controller.serverData.highestUnlockedRank) == index);

        tiersLockedPointHolder.SetActive(isRecentTier);
        // A tier is unlocked when its index is at or below the highest unlocked rank, so index 0
        // counts as unlocked even before a profile is loaded.
        bool unlocked = controller.serverData.highestUnlockedRank >= index;
        currentState = unlocked ? State.UNLOCKED : State.LOCKED;
        unlockedStateHolder.SetActive(unlocked);
        lockedStateHolder.SetActive(!unlocked);


        // Check if the free/paid rewards have been redeemed already
        bool freeTierRedeemed = false;
        bool paidTierRedeemed = false;
        SharedLogicUtils.source.DataTypes.ExpansionChallenge.ExpansionChallengeTierRewardsProgress adaptedChallengeTierRewardsProgress = (controller.serverData.highestRedeemedRank);
        if (adaptedChallengeTierRewardsProgress != null)
        {
            // Claimed tiers count upward, so claimedFreeTier 5 marks ranks 0 through 5 as
            // redeemed; with no progress record neither track is marked redeemed.
            if (adaptedChallengeTierRewardsProgress.claimedFreeTier >= rank)
                freeTierRedeemed = true;
            if (adaptedChallengeTierRewardsProgress.claimedPaidTier >= rank)
                paidTierRedeemed = true;
        }

        freeProductReward.Initialize(this, tier.freeTierRewardIds, unlocked, rank == controller.tiers.FirstCollectableFreeTier, freeTierRedeemed);
        // The paid controller also receives whether the challenge pass is active, which the free
        // controller is not given.
        paidProductReward.Initialize(this, tier.paidTierRewardIds, unlocked, rank == controller.tiers.FirstCollectablePaidTier, paidTierRedeemed, controller.serverData.challengePassActive);
    }

    public void Deinitialize()
    {
        freeProductReward.Deinitialize();
        paidProductReward.Deinitialize();
    }

    public override void RefreshCellView()
    {
        base.RefreshCellView();
        Initialize(controller, tier, rank);
    }

	public void OnClickReward(ExpansionChallengeRewardController rewardController, bool paidReward)
    {
        // Sends the reward set together with whether this tier is unlocked and already collected,
        // leaving the controller to decide between redeeming, unlocking or ignoring the click.
        controller.OnClickCollectReward(rewardController.itemSet, rank, currentState == State.UNLOCKED, rewardController.collected, paidReward);
    }

    public void OnClickLocked()
    {
        controller.OnClickUnlockTier(rank);
    }
}
