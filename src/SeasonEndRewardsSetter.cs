/*
 * Runs the end-of-season screen. Activate fills the results panel from the season config and from
 * SeasonRank's current and highest experience, then starts the season-ended check without awaiting
 * it. Depending on the service response, that check wires the continue button to one of two paths:
 * grant the returned items and then move on, or move on directly. It can also start the new season
 * at once, or only refresh gifts and news. Moving on (StartNewSeason) switches the panels to the
 * new-season view and claims prizes. Claimed prizes are listed and granted before the rank-up
 * animation plays; with none, the animation plays at once. seasonEndRank is set by the check, and
 * newRankTier and newLeagueTier by the ladder step, so the animation setup depends on those steps
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RainierClientSDK.source.Commerce;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.SeasonRank;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Season;
using SharedLogicUtils.source.Services.Query.Responses;
using LANNOLIX.Localization;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;

public class SeasonEndRewardsSetter : MonoBehaviour
{
    /// <summary>
    /// Supplies seasonResetOverlay, which the checks open and which also decides whether the main
    /// menu's top controller is shown.
    /// </summary>
    public LeagueTowerScreenOverlays screenOverlays;
    [UnityEngine.SerializeField]
    private ProductItemSummarySlot rewardTemplate = null;
    [UnityEngine.SerializeField]
    private Transform rewardHolder = null;
    [UnityEngine.SerializeField]
    private RankedAnimController rankUpAnim = null;
    [UnityEngine.SerializeField]
    private LeagueRankGroupParts seasonEndGroup = null;
    [UnityEngine.SerializeField]
    private LeagueRankGroupParts seasonBestGroup = null;
    [UnityEngine.SerializeField]
    private LeagueRankGroupParts seasonNewGroup = null;
    [UnityEngine.SerializeField]
    private ThumbnailAssetBundleLoader marketingArtImageLoader = null;
    [UnityEngine.SerializeField]
    private LocText titleLoc = null;
    [UnityEngine.SerializeField]
    private LocText otherLoc = null;
    [UnityEngine.SerializeField]
    private LocText ladderLoc = null;
    [UnityEngine.SerializeField]
    private LocText buttonLoc = null;
    [UnityEngine.SerializeField]
    private LocText seasonRankEndTrophyCount = null;
    [UnityEngine.SerializeField]
    private LocText seasonRankBestTrophyCount = null;
    [UnityEngine.SerializeField]
    private LocText seasonRankNewTrophyCount = null;
    [UnityEngine.SerializeField]
    private LeagueNamePlateParts leagueNamePlate = null;

    [UnityEngine.SerializeField]
    private GameObject seasonResultsGroup = null;
    [UnityEngine.SerializeField]
    private GameObject seasonNewStartGroup = null;
    [UnityEngine.SerializeField]
    private GameObject noRewardsGroup = null;
    [UnityEngine.SerializeField]
    private GameObject rewardsGroup = null;
    [UnityEngine.SerializeField]
    private Image rewardIcon = null;
    [UnityEngine.SerializeField]
    private GameObject rewardsView = null;

    /// <summary>
    /// newLeagueTier and newRankTier are set in CheckGrantLadderRewards, and seasonEndRank in
    /// CheckGrantSeasonRewards before its await. All three are read by rankUpAnim.Setup, so the
    /// animation goes from the rank held when the check began to the rank after the claim.
    /// </summary>
    private LeagueData newLeagueTier;
    private RankData newRankTier;
    private RankData seasonEndRank;
    /// <summary>
    /// Passed to every reward slot's Initialize and extended with each card prize; nothing here
    /// clears it, so it keeps growing across repeated populations.
    /// </summary>
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();

    private System.Action callToAction = null;
    private System.Action UpdateLeagueTower = null;
    private SeasonConfigContent _seasonConfigContent = null;
    /// <summary>
    /// Season index captured before the season-ended request and compared afterwards to detect a
    /// change; zero takes its own branch.
    /// </summary>
    private uint checkSeason = 0;
    private uint checkSeasonMatches = 0;

    [UnityEngine.SerializeField]
    private Button continueButton;

    [Serializable]
    public class SpriteEntry
    {
        public string key;
        public UnityEngine.Sprite value;
    }

    /// <summary>
    /// Inspector list that maps league names to gift icons.
    /// </summary>
    [UnityEngine.SerializeField]
    private List<SpriteEntry> rewardIconSprites;

    public UnityEngine.Sprite GetLeagueGiftSprite(string leagueName)
    {
        // Linear search: the first entry whose key equals the league name wins, later duplicates
        // are ignored, and no match yields a null sprite.
        var result = rewardIconSprites.FirstOrDefault(s => s.key == leagueName);
        return result != null ? result.value : null;
    }

    /// <summary>
    /// Without a config it returns at once, so the panels are left as they were and
    /// onCompleteSeasonEndedCheck is never invoked.
    /// </summary>
    public void Activate(ItemData[] rewardData, SeasonConfigContent seasonConfigContent, System.Action updateLeagueTower, System.Action onCompleteSeasonEndedCheck = null)
    {
        if (seasonConfigContent == null)
        {
            return;
        }

        _seasonConfigContent = seasonConfigContent;

        UpdateLeagueTower = updateLeagueTower;

        // Rewards count only with at least five season matches and a non-empty array. For example,
        // 4 matches and 3 items still shows the no-rewards group and the "continue" label.
        bool hasEnoughMatches = SeasonRank.seasonMatches >= 5;
        bool hasRewards = rewardData != null && rewardData.Length > 0;

        noRewardsGroup.SetActive(!hasRewards || !hasEnoughMatches);
        rewardsGroup.SetActive(hasRewards && hasEnoughMatches);

        // Puts the panels back into the results layout, because CheckGrantLadderRewards flips
        // every one of these to the new-season layout.
        rewardIcon.gameObject.SetActive(true);
        rewardsView.SetActive(false);
        seasonResultsGroup.SetActive(true);
        seasonNewStartGroup.SetActive(false);

        string playerLeague = _seasonConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.exp);
        string seasonBestLeague = _seasonConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.highestExp);

        titleLoc.SetTextByIDFormat(titleLoc.startResourceId, HUBLeagueTowerController.BuildSeasonName(_seasonConfigContent));
        otherLoc.SetTextByID(otherLoc.startResourceId);
        buttonLoc.SetTextByID(hasRewards && hasEnoughMatches ? "global_collect_rewards" : "global_continue");
        seasonRankEndTrophyCount.SetTextByIDFormat(seasonRankEndTrophyCount.startResourceId, SeasonRank.exp);
        seasonRankBestTrophyCount.SetTextByIDFormat(seasonRankBestTrophyCount.startResourceId, SeasonRank.highestExp);

        // The gift icon follows the league of current experience, not the season-best league.
        Sprite mostEqualValue = GetLeagueGiftSprite(playerLeague);
        rewardIcon.sprite = mostEqualValue;

        LeagueData leagueData = _seasonConfigContent.leagueRankContent.GetLeagueData(playerLeague);
        RankData leagueTier = _seasonConfigContent.leagueRankContent.GetRankByEXP(SeasonRank.exp);

        LeagueData leagueDataBest = _seasonConfigContent.leagueRankContent.GetLeagueData(seasonBestLeague);
        RankData leagueTierBest = _seasonConfigContent.leagueRankContent.GetRankByEXP(SeasonRank.highestExp);

        leagueNamePlate.Setup(leagueData, true);
        // End of Season
        seasonEndGroup.Setup(leagueTier, leagueData, null, true);
        // Best of Season
        seasonBestGroup.Setup(leagueTierBest, leagueDataBest, null, true);
        marketingArtImageLoader.Load(_seasonConfigContent.bannerAssetName, null);

        // The returned task is discarded, so Activate returns before the service answers;
        // completion is reported only through the callback.
        CheckGrantSeasonRewards(onCompleteSeasonEndedCheck);
    }

    /// <summary>
    /// During the first-time tutorial, or before consent is done, the service is skipped and only
    /// the callback runs.
    /// </summary>
    private async Task CheckGrantSeasonRewards(System.Action onCompleteSeasonEndedCheck = null)
    {
        if (ManagerSingleton<FTUEManager>.instance.runFTUE || !ConsentFlow.consentDone)
        {
            onCompleteSeasonEndedCheck?.Invoke();
            return;
        }

        // Reads rank data from HUBLeagueTowerController's static config, not from the config
        // passed to Activate.
        checkSeason = SeasonRank.seasonIndex;
        seasonEndRank = HUBLeagueTowerController.seasonConfigContent.leagueRankContent.GetRankByEXP(SeasonRank.exp);

        // The error callback is empty, so the branches below rely only on the returned response.
        SeasonRewardsResponse_V_1_0 result = await SeasonRank.HasSeasonEnded(ActionGroupType.SEASON, errorResponse =>
        {

        });

        SeasonRewardsResponse_V_1_0 seasonRewards = result;

        // When the service reports season rewards, continue grants grantedItems and then calls
        // StartNewSeason. Listeners are removed first so that repeated checks do not stack
        // handlers.
        if (seasonRewards.seasonRewards != null)
        {
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(screenOverlays.seasonResetOverlay);
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(() => GrantRewards(seasonRewards.grantedItems.ToArray(), StartNewSeason));

            continueButton.gameObject.RefreshAttachedListeners();
        }
        else if (checkSeason != SeasonRank.seasonIndex && checkSeason > 0)
        {
            // No rewards, but the season index changed during the request and was non-zero
            // beforehand: the overlay opens and continue goes straight to the new-season step.
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(screenOverlays.seasonResetOverlay);
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(StartNewSeason);

            continueButton.gameObject.RefreshAttachedListeners();
        }
        else if (checkSeason == 0)
        {
            // A captured index of zero skips the overlay and starts the new-season step right
            // away.
            StartNewSeason();
        }
        else
        {
            // The same season is still running, so only the gift and news checks are refreshed.
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.giftsOverlay.CheckForUnclaimedGifts();
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.newsOverlay.CheckForUnreadNews();
        }

        // The top controller is hidden exactly while the reset overlay is active.
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(!screenOverlays.seasonResetOverlay.isActiveAndEnabled);
        // In the button branches this fires before the player presses continue, not after the
        // rewards are granted.
        onCompleteSeasonEndedCheck?.Invoke();
    }

    /// <summary>
    /// Wraps the ladder step so it can be passed as an Action; its task is discarded.
    /// </summary>
    void StartNewSeason()
    {
        CheckGrantLadderRewards();
    }

    /// <summary>
    /// Rebuilds the screen as the new-season view from the player's current experience, then claims
    /// prizes and branches on whether any came back.
    /// </summary>
    private async Task CheckGrantLadderRewards()
    {
        titleLoc.SetTextByIDFormat(titleLoc.startResourceId, HUBLeagueTowerController.BuildSeasonName(HUBLeagueTowerController.seasonConfigContent));
        otherLoc.SetTextByID("ec_welcome_to");
        string playerLeague = HUBLeagueTowerController.seasonConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.exp);
        seasonRankNewTrophyCount.SetTextByIDFormat(seasonRankNewTrophyCount.startResourceId, SeasonRank.exp);

        newLeagueTier = HUBLeagueTowerController.seasonConfigContent.leagueRankContent.GetLeagueData(playerLeague);
        newRankTier = HUBLeagueTowerController.seasonConfigContent.leagueRankContent.GetRankByEXP(SeasonRank.exp);

        leagueNamePlate.Setup(newLeagueTier, true);
        ladderLoc.SetTextByIDFormatIDs("pvp_league_reward", newLeagueTier.leagueName);
        buttonLoc.SetTextByID("global_collect_rewards");

        // New Season
        seasonNewGroup.Setup(newRankTier, newLeagueTier, null, true);
        marketingArtImageLoader.Load(HUBLeagueTowerController.seasonConfigContent.bannerAssetName, null);

        // Exact inverse of the panel layout set in Activate.
        seasonResultsGroup.SetActive(false);
        seasonNewStartGroup.SetActive(true);
        noRewardsGroup.SetActive(false);
        rewardsGroup.SetActive(true);
        rewardIcon.gameObject.SetActive(false);
        rewardsView.SetActive(true);
        
        // A null result or an empty collection both fall through to the immediate animation
        // branch.
        ReadOnlyCollection<ItemData> items = await SeasonRank.ClaimPrizesAsync(ActionGroupType.SEASON, errorResponse => { });

        if (items != null && items.Count > 0)
        {
            // Slots are added under rewardHolder without removing earlier ones.
            PopulateSeasonNewRewards(items);
            ManagerSingleton<OverlayManager>.instance.OpenOverlay(screenOverlays.seasonResetOverlay);

            continueButton.onClick.RemoveAllListeners();
            continueButton.gameObject.RefreshAttachedListeners();

            // The inner command calls UpdatePrizeRewards. The outer command captures a copy of the
            // items and calls GrantRewards with the inner Execute as its completion, so pressing
            // continue grants the items and then plays the animation.
            ICommand updatePrizeRewardsCommand = Command.Obtain<SeasonEndRewardsSetter>(this, inception => inception.UpdatePrizeRewards());
            continueButton.onClick.AddListener(Command.Obtain<SeasonEndRewardsSetter, ItemData[], ICommand>
                (this, items.ToArray(), updatePrizeRewardsCommand, (self, prizeInfoArray, updatePrizeCommand) => self.GrantRewards(prizeInfoArray, updatePrizeCommand.Execute)).Execute);

            // The top controller stays hidden while the reward overlay is waiting for the player.
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(false);
        }
        else
        {
            // With no prizes, the animation, league tower update and gift and news checks all run
            // immediately, and the top controller is shown again.
            rankUpAnim.Setup(seasonEndRank, newRankTier, newLeagueTier, SeasonRank.exp);
            TriggerRankAnimation(RankedAnimController.Mode.NEW_LEAGUE);
            UpdateLeagueTower?.Invoke();
            ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(true);
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.giftsOverlay.CheckForUnclaimedGifts();
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.newsOverlay.CheckForUnreadNews();
        }
    }

    /// <summary>
    /// Closes the current overlay first so the animation is not covered by it.
    /// </summary>
    private void TriggerRankAnimation(RankedAnimController.Mode animMode)
    {
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        rankUpAnim.Play(animMode);
    }

    /// <summary>
    /// Closes the current overlay, opens and closes the pending popup, then hands the rewards to
    /// the item-granting overlay. RewardsGranted is that overlay's completion, and a currency
    /// refresh command is passed along with it.
    /// </summary>
    public void GrantRewards(ItemData[] rewards, System.Action RewardsGranted)
    {
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
        ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ec_receiving_rewards", false);
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
        ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(rewards, "ec_receiving_rewards", ActionGroupType.TUTORIAL, RewardsGranted, Command.Obtain(() => Commerce.GetCurrencyAsync(errorResponse => { })));
    }

    /// <summary>
    /// Plays the rank animation first, then awaits the owned-outfit refresh before updating
    /// customizations, so that granted outfits are known before the tower and the gift and news
    /// checks run.
    /// </summary>
    private async void UpdatePrizeRewards()
    {
        rankUpAnim.Setup(seasonEndRank, newRankTier, newLeagueTier, SeasonRank.exp);
        TriggerRankAnimation(RankedAnimController.Mode.NEW_LEAGUE);

        await InventoryService.GetOwnedOutfitItemsAsync(new Dictionary<string, int>(), response => { });
        ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations.GetUpdatedOwnedCustomizations();

        UpdateLeagueTower?.Invoke();
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.giftsOverlay.CheckForUnclaimedGifts();
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.newsOverlay.CheckForUnreadNews();
    }

    /// <summary>
    /// One slot is cloned from the template per prize and activated, so the template's own active
    /// state does not matter. Each card prize is appended only after its slot is initialised, so a
    /// slot sees only the cards of earlier prizes.
    /// </summary>
    private void PopulateSeasonNewRewards(ReadOnlyCollection<ItemData> prizes)
    {
        foreach (ItemData item in prizes)
        {
            ProductItemSummarySlot entry = Instantiate(rewardTemplate, rewardHolder);
            entry.gameObject.SetActive(true);
            entry.Initialize(item, cardDataList);

            if (item.itemType == ItemData.ItemType.Card)
            {
                ArchetypeDBCards archetypeDBCard = new ArchetypeDBCards(ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(item.clientId));
                cardDataList.Add(archetypeDBCard);
            }
        }
    }


}
