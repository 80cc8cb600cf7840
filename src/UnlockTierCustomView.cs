/*
 * Fills the unlock-tier reward overlay with the tier or tier range, the player's currency, the
 * cost and a footer button. It reports the chosen maximum tier and whether the player can afford
 * it through the options' callback.
 */
using RainierCompendium.Source.SpinnerService;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.Expansions.Responses;
using LANNOLIX.Audio.API;
using LANNOLIX.Coroutines;
using LANNOLIX.GameSettings;
using LANNOLIX.Localization;
using LANNOLIX.PTCS;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UnlockTierCustomView : RewardOverlayCustomView
{
    [Header("Header")] 
    
    public LocText tierTxt;
    public LocText currencyTxt;
    
    [Header("Footer")]
    
    public LocText bottomButtonTxt;
    public Image? bottomButtonColor;
    public LocText bottomCostLocText;
    public TMPro.TextMeshProUGUI? bottomCostTxt;
    public LocText bottomTierCountTxt;

    public Color defaultCostTextColor = Color.white;
    public Color defaultButtonColor = Color.gray;
    public Color purchaseButtonColor = Color.green;

    private RewardOverlaysController.UnlockTierRewardsOptions options;
    private bool canAfford;
    
    /// <summary>
    /// False makes the overlay use this view's own footer button, which routes through
    /// OnCallToAction.
    /// </summary>
    public override bool useDefaultButton => false;

    public override void Activate(ItemData[] rewardData, RewardOverlaysController.RewardOptions o)
    {
        base.Activate(rewardData, o);
        // Throws if the options are of any type other than UnlockTierRewardsOptions.
        options = (RewardOverlaysController.UnlockTierRewardsOptions)o;
        currencyTxt.SetTextByIDFormat(currencyTxt.startResourceId, options.currentCurrency);

        // The count includes both ends: min 4 and max 6 give 3 tiers with "tier_range" 4–6 and
        // "x_tiers" 3, while min equal to max gives 1 and the singular ids.
        int tierCount = options.maxTier - options.minTier + 1;
        // A balance equal to the cost counts as affordable.
        canAfford = options.currentCurrency >= options.cost;
        
        bottomCostLocText.SetTextByIDFormat(bottomCostLocText.startResourceId, options.cost);
        bottomCostTxt!.color = canAfford ? defaultCostTextColor : purchaseButtonColor;
        
        if (tierCount == 1)
        {
            tierTxt.SetTextByIDFormat("global_number", options.minTier);
            bottomTierCountTxt.SetTextByIDFormat("x_tier", tierCount);
        }
        else
        {
            tierTxt.SetTextByIDFormat("tier_range", options.minTier, options.maxTier);
            bottomTierCountTxt.SetTextByIDFormat("x_tiers", tierCount);
        }
        
        bottomButtonColor!.color = canAfford ? defaultButtonColor : purchaseButtonColor;
        bottomButtonTxt.SetTextByID(canAfford ? "global_confirm_purchase" : "global_close");
    }

    public override void OnCallToAction()
    {
        // Sends the top tier of the range and the stored affordability; if no callback is set,
        // nothing happens.
        options.OnCallToAction?.Invoke(options.maxTier, canAfford);
    }
}
