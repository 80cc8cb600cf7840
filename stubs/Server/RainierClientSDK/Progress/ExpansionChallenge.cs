// Stand-in for the game server's client SDK: the expansion challenge (pass, tiers, XP) profile kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using StandInServer;

namespace RainierClientSDK.source.ExpansionChallenge
{
    public class ExpansionChallengeProfileDataResult
    {
        public bool success;
        public ExpansionChallengeProfileData profileData;
    }

    public class ExpansionChallengeArchiveAndProfileDataResult : ExpansionChallengeProfileDataResult
    {
        public IReadOnlyList<string> archivedChallenges = new List<string>();
    }

    public class AddXPToCurrentExpansionChallengeResult : ExpansionChallengeProfileDataResult
    {
    }

    public struct PurchaseProExpansionResult
    {
        public enum Status
        {
            Success,
            InsufficientFunds,
            MissingFunds,
            ServerError
        }

        public bool success => status == Status.Success;
        public Status status;
        public string message;
        public Dictionary<CurrencyType, long> missingFunds;
    }

    public class RedeemExpansionResult : ExpansionChallengeProfileDataResult
    {
        public List<ItemData> redeemedItemData = new List<ItemData>();
    }

    public static class ExpansionChallenge
    {
        private static ExpansionChallengeProfileData Profile => LocalServer.Instance.ExpansionProfile;

        private static T Result<T>() where T : ExpansionChallengeProfileDataResult, new()
        {
            return new T { success = true, profileData = Profile };
        }

        public static Task<ExpansionChallengeProfileDataResult> GetExpansionChallengeProfileData(Action<ErrorResponse> onError)
        {
            return Task.FromResult(Result<ExpansionChallengeProfileDataResult>());
        }

        public static Task<ExpansionChallengeArchiveAndProfileDataResult> GetUpdatedExpansionChallengeArchiveAndProfileData(Action<ErrorResponse> onError)
        {
            return Task.FromResult(Result<ExpansionChallengeArchiveAndProfileDataResult>());
        }

        public static Task<ExpansionChallengeProfileDataResult> SetExpansionChallengeWelcomeSeen(bool seen, Action<ErrorResponse> onError)
        {
            Profile.welcomeSeen = seen;
            return Task.FromResult(Result<ExpansionChallengeProfileDataResult>());
        }

        public static Task<AddXPToCurrentExpansionChallengeResult> AwardXPFromMatchToExpansionChallenge(Action<ErrorResponse> onError)
        {
            Profile.expansionChallengeTotalXP += Profile.expansionChallengePendingMatchXP;
            Profile.expansionChallengePendingMatchXP = 0;
            return Task.FromResult(Result<AddXPToCurrentExpansionChallengeResult>());
        }

        // The pass price lives in the game's item-set config, which the client checks before calling.
        /// <summary>The pass is paid in hard currency at the price the server holds for it, and the current challenge's progress keeps it; with no price, or short funds, it is refused.</summary>
        public static Task<PurchaseProExpansionResult> PurchaseProExpansionPass(Action<ErrorResponse> onError, bool withPlus, ActionGroupType actionGroup)
        {
            var server = LocalServer.Instance;
            if (!server.ExpansionPassHardCost.TryGetValue(withPlus, out long cost))
            {
                onError?.Invoke(new ErrorResponse());
                return Task.FromResult(new PurchaseProExpansionResult { status = PurchaseProExpansionResult.Status.ServerError });
            }
            server.Currencies.TryGetValue(CurrencyType.Hard, out long balance);
            if (balance < cost)
                return Task.FromResult(new PurchaseProExpansionResult
                {
                    status = PurchaseProExpansionResult.Status.InsufficientFunds,
                    missingFunds = new Dictionary<CurrencyType, long> { [CurrencyType.Hard] = cost - balance }
                });
            server.Currencies[CurrencyType.Hard] = balance - cost;
            Profile.hasChallengePass = true;
            var progress = Profile.GetCurrentRewardsProgress();
            if (progress != null)
                progress.hasProExpansion = true;
            return Task.FromResult(new PurchaseProExpansionResult { status = PurchaseProExpansionResult.Status.Success });
        }

