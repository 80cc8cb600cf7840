/*
 * Season variant of the reward overlay view that hides the default button. It lights one check per
 * match played, and after the base action it runs a call-to-action taken from season options.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SharedSDKUtils;
using SharedLogicUtils.DataTypes;
using LANNOLIX.Localization;
using LANNOLIX.RumbleHandler;

public class SeasonRewardsCustomView : RewardOverlayCustomView
{
    public override bool useDefaultButton => false;
    public GameObject[] matchChecks;

    private System.Action callToAction = null;

    public override void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions options)
    {
        RewardOverlaysController.SeasonRewardOptions seasonRewardsOptions = options as RewardOverlaysController.SeasonRewardOptions;

        if (seasonRewardsOptions != null)
        {
            callToAction = seasonRewardsOptions.callToAction;
            
            if (matchChecks != null)
            {
                for (int matchIndex = 0; matchIndex < matchChecks.Length; matchIndex++)
                {
                    if(matchChecks[matchIndex])
                    {
                        // Checks are lit in order. For example, 3 season matches with 5 checks
                        // activates the first three and deactivates the other two.
                        matchChecks[matchIndex].SetActive(matchIndex + 1 <= seasonRewardsOptions.seasonMatches);
                    }
                }
            }
        }

        base.Activate(rewardData, options);
    }

    public override void OnCallToAction()
    {
        // The stored callback is replaced only by season options, so other options leave the
        // previous one in place.
        base.OnCallToAction();

        if (callToAction != null)
        {
            callToAction();
        }
    }
}
