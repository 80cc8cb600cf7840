/// <summary>
/// Custom reward view that loads the expansion logo named by its options and runs the options'
/// callback on call to action.
/// </summary>
public class ExpansionChallengeRewardsCustomView : RewardOverlayCustomView
{
    public ExpansionLogoLoader logoLoader;

    RewardOverlaysController.ExpansionChallengeRewardsOptions options;

    public override void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions o)
    {
        base.Activate(rewardData, o);

        // The cast throws if another options type is passed; the controller's map pairs this view
        // with ExpansionChallengeRewardsOptions.
        options = (RewardOverlaysController.ExpansionChallengeRewardsOptions)o;
        logoLoader.Load(options.expansionId, null);
    }

    public override void OnCallToAction()
    {
        options.OnCallToAction?.Invoke();
    }
}
