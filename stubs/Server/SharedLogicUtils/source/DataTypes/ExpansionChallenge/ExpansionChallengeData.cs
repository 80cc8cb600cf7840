// Stand-in for the shared logic library: an expansion challenge, its tiers and the player's progress in it.
using System.Collections.Generic;

namespace SharedLogicUtils.source.DataTypes.ExpansionChallenge
{
    public class ExpansionTier
    {
        public List<string> freeTierRewardIds = new List<string>();
        public List<string> paidTierRewardIds = new List<string>();
    }

    public class ExpansionChallengeData
    {
        public string serverId;
        public string expansionId;
        public string bannerAssetName;
        public string endDate;
        public string expansionPassItemId;
        public string expansionPassPlusItemId;
        public string tierUnlockItemId;
        public int maxFreeTierLevel;
        public ARGBColor _primaryColor;
        public List<ExpansionTier> expansionTiers = new List<ExpansionTier>();
    }

    public class ExpansionChallengeTierRewardsProgress
    {
        public int currentUnlockedTier;
        public int claimedFreeTier = -1;
        public int claimedPaidTier = -1;
        public bool hasProExpansion;
    }

    public class ExpansionChallengeProfileData
    {
        public string currentExpansionChallengeId;
        public int currentLevel;
        public int xpPerLevel;
        public int expansionChallengeTotalXP;
        public int expansionChallengePendingMatchXP;
        public bool hasChallengePass;
        public bool welcomeSeen;
        public Dictionary<string, ExpansionChallengeTierRewardsProgress> rewardsProgress = new Dictionary<string, ExpansionChallengeTierRewardsProgress>();

        public ExpansionChallengeTierRewardsProgress GetRewardsProgressById(string challengeId)
        {
            if (challengeId == null)
            {
                return null;
            }
            if (!rewardsProgress.TryGetValue(challengeId, out var progress))
            {
                progress = new ExpansionChallengeTierRewardsProgress();
                rewardsProgress[challengeId] = progress;
            }
            return progress;
        }

        public ExpansionChallengeTierRewardsProgress GetCurrentRewardsProgress() => GetRewardsProgressById(currentExpansionChallengeId);
    }
}