        /// <summary>Unlocks the tiers up to tierLevel, each paid at the tier price the server holds; refused (with what is missing) when funds are short.</summary>
        public static Task<PurchaseTierResponse> PurchaseTier(int tierLevel, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            var progress = Profile.GetCurrentRewardsProgress();
            int tiers = progress == null ? 0 : tierLevel - progress.currentUnlockedTier;
            if (tiers <= 0 || server.TierPrice.Count == 0)
            {
                onError?.Invoke(new ErrorResponse(404, tiers <= 0 ? $"tier {tierLevel} is already unlocked" : "tiers have no price"));
                return Task.FromResult(new PurchaseTierResponse { success = false, currentXP = Profile.expansionChallengeTotalXP });
            }
            if (!server.Charge(server.TierPrice.ToDictionary(p => p.Key, p => p.Value * tiers), out var missing))
            {
                onError?.Invoke(new ErrorResponse(402, "insufficient funds: " + string.Join(", ", missing.Select(m => $"{m.Value} {m.Key}"))));
                return Task.FromResult(new PurchaseTierResponse { success = false, currentXP = Profile.expansionChallengeTotalXP });
            }
            progress.currentUnlockedTier = tierLevel;
            Profile.currentLevel = Math.Max(Profile.currentLevel, tierLevel);
            Profile.expansionChallengeTotalXP = Math.Max(Profile.expansionChallengeTotalXP, tierLevel * Profile.xpPerLevel);
            return Task.FromResult(new PurchaseTierResponse { success = true, currentXP = Profile.expansionChallengeTotalXP });
        }

        /// <summary>
        /// Grants the rewards of the unlocked tiers up to tierLevel not yet claimed, of the kinds asked for (paid ones with the pass),
        /// from the challenge's config document; a tier not yet unlocked is refused.
        /// </summary>
        public static Task<RedeemExpansionResult> RedeemTierRewardsForExpansionChallenge(string challengeId, int tierLevel, TierRewardType rewardType, Action<ErrorResponse> onError, bool grant)
        {
            var server = LocalServer.Instance;
            var progress = Profile.GetRewardsProgressById(challengeId);
            var challenge = challengeId == null ? null : server.ConfigLoader.GetCachedValue<ExpansionChallengeData>(challengeId, "data", null);
            if (progress == null || challenge == null || tierLevel > progress.currentUnlockedTier)
            {
                onError?.Invoke(new ErrorResponse(404, $"tier {tierLevel} of '{challengeId}' is not unlocked"));
                return Task.FromResult(new RedeemExpansionResult { success = false, profileData = Profile });
            }
            var result = Result<RedeemExpansionResult>();
            int last = Math.Min(tierLevel, challenge.expansionTiers.Count - 1);
            if (rewardType.HasFlag(TierRewardType.Free))
            {
                for (int tier = progress.claimedFreeTier + 1; tier <= last; tier++)
                    result.redeemedItemData.AddRange(challenge.expansionTiers[tier].freeTierRewardIds.Where(id => id != "-").SelectMany(server.GrantItemSet));
                progress.claimedFreeTier = Math.Max(progress.claimedFreeTier, last);
            }
            if (rewardType.HasFlag(TierRewardType.Paid) && (Profile.hasChallengePass || progress.hasProExpansion))
            {
                for (int tier = progress.claimedPaidTier + 1; tier <= last; tier++)
                    result.redeemedItemData.AddRange(challenge.expansionTiers[tier].paidTierRewardIds.Where(id => id != "-").SelectMany(server.GrantItemSet));
                progress.claimedPaidTier = Math.Max(progress.claimedPaidTier, last);
            }
            return Task.FromResult(result);
        }
    }
}
