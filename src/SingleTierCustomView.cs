/*
 * Custom view for a single tier's reward. From the options flags it decides which message, lock
 * icons, button label and button colour to show, and it hides the button when the reward cannot be
 * acted on. On call to action it reports the rank, whether the tier can be collected now, and
 * whether a pass is needed.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SingleTierCustomView : RewardOverlayCustomView
{
    [Header("Header")]
    public LocText tierTxt;
    public GameObject lockedIconTop;

    [Header("Footer")]
    public LocText bottomMessageTxt;
    public GameObject lockedIconBottom;
    public Button bottomBtn;
    public Image buttomButtonImage;
    public LocText bottomBtnTxt;

    public Color defaultButtonColor = Color.gray;
    public Color premiumButtonColor = Color.red;

    RewardOverlaysController.SingleTierRewardsOptions options;

    /// <summary>
    /// False, so the controller hides the shared default button and this view's own bottom button
    /// is used instead.
    /// </summary>
    public override bool useDefaultButton
    {
        get
        {
            return false;
        }
    }

    public override void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions o)
    {
        base.Activate(rewardData, options);

        options = (RewardOverlaysController.SingleTierRewardsOptions)o;

        bool showTopLocked = false;
        bool showBottomLocked = false;
        bool bottomBtnActive = true;
        string bottomText = "";
        string bottomBtnText = "global_collect_rewards";
        Color buttonColor = defaultButtonColor;
        

        // Checks run in priority order: already collected, then earlier rewards pending, then pass
        // required, then a locked tier with no pass requirement; the first two hide the button.
        if (options.alreadyCollected)
        {
            bottomText = "reward_already_collected";
            bottomBtnActive = false;
        }
        else if (options.needsPreviousRewards)
        {
            bottomText = "reward_collect_earlier";
            bottomBtnActive = false;
        }
        else if (options.challengePassNeeded)
        {
            // When a pass is required, an unlocked tier with an active pass keeps the collect
            // defaults, and an unlocked tier without the pass offers the pass in the premium
            // colour. A locked tier offers unlocking if the pass is active and the pass otherwise.
            if (options.tierUnlocked)
            {
                if (!options.challengPassActive)
                {
                    bottomText = "tier_paid_locked";
                    bottomBtnText = "ec_getpass";
                    buttonColor = premiumButtonColor;
                }
            }
            else
            {
                if (options.challengPassActive)
                {
                    bottomText = "tier_locked";
                    showTopLocked = true;
                    showBottomLocked = true;
                    bottomBtnText = "unlock_tier";
                }
                else
                {
                    bottomText = "tier_paid_locked";
                    showTopLocked = true;
                    bottomBtnText = "ec_getpass";
                    buttonColor = premiumButtonColor;
                }
            }
        }
        else if (!options.tierUnlocked)
        {
            bottomText = "tier_locked";
            showTopLocked = true;
            showBottomLocked = true;
            bottomBtnText = "unlock_tier";
        }

        lockedIconTop.SetActive(showTopLocked);
        lockedIconBottom.SetActive(showBottomLocked);
        tierTxt.SetTextByIDFormat(tierTxt.startResourceId, options.rank);
        bottomMessageTxt.SetTextByID(bottomText);
        bottomBtnTxt.SetTextByID(bottomBtnText);
        bottomBtn.gameObject.SetActive(bottomBtnActive);
        buttomButtonImage.color = buttonColor;
    }

    public override void OnCallToAction()
    {
        // True only when the tier is unlocked, not yet collected and has no earlier rewards
        // pending, and either no pass is needed or the pass is active; e.g. unlocked with a needed
        // and active pass gives true.
        bool canCollectThreshold = options.tierUnlocked && !options.alreadyCollected && !options.needsPreviousRewards && (!options.challengePassNeeded || options.challengPassActive);
        options.OnCallToAction?.Invoke(options.rank, canCollectThreshold, options.challengePassNeeded);
    }
}
