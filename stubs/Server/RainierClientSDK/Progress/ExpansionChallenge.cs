// Stand-in for the game server's client SDK: the expansion challenge (pass, tiers, XP) profile kept by the StandInServer.
using System;
using System.Collections.Generic;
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
        /// <summary>The pass is paid in hard currency at the price the server holds for it; with no price, or short funds, it is refused.</summary>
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
            return Task.FromResult(new PurchaseProExpansionResult { status = PurchaseProExpansionResult.Status.Success });
        }

        public static Task<PurchaseTierResponse> PurchaseTier(int tierLevel, ActionGroupType actionGroup, Action<ErrorResponse> onError)
        {
            return Task.FromResult(new PurchaseTierResponse { success = false });
        }

        public static Task<RedeemExpansionResult> RedeemTierRewardsForExpansionChallenge(string challengeId, int tierLevel, TierRewardType rewardType, Action<ErrorResponse> onError, bool grant)
        {
            return Task.FromResult(Result<RedeemExpansionResult>());
        }
    }
}
