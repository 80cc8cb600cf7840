using System.Collections.Generic;
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using SharedLogicUtils.DataManager;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using UnityEngine;
using UnityEngine.UI;

public class ExpansionChallengeTiersController : MonoBehaviour, IEnhancedScrollerDelegate
{
	#region Variables
	[Header("Variables")]
	public Mode viewMode = Mode.VERTICAL;

	[Header("References")]
	public GameObject collectAllHolder;

	public Button tierZeroFreeRewardButton { get; private set; }

	public EnhancedScroller myScroller;

	[Header("Prefabs")]
	public ExpansionChallengeTierView tierOneAndUpPrefab;
	public ExpansionChallengeTierView tierZeroPrefab;

	private HUBExpansionChallengeScreenController controller;
	private List<ExpansionTier> tierData;

	private float tierZeroSize;
	private float tierOneAndUpSize;

	private float normalizedTierZeroSize;
	private float normalizedTierOneAndUpSize;
	private float normalizedScrollListSpacing;

	//This data structure will calculate tier rewards information that will be look at by expansion indvidual cells to display reward UI states associated with specific tiers. 
	private ExpansionChallengeManager.TierRewardsInfo tierRewardsInfo;
	/// <summary>
	/// Both read int.MaxValue until UpdateUI first fetches the rewards info.
	/// </summary>
	public int FirstCollectableFreeTier => tierRewardsInfo.FirstCollectableFreeTier;
	public int FirstCollectablePaidTier => tierRewardsInfo.FirstCollectablePaidTier;
	#endregion

	public void Initialize(HUBExpansionChallengeScreenController controller, List<ExpansionTier> tierData)
	{
		this.controller = controller;
		this.tierData = tierData;

		float startPadding, endPadding, scrollableViewportSize;

		if (viewMode == Mode.HORIZONTAL)
		{
			startPadding = myScroller.padding.left;
			endPadding = myScroller.padding.right;

			tierZeroSize = (tierZeroPrefab.transform as RectTransform).rect.width;
			tierOneAndUpSize = (tierOneAndUpPrefab.transform as RectTransform).rect.width;

			scrollableViewportSize = myScroller.ScrollRect.viewport.rect.width;
		}
		else
		{
			startPadding = myScroller.padding.bottom;
			endPadding = myScroller.padding.top;

			tierZeroSize = (tierZeroPrefab.transform as RectTransform).rect.height;
			tierOneAndUpSize = (tierOneAndUpPrefab.transform as RectTransform).rect.height;

			scrollableViewportSize = myScroller.ScrollRect.viewport.rect.height;
		}

		float scrollListSpacing = myScroller.spacing;

		// Total scroll travel in pixels: padding, the tier-zero cell, every later tier with its
		// spacing, minus one viewport, because normalized position 1 already shows the last
		// viewport of content. Example: padding 10+10, tier zero 200, 5 tiers of 100 with spacing
		// 10, viewport 300 gives 10+200+440+10-300 = 360. If the content fits inside the viewport
		// this is zero or negative and the normalized sizes below become infinite or negative.
		float fullScrollListSize = startPadding + tierZeroSize + (tierOneAndUpSize + scrollListSpacing) * (tierData.Count - 1) + endPadding - scrollableViewportSize;

		// Sizes are turned into fractions of the scroll travel so a tier's offset can be passed
		// straight to the normalized-position tweens.
		normalizedTierZeroSize = tierZeroSize / fullScrollListSize;
		normalizedTierOneAndUpSize = tierOneAndUpSize / fullScrollListSize;
		normalizedScrollListSpacing = scrollListSpacing / fullScrollListSize;

		if (collectAllHolder) collectAllHolder.SetActive(false);

		//Initialize tier rewards information before any update UI has been entered.
		tierRewardsInfo.FirstCollectableFreeTier = int.MaxValue;
		tierRewardsInfo.FirstCollectablePaidTier = int.MaxValue;
	}

