/*
 * Shows a league's rewards in the reward overlay. Activate reads the league options, sets up the
 * header and name, and shows either a status message or the claim button based on the claim
 * status. Pressing the button claims the season prizes through SeasonRank, behind a pending popup.
 * A successful claim updates the options and plays the item granting overlay. After granting,
 * outfit ownership and avatar customizations are refreshed and the league tower is told to update.
 */
using LANNOLIX.Localization;
using RainierClientSDK.source.SeasonRank;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LANNOLIX.Localization.Api;
using UnityEngine;
using UnityEngine.UI;

public class LeagueRewardsCustomView : RewardOverlayCustomView
{
    private RewardOverlaysController.LeagueRewardOptions options;
    [SerializeField]
    private LocText statusText;
    [SerializeField]
    private Button button;
    [SerializeField]
    private LocText leagueNameText;
    [SerializeField]
    private string rewardAlreadyCollectedLocID;
    [SerializeField]
    private string completeTaskToCollectLocID;
    [SerializeField]
    private LeagueRankGroupParts headerImage;

    public override bool useDefaultButton
    {
        get
        {
            return false;
        }
    }

    public override void Activate(ItemData[] rewardData, RewardOverlaysController.RewardOptions options)
    {
        // Options of any other type end Activate early, so base.Activate is skipped as well.
        this.options = options as RewardOverlaysController.LeagueRewardOptions;
        if (this.options == null)
        {
            return;
        }
        // Only the frame, color and reward sprite are shown in the header; no titles, no button
        // action, always as achieved.
        headerImage.Setup(null, null, null, this.options.leagueFrame, this.options.leagueColorHex, this.options.leagueRewardSprite, null, true);
        // The league name is localized first and then inserted into the "pvp_league_reward" text.
        leagueNameText.SetTextByIDFormat("pvp_league_reward", LocalizationManager.Instance.GetString(this.options.leagueName));
        // ALL_CLAIMED shows the already-collected text; PREREQ shows the task text with the league
        // name. Any other status hides the text and shows the claim button.
        if (this.options.claimStatus == RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.ALL_CLAIMED)
        {
            statusText.SetTextByID(rewardAlreadyCollectedLocID);
            statusText.gameObject.SetActive(true);
            button.gameObject.SetActive(false);
        }
        else if (this.options.claimStatus == RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PREREQ)
        {
            statusText.SetTextByIDFormatIDs(completeTaskToCollectLocID, this.options.leagueName);
            statusText.gameObject.SetActive(true);
            button.gameObject.SetActive(false);
        }
        else if (this.options.claimStatus != RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.ALL_CLAIMED)
        {
            statusText.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
        }
        // The base view is activated only after the custom state above is set.
        base.Activate(rewardData, options);
    }

    public override void OnCallToAction()
    {
        base.OnCallToAction();
        ClaimPrizes();
    }

    private async void ClaimPrizes()
    {
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ec_receiving_rewards");
        // The button stays disabled while the request is pending, which blocks a second claim.
        button.interactable = false;
        bool claimFailed = false;
        // The error callback only sets a flag; the failure is handled after the await.
        ReadOnlyCollection<ItemData> items = await SeasonRank.ClaimPrizesAsync(ActionGroupType.SEASON, delegate (ErrorResponse response) {
            claimFailed = true;
            return;
        });
        button.interactable = true;
        // On failure or a null result, only the pending popup closes and the options stay
        // unchanged.
        if (claimFailed || items == null)
        {
            ManagerSingleton<OverlayManager>.instance.CloseOverlay();
            return;
        }
        // Claimed prizes and experience are copied into the options, so later readers see the
        // state after the claim.
        options.claimedPrizes = SeasonRank.claimedPrizes_V_1_0;     
        options.currentExp = SeasonRank.exp;
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        await ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(items.ToArray(), "ec_receiving_rewards", ActionGroupType.SEASON, UpdateInventoryAfterGranting);
    }

    private async void UpdateInventoryAfterGranting()
    {
        // Errors from the outfit refresh are ignored; customizations are refreshed and the tower
        // updated regardless.
        await RainierClientSDK.Inventory.InventoryService.GetOwnedOutfitItemsAsync(new Dictionary<string, int>(), delegate (ErrorResponse response) {
            return;
        });
        ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations.GetUpdatedOwnedCustomizations();
        // The tower update callback is optional and is skipped when null.
        options.updateLeagueTower?.Invoke();
    }

    private readonly List<ItemData> dataList = new List<ItemData>();
}
