/*
 * Keeps the reward views in partly filled rows the same width as those in full rows, and
 * recomputes this whenever this rect's size changes. Each grouping pairs a horizontal layout group
 * with its reward views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MatchResultsDynamicGridLayout : UIBehaviour
{
	[Tooltip("All reward views should be placed here, so that when we have multiple rows, we can figure out the correct width for them all to share.")]
	[SerializeField]
	private List<RewardLayoutGroupings> rewardLayoutGroupingsList;

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();
		AdjustLayouts();
	}

	/// <summary>
	/// A grouping counts as full when every non-null view is active. Full groupings let their
	/// layout set child widths, and the narrowest first view among them sets the target. Example:
	/// full rows at 300 and 200 wide resize a partial row's views to 200. With no full row the
	/// target stays float.MaxValue and nothing is resized.
	/// </summary>
	private void AdjustLayouts()
	{
		List<RectTransform> rtToAdjust = new List<RectTransform>();
		float sizeToAdjustTo = float.MaxValue;
		foreach (var grouping in rewardLayoutGroupingsList)
		{
			if (grouping.rewardViews == null || grouping.rewardViews.Count == 0)
				continue;

			var allActive = true;
			foreach (var rewardView in grouping.rewardViews)
			{
				if (rewardView != null && !rewardView.gameObject.activeSelf)
				{
					allActive = false;
					break;
				}
			}
			grouping.layoutGroup.childControlWidth = allActive;

			if (allActive)
			{
				if (sizeToAdjustTo > grouping.rewardViews[0].rect.width)
					sizeToAdjustTo = grouping.rewardViews[0].rect.width;
			}
			else
			{
				foreach (var rewardView in grouping.rewardViews)
				{
					if (rewardView != null)
						rtToAdjust.Add(rewardView);
				}
			}
		}
		if (Math.Abs(float.MaxValue - sizeToAdjustTo) > float.Epsilon)
		{
			foreach (var toAdjust in rtToAdjust)
			{
				toAdjust.sizeDelta = new Vector2(sizeToAdjustTo, toAdjust.rect.height);
			}

		}
	}

	[Serializable]
	private class RewardLayoutGroupings
	{
		public HorizontalLayoutGroup layoutGroup;
		public List<RectTransform> rewardViews;
	}
}