	//We only call InitializeTiers and DeinitializeTiers when there is a possibility of a Challenge Tier to change, based off a deep link or a new challenge.
	public void InitializeTiers()
	{
		myScroller.Delegate = this;

		// Cells leaving view are deinitialized too, so their reward hover entries get cleaned up.
		myScroller.cellViewWillRecycle += DeinitializeCell;

		myScroller.RefreshActiveCellViews();
	}

	public void DeinitializeTiers()
	{
		//We have to do this because if we call Deinitialize on the scroller's delegate it won't call Deinitialization on the tier's within the cells
		//And, if Deinitialize on tier view is not called, we are not able to clean up the reward hover queue for universal hovers
		var cells = myScroller.ActiveCellViews;

		for (int i = 0; i < cells.Count; i++)
			DeinitializeCell(cells[i]);

		// Must be unsubscribed here; InitializeTiers subscribes again, and a handler left in place
		// would run twice per recycle.
		myScroller.cellViewWillRecycle -= DeinitializeCell;

		myScroller.Delegate = null;
	}

	private void DeinitializeCell(EnhancedScrollerCellView cellView)
	{
		(cellView as ExpansionChallengeTierView).Deinitialize();
	}

	public void UpdateUI()
	{
        tierRewardsInfo = ManagerSingleton<ExpansionChallengeManager>.instance.GetTierRewardsInfoForExpansionChallenge(controller.serverData.profileData, controller.builder.LoadedChallengeData);

        //Check our rewards information to decide if we want to enable the collect all button, if there is more than one reward to claim.
        if (collectAllHolder)
        {
	        // Shown only when more than one reward is waiting; a single reward is claimed from its
	        // own tier.
	        collectAllHolder.SetActive(tierRewardsInfo.NumberOfCollectableRewards > 1);
        }
		
        //Restrict how far we can scroll based off our current highest unlock rank or if we have any earned rewards.
		int cappedRank = Mathf.Min(controller.serverData.highestUnlockedRank, tierRewardsInfo.FirstCollectableFreeTier, tierRewardsInfo.FirstCollectablePaidTier);
		myScroller.RefreshActiveCellViews();

		float normalizedScrollPos = 0;

        if (cappedRank > 0)
		{
			// Offset of the start of tier cappedRank: tier zero, then cappedRank-1 later tiers and
			// cappedRank gaps. Example with 360 travel, cappedRank 2: (200 + 100 + 20)/360 ≈ 0.89.
			// Clamped because tiers near the end lie past the last scrollable position.
			normalizedScrollPos = Mathf.Clamp01(normalizedTierZeroSize + normalizedTierOneAndUpSize * (cappedRank - 1) + normalizedScrollListSpacing * cappedRank);
		}

		ScrollToPosition(normalizedScrollPos);
	}

	private void ScrollToPosition(float normalizedScrollPos)
	{
		if (viewMode == Mode.VERTICAL)
		{
			myScroller.ScrollRect.DOVerticalNormalizedPos(normalizedScrollPos, 0.5f);
		}
		else
		{
			myScroller.ScrollRect.DOHorizontalNormalizedPos(normalizedScrollPos, 0.5f);
		}
	}

