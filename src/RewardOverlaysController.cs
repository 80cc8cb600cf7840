/*
 * Shows reward screens. Activate merges duplicate rewards, fills and shows the generic overlay,
 * then activates at most one custom view chosen by the options type and hides the rest. The view
 * is found by mapping the options type to a view type and searching customViews for a component of
 * that type, and the index found is cached per options type. CloseScreen re-enables the top
 * controller, deactivates the active overlay and, on submit, runs the active view's call to
 * action. The nested option classes carry the per-screen settings that each view casts to.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SharedLogicUtils.source.DataTypes;
using System;
using System.Collections.ObjectModel;

public class RewardOverlaysController : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    ContentItemRewardOverlay genericRewardsOverlay;
    [SerializeField]
    RewardOverlayCustomView[] customViews;
    [SerializeField]
    GameObject defaultButtonHolder;
    [SerializeField]
    GameObject boosterOddsButton;

    /// <summary>
    /// Pairs each options type with the view component that reads it; options types not listed get
    /// no custom view.
    /// </summary>
    readonly Dictionary<Type, Type> optionsToViewMap = new Dictionary<Type, Type>
    {
        { typeof(SingleTierRewardsOptions), typeof(SingleTierCustomView)},
        { typeof(MultiTierRewardOptions), typeof(MultiTierCustomView)},
        { typeof(UnlockTierRewardsOptions), typeof(UnlockTierCustomView)},
        { typeof(LevelUpRewardOptions), typeof(LevelUpCustomView)},
        { typeof(ExpansionChallengeRewardsOptions), typeof(ExpansionChallengeRewardsCustomView)},
        { typeof(LeagueRewardOptions), typeof(LeagueRewardsCustomView)},
        { typeof(SeasonRewardOptions), typeof(SeasonRewardsCustomView)},
    };
    /// <summary>
    /// Index into customViews per options type; it is filled only when a matching view is found, so
    /// misses are searched again on each call.
    /// </summary>
    Dictionary<Type, int> cachedOptionsTypeToIndexMap = new Dictionary<Type, int>();

    public OverlayScreenGroup activeOverlay { get; private set; }
    public RewardOverlayCustomView activeCustomView { get; private set; }

    public void CloseScreen(bool submit)
    {
        // Undoes the AllowTopController(showCloseButton) call made in Activate.
        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(true);

        activeOverlay?.Deactivate();
        if (submit)
        {
            activeCustomView?.OnCallToAction();
        }
    }

    void GenericActivate(OverlayScreenGroup screenGroup, ItemData[] rewardData)
    {
        activeOverlay = screenGroup;

        // The booster odds button is shown only if at least one reward is a
        // FULL_RANDOM_MULTI_BOOSTER.
        boosterOddsButton.SetActive(false);
        foreach (var it in rewardData)
        {
            if (it.itemType == ItemData.ItemType.FULL_RANDOM_MULTI_BOOSTER)
            {
                boosterOddsButton.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Activates the view at customViewI and deactivates every other one; an index of -1 or out of
    /// range deactivates all of them and leaves activeCustomView null.
    /// </summary>
    void ActivateCustomView(int customViewI, ItemData[] rewardData, RewardOptions options)
    {
        activeCustomView = null;
        for (int i = 0; i < customViews.Length; i++)
        {
            if (customViewI == i)
            {
                activeCustomView = customViews[i];
                customViews[i].Activate(rewardData, options);
                // Overrides the default button visibility that Activate just set to true.
                defaultButtonHolder.SetActive(customViews[i].useDefaultButton);
            }
            else
            {
                customViews[i].Deactivate();
            }
        }
    }

    public ItemData[] GetCombinedItems(ItemData[] incomingItems)
    {
        // Keyed by GetUniqueID, so soft, hard and trade currency entries merge into one entry per
        // type and other items merge by clientId. Example: soft 100, soft 50 and card X twice give
        // two entries, soft 150 and X with both amounts added.
        var combinedRewards = new Dictionary<string, ItemData>();
        for (var i = 0; i < incomingItems.Length; i++)
        {
            ItemData data = incomingItems[i];
            string uniqueID = GetUniqueID(data);

            if (combinedRewards.TryGetValue(uniqueID, out ItemData value))
            {
                string newID = GetUniqueID(value);
                value.amount += data.amount;
                combinedRewards[newID] = value;
            }
            else
            {
                combinedRewards.Add(uniqueID, data);
            }
        }

        return combinedRewards.Values.ToArray();
    }

    /// <summary>
    /// Each currency type gets a fixed key, so the clientIds of currency items are ignored; every
    /// other item is keyed by its clientId.
    /// </summary>
    public string GetUniqueID(ItemData item)
    {
        var type = item.itemType;
        if (type == ItemData.ItemType.SoftCurrency)
        {
            return "SF";
        }
        else if (type == ItemData.ItemType.HardCurrency)
        {
            return "HF";
        }
        else if (type == ItemData.ItemType.TradeCurrency)
        {
            return "TF";
        }
        return item.clientId;
    }

    public void Activate<OptionT>(ItemData[] rewardData, OptionT options, bool showCloseButton = true) where OptionT : RewardOptions
    {
        // Combine rewards
        rewardData = GetCombinedItems(rewardData);

        ManagerSingleton<RainierManager>.instance._mainMenuController.AllowTopController(showCloseButton);

        GenericActivate(genericRewardsOverlay, rewardData);
        genericRewardsOverlay.Activate(rewardData, options, showCloseButton);
        // Set before the custom view is chosen, which may hide it again.
        defaultButtonHolder.SetActive(true);

        // The generic type argument, not the runtime type of options, selects the view, so a call
        // made with a variable typed as RewardOptions finds no custom view.
        var type = typeof(OptionT);
        if (!cachedOptionsTypeToIndexMap.TryGetValue(type, out var customViewI))
        {
            customViewI = -1;
            if (!optionsToViewMap.TryGetValue(type, out var viewType))
            {
                // When no view matches, every custom view is deactivated.
                ActivateCustomView(-1, rewardData, options);
                return;
            }

            for (int i = 0; i < customViews.Length; i++)
            {
                // The first view that carries a component of the mapped type wins.
                if (customViews[i].GetComponent(viewType) != null)
                {
                    customViewI = i;
                    cachedOptionsTypeToIndexMap[type] = i;
                    break;
                }
            }

            if (customViewI == -1)
            {
                ActivateCustomView(-1, rewardData, options);
                return;
            }
        }

        ActivateCustomView(customViewI, rewardData, options);
    }

    public void OnClickBoosterOdds()
    {
        BoosterDropRatesScreenController.GoToBoosterOddsWebsite();
    }

    #region Rewards -------------

    public class RewardOptions
    {
        public string titleText;
        public string buttonText;
    }


    public class SingleTierRewardsOptions : RewardOptions
    {
        public Action<int, bool, bool> OnCallToAction;
        public int rank;
        public bool tierUnlocked;
        public bool alreadyCollected;
        public bool needsPreviousRewards;
        public bool challengePassNeeded;
        public bool challengPassActive;
    }

    public class MultiTierRewardOptions : RewardOptions
    {
        public Action OnCallToAction;
        public int minTier;
        public int maxTier = 1;
    }

    public class UnlockTierRewardsOptions : RewardOptions
    {
        public Action<int, bool> OnCallToAction;
        public int currentCurrency;
        public int cost = 10;
        public int minTier = 1;
        public int maxTier = 1;
    }

    public class LevelUpRewardOptions : RewardOptions
    {
        public int newLevel;
        public int prestigeLevel;
        public Action onRewardScreenClosed;
    }

    public class ExpansionChallengeRewardsOptions : RewardOptions
    {
        public Action OnCallToAction;
        public string expansionId;
    }

    public class LeagueRewardOptions : RewardOptions
    {
        public enum CLAIMSTATUS
        {
            NO_CLAIMS,
            PARTIAL_CLAIMS,
            ALL_CLAIMED,
            PREREQ
        }

        public CLAIMSTATUS claimStatus;
        public uint expLimit;
        public ReadOnlyCollection<string> claimedLeagueReward;
        public ReadOnlyCollection<string> claimedPrizes;
        public uint currentExp;
        public string leagueName;
        public string leagueColorHex;
        public string leagueFrame;
        public Sprite leagueRewardSprite;
        public Action updateLeagueTower;
    }

    public class SeasonRewardOptions : RewardOptions
    {
        public Action callToAction;
        public uint seasonMatches;
    }
    #endregion
}
