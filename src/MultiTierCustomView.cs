/*
 * Custom reward view that shows a tier range formatted from minTier and maxTier and runs the
 * options' callback on call to action.
 */
using LANNOLIX.Localization;

public class MultiTierCustomView : RewardOverlayCustomView
{
    public LocText tierRangeTxt;

    RewardOverlaysController.MultiTierRewardOptions options;

    public override void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions o)
    {
        base.Activate(rewardData, o);

        options = (RewardOverlaysController.MultiTierRewardOptions)o;
        // Fills the text's own start resource format with the two tiers, e.g. minTier 2 and
        // maxTier 5.
        tierRangeTxt.SetTextByIDFormat(tierRangeTxt.startResourceId, options.minTier, options.maxTier);
    }

    public override void OnCallToAction()
    {
        // With a null callback nothing happens.
        options.OnCallToAction?.Invoke();
    }
}