	public void GetAllCollectableRewardData(out List<ItemData> rewardData, out int minTier, out int maxTier)
	{
		// Starts past the last index so any tier found lowers it; if nothing is collectable,
		// minTier stays at Count and maxTier at 0.
		minTier = tierData.Count;
		maxTier = 0;

		rewardData = new List<ItemData>();

		// Stops at the highest unlocked rank or the last tier, whichever comes first.
		for (int i = 0; i <= controller.serverData.highestUnlockedRank && i < tierData.Count; i++)
		{
			//Add free tier rewards
			if (controller.serverData.highestRedeemedRank.claimedFreeTier < i &&
				i <= controller.serverData.highestUnlockedRank &&
				tierData[i].freeTierRewardIds != null)
			{
				for (int j = 0; j < tierData[i].freeTierRewardIds.Count; j++)
				{
					// "-" marks an empty reward slot; IDs missing from the item set database are
					// skipped silently.
					if (tierData[i].freeTierRewardIds[j] != "-"
						&& ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets
							.TryGetValue(tierData[i].freeTierRewardIds[j], out ItemSet itemSet))
					{
						rewardData.AddRange(itemSet.itemSet);
					}
				}
			}

			//Add paid tier rewards
			if (controller.serverData.challengePassActive &&
				controller.serverData.highestRedeemedRank.claimedPaidTier < i &&
				i <= controller.serverData.highestUnlockedRank &&
				tierData[i].paidTierRewardIds != null)
			{
				for (int j = 0; j < tierData[i].paidTierRewardIds.Count; j++)
				{
					if (tierData[i].paidTierRewardIds[j] != "-"
						&& ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets
							.TryGetValue(tierData[i].paidTierRewardIds[j], out ItemSet itemSet))
					{
						rewardData.AddRange(itemSet.itemSet);
					}
				}
			}

			// rewardData accumulates across tiers, so once any reward is found every later tier in
			// range also widens maxTier, even a tier that added nothing.
			if (rewardData.Count > 0)
			{
				minTier = Mathf.Min(minTier, i);
				maxTier = Mathf.Max(maxTier, i);
			}
		}
	}

	/// <summary>
	/// Takes every tier in the range with no check of unlock or claim state; callers pass the
	/// bounds from GetAllCollectableRewardData. Indices must lie inside tierData.
	/// </summary>
	public ItemData[] GetRewards(int minTier, int maxTier, bool getPaidRewards)
	{
		List<ItemData> rewardData = new List<ItemData>();

		rewardData = new List<ItemData>();
		for (int i = minTier; i <= maxTier; i++)
		{
			//Add free tier rewards
			if (tierData[i].freeTierRewardIds != null)
			{
				for (int j = 0; j < tierData[i].freeTierRewardIds.Count; j++)
				{
					if (tierData[i].freeTierRewardIds[j] != "-"
						&& ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets
							.TryGetValue(tierData[i].freeTierRewardIds[j], out ItemSet itemSet))
					{
						rewardData.AddRange(itemSet.itemSet);
					}
				}
			}

			//Add paid tier rewards
			if (getPaidRewards && tierData[i].paidTierRewardIds != null)
			{
				for (int j = 0; j < tierData[i].paidTierRewardIds.Count; j++)
				{
					if (tierData[i].paidTierRewardIds[j] != "-"
						&& ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets
							.TryGetValue(tierData[i].paidTierRewardIds[j], out ItemSet itemSet))
					{
						rewardData.AddRange(itemSet.itemSet);
					}
				}
			}
		}

		return rewardData.ToArray();
	}

	#region EnhancedScroller Handlers
	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return tierData.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		// In vertical mode the data order is reversed, so tier zero is the last data index and
		// sits at the bottom, where vertical normalized position 0 starts; this keeps the same
		// offset maths for both modes.
		return (viewMode == Mode.HORIZONTAL ? dataIndex : tierData.Count - 1 - dataIndex) == 0 ? tierZeroSize : tierOneAndUpSize;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		// Same index mapping as GetCellViewSize; the two have to agree or a cell gets the wrong
		// size for its tier.
		int tierIndex = viewMode == Mode.HORIZONTAL ? dataIndex : tierData.Count - 1 - dataIndex;

		ExpansionChallengeTierView cellView;

		if (tierIndex == 0)
		{
			cellView = scroller.GetCellView(tierZeroPrefab) as ExpansionChallengeTierView;

			// Kept so other code can reach tier zero's free reward button; it is updated only when
			// the tier-zero cell is created.
			tierZeroFreeRewardButton = cellView?.freeProductReward?.RewardButton;
		}
		else
		{
			cellView = scroller.GetCellView(tierOneAndUpPrefab) as ExpansionChallengeTierView;
		}

		if (cellView)
		{
			cellView.Initialize(controller, tierData[tierIndex], tierIndex);
		}

		return cellView;
	}
	#endregion

	public enum Mode
	{
		HORIZONTAL,
		VERTICAL,
	}
}
