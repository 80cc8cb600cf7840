/*
 * Custom reward view for a level-up: it sets the level hex from the options and runs the options'
 * close callback when the call to action fires.
 */
using System;
using UnityEngine;

public class LevelUpCustomView : RewardOverlayCustomView
{
    [SerializeField]
    private LevelHex levelHex;

    private Action windowClosedCallback;

    public override void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions options)
    {
        // The cast throws if the options are of another type.
        var levelUpOptions = (RewardOverlaysController.LevelUpRewardOptions)options;
        levelHex.SetupHex(levelUpOptions.newLevel, levelUpOptions.prestigeLevel);

        // Kept in a field because OnCallToAction receives no options.
        windowClosedCallback = levelUpOptions.onRewardScreenClosed;
        
        base.Activate(rewardData, options);
    }

    public override void OnCallToAction()
    {
        // The callback runs before the base handler, which does nothing in
        // RewardOverlayCustomView.
        windowClosedCallback();
        base.OnCallToAction();
    }
}
