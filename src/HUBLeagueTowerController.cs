/*
 * Drives the league tower screen. It fetches the current season's config and the player's season
 * rank through time-gated requests, builds a scrolling tower of league titles, rank groups and
 * separators, and sizes a progress bar from the player's exp. Initialize and UpdateLeagueLadder
 * start the rank and config coroutines side by side; PopulateLeagueTower builds the tower, waits
 * on the receivedSeasonRankInfo flag, then calls SetLeagueProgress. Season data lives in static
 * fields that the async fetch methods write, so all instances share it. CheckSeasonEnded uses a
 * separate season-end config to offer rewards from an older season.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.UI;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Season;
using SharedLogicUtils.source.Logging;
using RainierClientSDK.source.Commerce;
using RainierClientSDK.source.SeasonRank;
using LANNOLIX.Localization;
using _Rainier.Scripts.Decorators;
using LANNOLIX.Extensions;
using RainierClientSDK.scripts.ClientServices;
using APIs.source.DataTypes;

public class HUBLeagueTowerController : HUBScreenController
{
    public override ScreenToReopen screenToReopen
    {
        get { return ScreenToReopen.LeagueTower; }
    }

    /// <summary>
    /// Compared with TimeSpan.Days in SetSeasonTimer: the play-menu timer shows while fewer than
    /// this many whole days remain.
    /// </summary>
    private const int DAYS_TO_SHOW_PLAY_MENU_TIMER = 7;
    /// <summary>
    /// Localization id pattern for a month name, filled with the month number by BuildSeasonName;
    /// e.g. month 3 gives "month_3".
    /// </summary>
    private const string monthLocIdFormat = "month_{0}";

    [Header("Required External References")]
    public LeagueTowerScreenOverlays screenOverlays;
    public RankedAnimController playScreenRank;
    public List<SeasonRankDetails> rankDetails;
    public ThumbnailAssetBundleLoader[] seasonImageLoaders;
    public TimeLeftDisplay playMenuTimer; // small timer that shows up on the briefcase play screen

    [Header("Required Local References")]
    public LocText seasonTitleText;
    public LeagueRankGroupParts leagueRankPrefab;
    public LeagueTitleParts leagueTitlePrefab;
    public LeagueRankSeperator rankSeperatorPrefab;
    public HorizontalOrVerticalLayoutGroup leagueTowerLayout;
    public ContentSizeFitter contentSizeFitter;
    public LeagueTowerProgressBarParts leagueTowerProgressBar;
    public GameObject progressBarBackground;
    public GameObject progressBarIcon;
    public TimeLeftDisplay seasonTimer;
    public LocText rankPointsText;
    public LeagueNamePlateParts leagueNamePlateParts;
    public ScrollRect scrollRect;
    public LeagueRankGroupParts snapToButton;

    [SerializeField, RequiredDecorator("required for collected league prizes")] 
    private Sprite collectedPrizeSprite;

    public List<Image> leagueColorElements = new List<Image>();

    [Header("LocIDs")]
    public string featureUnavailableTitle = "pvp_ladder";
    public string featureUnavailableMessage = "feature_not_available";

    /// <summary>
    /// Every separator, title and rank group instantiated into the tower, destroyed on each
    /// rebuild. Kept lowest rank first in both orientations (portrait builds it top-down and
    /// reverses it), so the nth LeagueRankGroupParts matches ranksInOrder[n].
    /// </summary>
    private List<LeagueTowerElement> leagueElements = new List<LeagueTowerElement>();
    /// <summary>
    /// One bar position per rank, lowest first, each already offset by progressBarInset; filled by
    /// CalculateProgressBarThresholds and read by SetLeagueProgress.
    /// </summary>
    private List<float> rankThresholdsInOrder = new List<float>();
    private List<RankData> ranksInOrder = new List<RankData>();
    /// <summary>
    /// Maps each rank name to its league; filled with Dictionary.Add during the tower build, so
    /// rank names must be unique across all leagues of the season or the build throws.
    /// </summary>
    private Dictionary<string, LeagueData> rankLeagueDict = new Dictionary<string, LeagueData>();

    private LeagueTowerProgressBarParts progressBarInstance;
    private GameObject backgroundInstance;
    private GameObject progressBarIconInstance;
    private LeagueRankGroupParts currentRankElement;
    /// <summary>
    /// Reused on every reward overlay opening; fields a call does not set, such as
    /// leagueRewardSprite when no sprite is found, keep their earlier values.
    /// </summary>
    private RewardOverlaysController.LeagueRewardOptions leagueRewardOptions = new RewardOverlaysController.LeagueRewardOptions();

    [Header("Configurables")]
    [SerializeField] private float progressBarInset = 700f;
    /// <summary>
    /// Extra length for the first rank's fill start: with the defaults the first rank's fill begins
    /// at 700 + 600 = 1300.
    /// </summary>
    [SerializeField] private float progressBarZero = 600f;
    private readonly List<ItemData> rewards = new List<ItemData>();
	private readonly List<ItemData> selectedLeagueRewards = new List<ItemData>();
    /// <summary>
    /// Set false at the start of PopulateLeagueTower and true only at its end; CanEnter refuses
    /// entry while it is false.
    /// </summary>
    private bool leagueTowerFinishedPopulating = false;
    /// <summary>
    /// True once a rank request ended in success or was blocked by the time gate;
    /// UpdateLeagueLadder resets it so a new build waits for fresh data.
    /// </summary>
    private bool receivedSeasonRankInfo = false;
    /// <summary>
    /// Set after the first rank request finishes, whatever its result; CheckSeasonEnded waits on
    /// it.
    /// </summary>
    private bool seasonInfoRequested = false;
    /// <summary>
    /// One shared yield instruction, so waiting does not allocate a new object each frame.
    /// </summary>
    private static readonly WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
    /// <summary>
    /// Selects the full refresh branch in SetLeagueProgress: texts, league colors, best marker and
    /// the rank-up animation.
    /// </summary>
    private bool runRankUpdate = false;
    private Coroutine populateTowerCoroutine;
    /// <summary>
    /// Current season config, written by FetchSeasonDataFromConfigService and shared by all
    /// instances.
    /// </summary>
    public static SeasonConfigContent seasonConfigContent = null;
    /// <summary>
    /// Config of the season the player's rank belongs to, written by
    /// FetchSeasonEndRewardsFromConfigService; it differs from seasonConfigContent while the player
    /// is still on an older season.
    /// </summary>
    private static SeasonConfigContent seasonEndConfigContent = null;

    // For FetchDataManager/TimeGateRequest used in HUBLeagueTower - requeue time was functionally zero so 2 seconds should more than cover it
    public static readonly ProfileServiceManager.TimeGatedRequest seasonDataRequest = new ProfileServiceManager.TimeGatedRequest(FetchSeasonDataFromConfigService, 2);
    /// <summary>
    /// Each request wraps a static async fetch, with 2 as the gate value for reads and 10 for
    /// claiming prizes and checking season end. The coroutines below treat
    /// REQUEST_BLOCKED_TIME_GATE like success and use whatever the static fields hold.
    /// </summary>
    public static readonly ProfileServiceManager.TimeGatedRequest seasonRankInfoRequest = new ProfileServiceManager.TimeGatedRequest(FetchPlayerSeasonProgress, 2);
    public static readonly ProfileServiceManager.TimeGatedRequest seasonEndRewardInfoRequest = new ProfileServiceManager.TimeGatedRequest(FetchSeasonEndRewardsFromConfigService, 2);
    public static readonly ProfileServiceManager.TimeGatedRequest seasonPrizeClaimRequest = new ProfileServiceManager.TimeGatedRequest(ClaimSeasonPrizes, 10);
    public static readonly ProfileServiceManager.TimeGatedRequest seasonHasEndedRequest = new ProfileServiceManager.TimeGatedRequest(HasSeasonEnded, 10);

    /// <summary>
    /// Read from the cached config under a fixed doc id and key on every access, so it is null
    /// whenever that cache entry is missing.
    /// </summary>
    private static SeasonCurrentData _seasonCurrentData => ConfigManager.GetDataFromCachedConfig<SeasonCurrentData>("season_current_0.0", "season");

    /// <summary>
    /// True when a current season record exists and the player's season index is not newer than its
    /// id; e.g. player index 4 with current id 5 is valid, 6 with 5 is not.
    /// </summary>
    public static bool SeasonIsValid
    {
        get
        {
            return _seasonCurrentData != null && SeasonRank.seasonIndex <= _seasonCurrentData.seasonID;
        }
    }

    /// <summary>
    /// Returns an empty string for null input. Otherwise the localized month name for
    /// seasonTitleDate is used as a format string with the year as {0}, so the month text decides
    /// where the year appears.
    /// </summary>
    public static string BuildSeasonName(SeasonConfigContent seasonConfigContent)
    {
        string seasonName = "";
        if (seasonConfigContent != null)
        {
            DateValue dateValue = new DateValue(seasonConfigContent.seasonTitleDate);

            string locId = string.Format(monthLocIdFormat, dateValue.month);
            string formattedText = LocalizationManager.Instance.GetString(locId);
            seasonName = string.Format(formattedText, dateValue.year);
        }
        return seasonName;
    }

    void OnDestroy()
    {
        StopPopulateTowerCoroutine();
    }

    /// <summary>
    /// Hides the play-menu timer until SetSeasonTimer decides whether to show it, hides each rank
    /// detail info group, and starts the first ladder update before base initialization.
    /// </summary>
    public override void Initialize()
    {
        if (playMenuTimer)
        {
            playMenuTimer.gameObject.SetActive(false);
        }

        foreach (SeasonRankDetails srd in rankDetails)
        {
            srd?.HideInfoGroup();
        }

        UpdateLeagueLadder();

        base.Initialize();
    }

    // Makes new queries and refreshes the populated league tower UI.
    private void UpdateLeagueLadder(bool updateRank = false)
    {
        // SetLeagueProgress reads runRankUpdate once PopulateLeagueTower finishes. Clearing
        // receivedSeasonRankInfo makes the new build wait for the fresh rank request. Both
        // coroutines run on the shared unmanaged runner rather than on this component.
        runRankUpdate = updateRank;
        receivedSeasonRankInfo = false;
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SeasonRankInfoRequest());
        
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LeagueTowerScreenRequest());
    }

    /// <summary>
    /// Entry needs a current season with a nonzero id, a loaded config, rank info, a finished tower
    /// and SeasonIsValid; any miss shows the unavailable message and refuses entry.
    /// </summary>
    public override bool CanEnter()
    {
        // no season available
        if (_seasonCurrentData == null || 
            _seasonCurrentData.seasonID == 0 || 
            seasonConfigContent == null || 
            !receivedSeasonRankInfo ||
            !leagueTowerFinishedPopulating ||
            !SeasonIsValid)
        {
            ManagerSingleton<RainierManager>.instance.DisplayMessage(featureUnavailableTitle, featureUnavailableMessage, null);
            // Only the rank request is retried here; a missing config or an unfinished tower is
            // not requested again from this path.
            if (!receivedSeasonRankInfo)
            {
                AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SeasonRankInfoRequest());
            }
            return false;
        }

        return base.CanEnter();
    }

    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);
        
        // Refreshes rank info each time the screen activates; the tower itself is not rebuilt
        // here.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SeasonRankInfoRequest());
    }

    public override void OnDeactivate(HUBGroupController nextGroup)
    {
        base.OnDeactivate(nextGroup);

        // Leaving the screen closes the rewards overlay if it is open.
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.CloseScreen(false);
    }

    /// <summary>
    /// Stops the tracked tower build on the same runner that started it, so a rebuild or destroy
    /// never leaves two builds writing the same lists.
    /// </summary>
    private void StopPopulateTowerCoroutine()
    {
        if (populateTowerCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(populateTowerCoroutine);
            populateTowerCoroutine = null;
        }
    }

    // MISSING ERROR HANDLING
    IEnumerator IE_GetSeasonConfigContent()
    {
        // The fetch itself stores the downloaded config in seasonConfigContent; no result case
        // takes further action.
        yield return seasonDataRequest.DoRequest();

        ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonDataRequest.GetResult();
        switch (result)
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                break;
        }
    }
    IEnumerator LeagueTowerScreenRequest()
    {
        // On success or a time-gate block, any build still running is stopped and the tower is
        // rebuilt from seasonConfigContent. Each non-null banner loader then loads the season
        // banner when a banner name is set. A failed request leaves the current tower as it is.
        yield return seasonDataRequest.DoRequest();
        
        ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonDataRequest.GetResult();
        switch (result)
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                // We only need the info if we are not on cool down.
                StopPopulateTowerCoroutine();
                populateTowerCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(PopulateLeagueTower());

                for (int i = 0; i < seasonImageLoaders.Length; i++)
                {
                    if (seasonImageLoaders[i] != null && !string.IsNullOrEmpty(seasonConfigContent.bannerAssetName))
                    {
                        seasonImageLoaders[i].Load(seasonConfigContent.bannerAssetName);
                    }
                }
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                break;
            default:
                break;
        }
    }
    IEnumerator SeasonRankInfoRequest()
    {
        yield return seasonRankInfoRequest.DoRequest();

        ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonRankInfoRequest.GetResult();
        switch (result)
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                // Failure or an already-running request leave the flag false, which keeps CanEnter
                // refusing entry and the tower build waiting.
                receivedSeasonRankInfo = true;
                break;
        }

        // Set on every completion, including failure, so CheckSeasonEnded is not held back by a
        // failed request.
        seasonInfoRequested = true;
    }
    IEnumerator SeasonPrizeClaimRequest()
    {
        yield return seasonPrizeClaimRequest.DoRequest();

        ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonPrizeClaimRequest.GetResult();
        switch (result)
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
				foreach (var prizeInfo in SeasonRank.previouslyClaimedPrizes)
				{
				}
				break;

        }
    }
    IEnumerator SeasonHasEndedRequest()
    {
        // On success, logs each granted item of the claimed season-end rewards with padded
        // columns; other results do nothing.
        yield return seasonHasEndedRequest.DoRequest();

        ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonHasEndedRequest.GetResult();
        switch (result)
        {
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
                foreach (ItemData item in SeasonRank.claimedSeasonEndRewards.grantedItems)
                {
                    SharedLogicUtils.source.Logging.SLULogger.Debug(string.Format("Reward: {0,-15} Quantity: {1,-4} ItemType: {2,-10}", item.clientId, item.amount, item.itemType));
                }
                break;
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
            case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
            default:
                break;
        }
    }

    IEnumerator TestProgressBar()
    {
        while (true)
        {
            for (uint i = 0; i < ranksInOrder.Last().expLimit; i++)
            {
                yield return wfeof;
            }
        }
    }

    #region Fetch Data Async
    /// <summary>
    /// Downloads the configuration of the current season.
    /// </summary>
    private async static Task<bool> FetchSeasonDataFromConfigService()
    {
        // Returns false without a download when no current season record is cached. Otherwise the
        // config for that season id is awaited, and the error callback clears success so the
        // time-gated request records a failure.
        if (_seasonCurrentData != null)
        {
            bool success = true;
            seasonConfigContent = await ConfigManager.GetDataFromConfigAsync<SeasonConfigContent>(SharedLogicUtils.Config.ConfigUtils.GetSeasonDocID_V_1_0(_seasonCurrentData.seasonID), SharedLogicUtils.Config.ConfigUtils.GetSeasonKey(_seasonCurrentData.seasonID), error => { success = false; });
            return success;
        }

        return false;
    }

    /// <summary>
    /// Downloads the configuration of the season the player's rank belongs to.
    /// </summary>
    private async static Task<bool> FetchSeasonEndRewardsFromConfigService()
    {
        bool success = true;
        // Uses the player's season index when it is above zero, otherwise the current season id,
        // for both the doc id and the key; an error reports false.
        seasonEndConfigContent = await ConfigManager.GetDataFromConfigAsync<SeasonConfigContent>(SharedLogicUtils.Config.ConfigUtils.GetSeasonDocID_V_1_0(SeasonRank.seasonIndex > 0 ? SeasonRank.seasonIndex : _seasonCurrentData.seasonID), SharedLogicUtils.Config.ConfigUtils.GetSeasonKey(SeasonRank.seasonIndex > 0 ? SeasonRank.seasonIndex : _seasonCurrentData.seasonID), error => { success = false; });

        return success;
    }

    /// <summary>
    /// Downloads and updates season information specific to users.
    /// </summary>
    private async static Task<bool> FetchPlayerSeasonProgress()
    {
        bool success = true;
        // The error callback logs the message and turns the result false.
        await SeasonRank.UpdateSeasonRankInfoAsync(errorResponse =>
        {
            success = false;
			SLULogger.Debug(errorResponse.errorMessage);
        });

        return success;
    }

    /// <summary>
    /// Claims outstanding season prizes since last prize claim.
    /// </summary>
    private async static Task<bool> ClaimSeasonPrizes()
    {
        // Claim Season Prizes
        await SeasonRank.ClaimPrizesAsync(ActionGroupType.SEASON_PRIZE_GET, errorResponse =>
        {
            SLULogger.Debug(errorResponse.errorMessage);
        });

        // Get Currency Update
        await Commerce.GetCurrencyAsync(response =>
        {
            SLULogger.Debug(response.errorMessage);
        });

        // Errors from either call are only logged, so this returns true whenever both awaits
        // complete and the request records success. Currency is fetched after the claim.
        return true;
    }

    /// <summary>
    /// Determines if a prelode/season has ended.
    /// </summary>
    private async static Task<bool> HasSeasonEnded()
    {
        // Same pattern as ClaimSeasonPrizes: asks for the season-end action, refreshes currency,
        // logs errors and returns true.
        await SeasonRank.HasSeasonEnded(ActionGroupType.SEASON_END, errorResponse =>
        {
            SLULogger.Debug(errorResponse.errorMessage);
        });

        // Get Currency Update
        await Commerce.GetCurrencyAsync(errorResponse =>
        {
            SLULogger.Debug(errorResponse.errorMessage);
        });

        return true;
    }
    #endregion

    /// <summary>
    /// seasonConfigContent must be set, since its leagueRankContent is read before any check.
    /// Missing league data, prefab or layout ends the build with leagueTowerFinishedPopulating
    /// unchanged.
    /// </summary>
    IEnumerator PopulateLeagueTower()
    {
        if (seasonConfigContent.leagueRankContent.leagueData == null ||
            !leagueRankPrefab ||
            !leagueTowerLayout)
        {
            yield break;
        }

        seasonTitleText.SetTextByIDFormat("pvp_season_title", BuildSeasonName(seasonConfigContent));

        // Layout and fitter are re-enabled so the new children get arranged; the previous build
        // left them disabled.
        leagueTowerFinishedPopulating = false;
        contentSizeFitter.enabled = true;
        leagueTowerLayout.enabled = true;
        // Clear out old instances if there are any
        foreach (LeagueTowerElement element in leagueElements)
        {
            Destroy(element.GetGameObject());
        }

        if (progressBarInstance)
        {
            Destroy(progressBarInstance.gameObject);
        }

        if (progressBarIconInstance)
        {
            Destroy(progressBarIconInstance.gameObject);
        }

        if (backgroundInstance)
        {
            Destroy(backgroundInstance.gameObject);
        }

        leagueElements.Clear();
        ranksInOrder.Clear();
        rankLeagueDict.Clear();

        // Used only to mark each rank complete when its expLimit is at or below this rank's limit.
        RankData currentPlayersRank = seasonConfigContent.leagueRankContent.GetRankByEXP(SeasonRank.exp);

        bool isLandscape = GameManager.IsLandscapeAspectRatio();
        // Landscape walks leagues and ranks from lowest to highest, portrait from highest to
        // lowest, so children are created in opposite orders and the lists are reversed after the
        // loop.
        int leagueIndex = isLandscape ? 0 : seasonConfigContent.leagueRankContent.leagueData.Count - 1;
        while (isLandscape ? leagueIndex < seasonConfigContent.leagueRankContent.leagueData.Count : leagueIndex >= 0)
        {
            LeagueData currentLeague = seasonConfigContent.leagueRankContent.leagueData[leagueIndex];
            bool playerLeagueComplete = false;

            // Landscape Orientation adds title parts at the beginning of a league,
            // Portrait Orientation adds title parts at the end of a league
            if (isLandscape && leagueIndex - 1 >= 0)
            {
                // In landscape every league but the lowest gets a title before its first rank, set
                // up with the league below. In both orientations a title sits in child order
                // between a league's lowest rank and the league below; portrait also gives the
                // lowest league a title at the very end.
                LeagueTitleParts leagueTitleParts = Instantiate(leagueTitlePrefab, leagueTowerLayout.transform);
                leagueTitleParts.Setup(currentLeague, false, seasonConfigContent.leagueRankContent.leagueData[leagueIndex - 1]);
                leagueElements.Add(leagueTitleParts);
            }

            if (currentLeague.rankData != null)
            {
                int rankIndex = isLandscape ? 0 : currentLeague.rankData.Count - 1;
                while (isLandscape ? rankIndex < currentLeague.rankData.Count : rankIndex >= 0)
                {
                    RankData currentRank = currentLeague.rankData[rankIndex];
                    ranksInOrder.Add(currentRank);
                    // Add throws on a repeated rank name.
                    rankLeagueDict.Add(currentRank.rankName, currentLeague);

                    // Overwritten for every rank, so after the loop it holds the value of the last
                    // rank visited: the league's top rank in landscape, its lowest in portrait,
                    // which the portrait title uses.
                    playerLeagueComplete = currentRank.expLimit <= currentPlayersRank.expLimit;

                    // Landscape Orientation adds seperators at the end of a rank group,
                    // Portrait Orientation adds seperators at the beginning of a rank group
                    if (isLandscape && rankIndex >= 1)
                    {
                        LeagueRankSeperator leagueRankSeperator = Instantiate(rankSeperatorPrefab, leagueTowerLayout.transform);
                        leagueRankSeperator.Setup(seasonConfigContent.leagueRankContent.leagueData[leagueIndex].leagueName, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].leagueColorHex, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].rankData[rankIndex], playerLeagueComplete, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].rankData[rankIndex - 1]);
                        leagueElements.Add(leagueRankSeperator);
                    }

                    LeagueRankGroupParts leagueRankGroupParts = Instantiate(leagueRankPrefab, leagueTowerLayout.transform);
                    if (leagueRankGroupParts)
                    {
                        // The first rank in the league will also use the special prize button.
                        if (rankIndex == 0)
                        {
                            // Only a league's lowest rank carries the prize button. When several
                            // medal prizes exist, the last one checked decides whether the
                            // collected sprite is shown.
                            bool leagueCompleteAndClaimed = false;
                            List<PrizeInfo> currentLeaguePrizes = new List<PrizeInfo>();
                            if (seasonConfigContent.seasonEndRewardsContent.seasonRewards.TryGetValue(currentLeague.leagueName, out currentLeaguePrizes))
                            {
                                foreach (PrizeInfo p in currentLeaguePrizes)
                                {
                                    if (p.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL)
                                    {
                                        leagueCompleteAndClaimed = SeasonRank.claimedPrizes_V_1_0.Contains(p.prizeID);
                                    }
                                }
                            }

                            Sprite rewardSprite = leagueCompleteAndClaimed ? collectedPrizeSprite : screenOverlays.seasonEndRewardsSetter.GetLeagueGiftSprite(currentLeague.leagueName);

                            if (rewardSprite != null)
                            {
                                // The command binds this iteration's leagueIndex, so each button
                                // opens the overlay for its own league; without a sprite the
                                // overload that takes none is used.
                                leagueRankGroupParts.Setup(currentRank, currentLeague, rewardSprite, Command.Obtain<int>(leagueIndex, OpenLeagueRewardOverlay).Execute, playerLeagueComplete);
                            }
                            else
                            {
                                leagueRankGroupParts.Setup(currentRank, currentLeague, Command.Obtain<int>(leagueIndex, OpenLeagueRewardOverlay).Execute, playerLeagueComplete);
                            }
                        }
                        else
                        {
                            // Ranks above a league's lowest get no click action.
                            leagueRankGroupParts.Setup(currentRank, currentLeague, null, playerLeagueComplete);
                        }
                        leagueElements.Add(leagueRankGroupParts);

                        // Landscape Orientation adds seperators at the end of a rank group,
                        // Portrait Orientation adds seperators at the beginning of a rank group
                        if (!isLandscape && rankIndex >= 1)
                        {
                            // Portrait places the separator after the rank group in child order
                            // and landscape before it, so after portrait's reversal both lists
                            // hold it between rankData[rankIndex - 1] and rankData[rankIndex].
                            LeagueRankSeperator leagueRankSeperator = Instantiate(rankSeperatorPrefab, leagueTowerLayout.transform);
                            leagueRankSeperator.Setup(seasonConfigContent.leagueRankContent.leagueData[leagueIndex].leagueName, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].leagueColorHex, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].rankData[rankIndex], playerLeagueComplete, seasonConfigContent.leagueRankContent.leagueData[leagueIndex].rankData[rankIndex - 1]);
                            leagueElements.Add(leagueRankSeperator);
                        }
                    }

                    rankIndex = rankIndex + (isLandscape ? 1 : -1);
                }
            }


            // Portrait Orientation adds title parts at the end of a league,
            if (!isLandscape)
            {
                LeagueTitleParts leagueTitleParts = Instantiate(leagueTitlePrefab, leagueTowerLayout.transform);
                if (leagueIndex - 1 >= 0)
                {
                    leagueTitleParts.Setup(currentLeague, playerLeagueComplete, seasonConfigContent.leagueRankContent.leagueData[leagueIndex - 1]);
                }
                else
                {
                    leagueTitleParts.Setup(currentLeague, playerLeagueComplete, null);
                }
                leagueElements.Add(leagueTitleParts);
            }

            leagueIndex = leagueIndex + (isLandscape ? 1 : -1);
        }

        // Flip Lists for efficient calculations
        if (!isLandscape)
        {
            // After reversal, leagueElements and ranksInOrder run lowest rank first in both
            // orientations, which the index arithmetic in CalculateProgressBarThresholds and
            // SetLeagueProgress relies on. The layout's child order is not reversed.
            leagueElements.Reverse();
            ranksInOrder.Reverse();
        }

        // Resize layout
        LayoutRebuilder.ForceRebuildLayoutImmediate(leagueTowerLayout.transform as RectTransform);
        yield return new WaitForEndOfFrame();
        // The layout is rebuilt and given a frame so element positions are final, then layout and
        // fitter are disabled. The bar, background and icon added next are then not arranged as
        // tower entries, and threshold positions stay fixed.
        contentSizeFitter.enabled = false;
        leagueTowerLayout.enabled = false;

        // Instantiate progress bar
        progressBarInstance = Instantiate(leagueTowerProgressBar, leagueTowerLayout.transform);
        if (!isLandscape)
        {
            (progressBarInstance.transform as RectTransform).SetSiblingIndex(0);
        }
        // Must run after the layout is frozen, since thresholds read the elements' local
        // positions.
        CalculateProgressBarThresholds();

        if (isLandscape)
        {
            // Set progress bar background
            if (progressBarBackground && backgroundInstance == null)
            {
                backgroundInstance = Instantiate(progressBarBackground, leagueTowerLayout.transform);
                RectTransform rectTransform = backgroundInstance.transform as RectTransform;
                rectTransform.SetSiblingIndex(0);
                // The background spans from the left edge to the last threshold, the end of the
                // top rank.
                rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, rankThresholdsInOrder.Last());
            }

            // Set progress bar icon
            if (progressBarIcon && progressBarIconInstance == null)
            {
                progressBarIconInstance = Instantiate(progressBarIcon, leagueTowerLayout.transform);
            }
        }

        // Wait for Season info before requesting specifics in tower
        while (!receivedSeasonRankInfo)
        {
            // The bar fill needs SeasonRank.exp, so the build waits frame by frame for the rank
            // request.
            yield return null;
        }

        SetLeagueProgress();

        // Tower is Populated
        leagueTowerFinishedPopulating = true;
    }

    /// <summary>
    /// Builds one threshold per rank across all leagues, pairing rank n with the nth separator or
    /// title in leagueElements and falling back to the last element once those run out. With two
    /// leagues of three ranks, landscape has four separators and one title, so the sixth rank uses
    /// the last element; portrait has four separators and two titles, one per rank.
    /// </summary>
    private void CalculateProgressBarThresholds()
    {
        rankThresholdsInOrder.Clear();

        bool isLandscape = GameManager.IsLandscapeAspectRatio();
        int thresholdCount = 0;

        // Where keeps leagueElements' lowest-first order.
        LeagueTowerElement[] rankSeperatorsAndTitles = leagueElements.Where(e => e is LeagueRankSeperator || e is LeagueTitleParts).ToArray();

        // create a threshold value for the end of each element
        foreach (LeagueData league in seasonConfigContent.leagueRankContent.leagueData)
        {
            for (int i = 0; i < league.rankData.Count; i++)
            {
                RectTransform rectTransform = null;
                Transform trans = null;
                if (thresholdCount < rankSeperatorsAndTitles.Length)
                {
                    trans = rankSeperatorsAndTitles[thresholdCount].GetGameObject().transform;
                    rectTransform = trans as RectTransform;
                }
                else
                {
                    trans = leagueElements.Last().GetGameObject().transform;
                    rectTransform = trans as RectTransform;
                }

                if (trans != null && rectTransform != null)
                {
                    float thresholdPos = 0f;
                    if (isLandscape)
                    {
                        // Local position plus half the element's size along the tower axis; e.g. x
                        // = 400 and width 100 give 450, stored as 1150 with the default inset.
                        thresholdPos = trans.localPosition.x + (rectTransform.rect.width / 2f);
                    }
                    else
                    {
                        thresholdPos = trans.localPosition.y + (rectTransform.rect.height / 2f);
                    }

                    // Landscape threshold[k] comes from the element after rank k, portrait
                    // threshold[k] from the element before rank k, which sets the index offsets in
                    // SetLeagueProgress.
                    rankThresholdsInOrder.Add(progressBarInset + thresholdPos);
                }

                thresholdCount++;
            }
        }
    }

    /// <summary>
    /// Forces the full refresh branch, then recomputes progress from current SeasonRank data.
    /// </summary>
    public void RankUpSetLeagueProgress()
    {
        runRankUpdate = true;
        SetLeagueProgress();
    }

    public void SetLeagueProgress()
    {
        // Returns early until a tower has been built with at least one rank and one threshold.
        if (ranksInOrder == null || ranksInOrder.Count == 0 || rankThresholdsInOrder.Count == 0)
        {
            return;
        }
        bool isLandscape = GameManager.IsLandscapeAspectRatio();

        // find where the player lies
        RankData currentPlayersRank = ranksInOrder[0];
        // Both default to the lowest rank, so exp inside the first rank, or a loop that ends
        // before reaching the current rank, shows the first rank as both last and current.
        RankData lastPlayersRank = ranksInOrder[0];

        bool foundCurrentRank = false;
        // Stays -1 when the best marker is hidden or absent, which skips the best-marker placement
        // below.
        int bestIndex = -1;
        uint rankLimit = 0;
        for (int i = 0; i < ranksInOrder.Count; i++)
        {
            rankLimit = ranksInOrder[i].expLimit;
            if (!foundCurrentRank)
            {
                // The current rank is the first whose expLimit exceeds exp; exp at or past every
                // limit lands on the last rank.
                if (SeasonRank.exp < rankLimit ||
                    i == ranksInOrder.Count - 1) // edge case: last rank
                {
                    foundCurrentRank = true;

                    float fillStart = 0;
                    uint rankMin = 0;
                    if (i == 0)
                    {
                        // Landscape fills from the threshold ending the previous rank to the one
                        // ending this rank. Portrait fills from the element before this rank to
                        // the element before the next rank, and the last rank reuses its own
                        // threshold.
                        fillStart = progressBarInset + progressBarZero; // start from the startig zero since this is the first rank
                        rankMin = 0;
                    }
                    else
                    {
                        fillStart = rankThresholdsInOrder[i - (isLandscape ? 1 : 0)];
                        rankMin = ranksInOrder[i - 1].expLimit;
                    }

                    float fillEnd = 0;
                    if (isLandscape)
                    {
                        fillEnd = rankThresholdsInOrder[i]; // end at the end of the element in the middle of the rank
                    }
                    else
                    {
                        fillEnd = rankThresholdsInOrder[i + 1 < rankThresholdsInOrder.Count ? i + 1 : i]; // end at the end of the element in the middle of the rank, oriantation opposite of landscape
                    }

                    // With limits 100, 200 and 300 and exp 250: i = 2, rankMin = 200, interpolator
                    // = (250 - 200) / (300 - 200) = 0.5, halfway between the two thresholds.
                    // Mathf.Lerp clamps t to 0..1, so exp beyond the last limit fills only to its
                    // end.
                    float interpolator = (float)(SeasonRank.exp - rankMin) / (float)(ranksInOrder[i].expLimit - rankMin);
                    // The bar starts at -progressBarInset from the parent edge with length
                    // lerpedPos, so its end lands at the element position before the inset was
                    // added into the threshold.
                    float lerpedPos = Mathf.Lerp(fillStart, fillEnd, interpolator);

                    (progressBarInstance.transform as RectTransform).SetInsetAndSizeFromParentEdge(isLandscape ? RectTransform.Edge.Left : RectTransform.Edge.Bottom, -progressBarInset, lerpedPos);

                    if (i > 0)
                    {
                        lastPlayersRank = ranksInOrder[i - 1];
                    }
                    currentPlayersRank = ranksInOrder[i];

                    // Index i is taken among rank groups only, which matches ranksInOrder because
                    // both lists run lowest first.
                    LeagueTowerElement rankParts = leagueElements.Where(e => e is LeagueRankGroupParts).ToArray()[i];
                    currentRankElement = rankParts as LeagueRankGroupParts;
                    if (isLandscape)
                    {
                        if (currentRankElement && currentRankElement.rankGradient)
                        {
                            currentRankElement.rankGradient.SetActive(true);
                        }
                    }

                    // At or above the best exp, or without a best marker, the marker is hidden and
                    // the loop stops, leaving bestIndex at -1.
                    if (SeasonRank.exp >= SeasonRank.highestExp || progressBarInstance.bestProgressRectTransform == null)
                    {
                        if (progressBarInstance.bestProgressRectTransform != null)
                        {
                            progressBarInstance.bestProgressRectTransform.gameObject.SetActive(false);
                        }
                        break;
                    }
                }
            }

            // Otherwise the loop stops at the first rank whose limit exceeds highestExp. This
            // check also runs before the current rank is found, and ends the loop at that index.
            if (progressBarInstance.bestProgressRectTransform != null)
            {
                // find the index that corrolates with the best exp
                if (SeasonRank.highestExp < rankLimit ||
                    i == ranksInOrder.Count - 1) // edge case: last rank)
                {
                    bestIndex = i;
                    break;
                }
            }
        }

        // Both lookups rely on every rank in ranksInOrder being in rankLeagueDict, which holds
        // because PopulateLeagueTower adds each rank to both together.
        LeagueData lastPlayersLeague = rankLeagueDict[lastPlayersRank.rankName];
        LeagueData currentPlayersLeague = rankLeagueDict[currentPlayersRank.rankName];

        // Scrolls to currentRankElement on every call, whichever branch follows.
        SnapToCurrentRank();

        // if rank up, always use the new rank data
        if (runRankUpdate)
        {
            rankPointsText.SetTextByIDFormat(rankPointsText.startResourceId, SeasonRank.exp);

            if (leagueNamePlateParts)
            {
                leagueNamePlateParts.Setup(currentPlayersLeague);
            }

            // The best marker follows the same start and end rules as the bar, using highestExp,
            // and is placed by anchored X in landscape or Y in portrait.
            if (bestIndex > -1)
            {
                progressBarInstance.bestProgressRectTransform.gameObject.SetActive(true);
                float fillStart = 0;
                uint rankMin = 0;
                if (bestIndex == 0)
                {
                    fillStart = progressBarInset + progressBarZero; // start from the startig zero since this is the first rank
                    rankMin = 0;
                }
                else
                {
                    fillStart = rankThresholdsInOrder[bestIndex - (isLandscape ? 1 : 0)];
                    rankMin = ranksInOrder[bestIndex - 1].expLimit;
                }

                float fillEnd = 0;
                if (isLandscape)
                {
                    fillEnd = rankThresholdsInOrder[bestIndex]; // end at the end of the element in the middle of the rank
                }
                else
                {
                    fillEnd = rankThresholdsInOrder[(bestIndex + 1) < rankThresholdsInOrder.Count ? (bestIndex + 1) : bestIndex]; // end at the end of the element in the middle of the rank, oriantation opposite of landscape
                }

                float interpolator = (float)(SeasonRank.highestExp - rankMin) / (float)(ranksInOrder[bestIndex].expLimit - rankMin);
                float lerpedPos = Mathf.Lerp(fillStart, fillEnd, interpolator);

                if (GameManager.IsLandscapeAspectRatio())
                {
                    progressBarInstance.bestProgressRectTransform.SetAnchoredPosX(lerpedPos);
                }
                else
                {
                    progressBarInstance.bestProgressRectTransform.SetAnchoredPosY(lerpedPos);
                }
            }

            foreach (SeasonRankDetails rankController in rankDetails)
            {
                rankController.Setup(lastPlayersRank, currentPlayersRank, currentPlayersLeague, SeasonRank.exp);
            }

            foreach (Image graphic in leagueColorElements)
            {
                if (graphic && currentPlayersLeague != null && currentPlayersLeague.leagueColorHex != null)
                {
                    // A leagueColorHex that TryParseHtmlString rejects leaves the image's color
                    // unchanged.
                    if (ColorUtility.TryParseHtmlString(currentPlayersLeague.leagueColorHex, out Color c))
                    {
                        graphic.color = c;
                    }
                }
            }

            // only animate for rank ups, and only if we have gained exp this match
            // upon reopening without playing a match, we`ll slam to the current spot
            if (SeasonRank.previousMatchExpDelta > 0)
            {
                // lastPlayersRank is the rank just below the current one, so the leagues differ
                // only when the current rank is the lowest of its league, which plays the
                // league-up cue. Either cue switches to silence and then front-end music after
                // four seconds.
                if (lastPlayersLeague.leagueName == currentPlayersLeague.leagueName)
                {
                    GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_RankUp);
                    AnywhereCoroutine.Instance.YieldForSeconds(4).ThenExecute(Command.Obtain(() =>
                    {
                        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_Silence);
                        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);
                    }));
                }
                else
                {
                    GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_LeagueUp);
                    AnywhereCoroutine.Instance.YieldForSeconds(4).ThenExecute(Command.Obtain(() =>
                    {
                        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_Silence);
                        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);
                    }));
                }

                // Animates from the pre-match exp to the current exp; e.g. exp 250 with delta 40
                // animates from 210 to 250.
                playScreenRank.AnimateToExp(seasonConfigContent, SeasonRank.exp - (uint)SeasonRank.previousMatchExpDelta, SeasonRank.exp);

                // clear out the previous match delta so we know we have seen this animation and do not need to re-play it if the player opens this screen again without playing another match.
                SeasonRank.ClearPreviousMatchExpDelta( errorResponse =>
                {
                    SLULogger.Debug(errorResponse.errorMessage);
                });
            }
            else
            {
                // With no unseen match exp, the play-screen rank is set directly.
                playScreenRank.Setup(lastPlayersRank, currentPlayersRank, currentPlayersLeague, SeasonRank.exp);
            }

            if (progressBarInstance.currentProgressText)
            {
                progressBarInstance.currentProgressText.SetTextByIDFormat(progressBarInstance.currentProgressText.startResourceId, SeasonRank.exp);
            }

            if (progressBarInstance.bestProgressText)
            {
                progressBarInstance.bestProgressText.SetTextByIDFormat(progressBarInstance.bestProgressText.startResourceId, SeasonRank.highestExp);
            }

            if (snapToButton)
            {
                snapToButton.Setup(currentPlayersRank, currentPlayersLeague, null, true);
            }
        }
        else
        {
            // special case: a rank up happened, but we loaded the league tower before we ever deisplayed the old data
            // if you rank up, we wont ever save "previous match exp delta" though, so if we have a previous exp delta, just use it
            // note that playing multiple matches during the flow is not supported, if you do lose progress. We could have a separate feild for "num matches not displayed since last time this screen was open" 
            if (SeasonRank.previousMatchExpDelta > 0 && SeasonRank.exp - SeasonRank.previousMatchExpDelta < lastPlayersRank.expLimit)
            {
                // With limits 100 and 200, exp 120 and delta 30, the current rank is the second
                // and lastPlayersRank the first. Pre-match exp 90 is below 100, so the nameplate
                // and play-screen rank show the first rank at 90; otherwise they show the current
                // rank at current exp.
                if (leagueNamePlateParts)
                {
                    leagueNamePlateParts.Setup(lastPlayersLeague);
                }
                playScreenRank.Setup(lastPlayersRank, lastPlayersRank, lastPlayersLeague, SeasonRank.exp - (uint)SeasonRank.previousMatchExpDelta);
            }
            else
            {
                if (leagueNamePlateParts)
                {
                    leagueNamePlateParts.Setup(currentPlayersLeague);
                }
                playScreenRank.Setup(currentPlayersRank, currentPlayersRank, currentPlayersLeague, SeasonRank.exp);
            }
        }
    }

    /// <summary>
    /// Runs every frame to keep snapToButton's visibility in step with scrolling.
    /// </summary>
    private void Update()
    {
        UpdateSnapToButton();
    }

    private void UpdateSnapToButton()
    {
        if (scrollRect && currentRankElement)
        {
            // Only y is tested, in the scroll view's local space. The button hides while the
            // current rank lies strictly between 300 units above the viewport's yMin and its yMax,
            // and shows otherwise; SetActive is called only when the state changes.
            var viewportTopThreshold = scrollRect.viewport.rect.yMin + 300;  // bottom of viewport + 300
            var viewportBottomThreshold = scrollRect.viewport.rect.yMax;    // top of viewport
            var elementPosition = scrollRect.transform.InverseTransformPoint(currentRankElement.transform.position).y;
            bool elementIsvisible = (currentRankElement && elementPosition > viewportTopThreshold && elementPosition < viewportBottomThreshold);

            if (elementIsvisible)
            {
                if (snapToButton && snapToButton.gameObject.activeSelf)
                {
                    snapToButton.gameObject.SetActive(false);
                }
            }
            else if (snapToButton && !snapToButton.gameObject.activeSelf)
            {
                snapToButton.gameObject.SetActive(true);
            }
        }
    }
    
    public void SnapToCurrentRank()
    {
        if (currentRankElement != null)
        {
            SnapTo(currentRankElement.transform as RectTransform);
        }
    }
    
    /// <summary>
    /// Scroll inertia is stopped first so it does not move the content right after it is placed.
    /// </summary>
    private void SnapTo(RectTransform target)
    {
        scrollRect.StopMovement();
        
        // The offset between content and target in the scroll view's space becomes the content's
        // anchored position along the tower axis, keeping the other axis; e.g. content at x = 0
        // and target at x = 800 give x = -800.
        RectTransform content = scrollRect.content;
        Vector2 targetPos = (Vector2)scrollRect.transform.InverseTransformPoint(content.position)
                            - (Vector2)scrollRect.transform.InverseTransformPoint(target.position);

        if (GameManager.IsLandscapeAspectRatio())
        {
            targetPos.y = content.anchoredPosition.y;
        }
        else
        {
            targetPos.x = content.anchoredPosition.x;
        }
        content.anchoredPosition = targetPos;
        
        // Clamping the normalized positions to 0..1 pulls the content back inside its scroll range
        // when the target is near either end.
        scrollRect.horizontalNormalizedPosition = Mathf.Clamp( scrollRect.horizontalNormalizedPosition, 0, 1);
        scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0, 1);
    }
    
    /// <summary>
    /// Opened from a league's prize button with that league's index. leagueExp is the top rank
    /// limit of the league below, or 0 for the lowest league, and GetLeagueByEXP turns it into the
    /// selected league's name. currentLeagueMinExp is what GetMinEXPForLeague returns for the
    /// player's highest exp.
    /// </summary>
    public void OpenLeagueRewardOverlay(int leagueDataIndex)
    {
        rewards.Clear();
		selectedLeagueRewards.Clear();

		//above that league threshold
		uint currentLeagueMinExp = seasonConfigContent.leagueRankContent.GetMinEXPForLeague(SeasonRank.highestExp);
        string currentLeague = seasonConfigContent.leagueRankContent.GetLeagueByEXP(currentLeagueMinExp);

		LeagueData currentLeagueData = seasonConfigContent.leagueRankContent.GetLeagueData(currentLeague);

		//below currently selected league
		uint leagueExp = leagueDataIndex - 1 < 0 ? 0 : seasonConfigContent.leagueRankContent.leagueData[leagueDataIndex - 1].rankData.Last().expLimit;
		string league = seasonConfigContent.leagueRankContent.GetLeagueByEXP(leagueExp);
        
        leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.NO_CLAIMS;

        List<ItemData> notClaimedCache = new List<ItemData>();

        //below that league threshold
        bool leagueNotAchieved = IsLeagueAchieved(leagueExp, currentLeagueMinExp);
		// IsLeagueAchieved returns true when leagueExp is greater than currentLeagueMinExp; only
		// the false case gathers unclaimed medals.
		if (!leagueNotAchieved)
		{			
			notClaimedCache = LeagueAchieved(currentLeagueMinExp, league);
		}

		// For a league above the player's the cache is empty, so the status set by
		// IsLeagueAchieved decides which list is shown.
		ActivateLeagueRewardsOverlay(league, currentLeagueMinExp, notClaimedCache);
	}

    // Check if league wasnt achieved and check for prereqs
    private bool IsLeagueAchieved(uint leagueSelectedExp, uint leagueExp)
    {
        // When the selected start exp is greater, status becomes PREREQ and rewards gains the
        // medal item sets of the league whose min exp equals it; the search stops after that
        // league. Returns false with nothing changed otherwise.
        if (leagueSelectedExp > leagueExp)
        {
			// check for prereq medal
			foreach (var kvp in seasonConfigContent.seasonEndRewardsContent.seasonRewards)
			{
				if (seasonConfigContent.leagueRankContent.GetLeagueMinExp(kvp.Key) == leagueSelectedExp)
				{
					leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PREREQ;

					foreach (PrizeInfo pi in kvp.Value)
					{
						ItemSet itemSet;
						if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL && ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
						{
							rewards.AddRange(itemSet.itemSet);
						}
					}
					break;
				}
			}

			return true;									
        }
        return false;
    }

    // Check if league was achieved and details about already claimed rewards
    private List<ItemData> LeagueAchieved(uint leagueExp, string selectedLeague)
    {
        // Each medal prize of a league starting at or below leagueExp is sorted: a claimed one
        // sets ALL_CLAIMED, an unclaimed one adds its item set to the returned cache. Prizes
        // missing from the item set database add nothing.
        List<ItemData> notClaimedCache = new List<ItemData>();

        foreach (var kvp in seasonConfigContent.seasonEndRewardsContent.seasonRewards)
        {
            if (seasonConfigContent.leagueRankContent.GetLeagueMinExp(kvp.Key) <= leagueExp) // all rewards for this league and leagues below
            {
                foreach (PrizeInfo pi in kvp.Value)
                {
                    if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL)
                    {
                        bool req = false;
                        if (SeasonRank.claimedPrizes_V_1_0.Contains(pi.prizeID))
                        {
                            leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.ALL_CLAIMED;
                        }
                        else
                        {
                            req = true;
                        }

                        ItemSet itemSet;
                        if (ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
                        {
                            if (req == true)
                            {
                                notClaimedCache.AddRange(itemSet.itemSet);
                            }
                            else
                            {
                                // A claimed medal of the selected league empties the cache, stores
                                // its items in selectedLeagueRewards and opens the overlay at
                                // once, returning null.
                                if (kvp.Key == selectedLeague && req == false)
                                {
									notClaimedCache.Clear();
									selectedLeagueRewards.AddRange(itemSet.itemSet);
                                    ActivateLeagueRewardsOverlay(selectedLeague, leagueExp, notClaimedCache);
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
        }

        return notClaimedCache;
    }
	private void ActivateLeagueRewardsOverlay(string selectedLeague, uint leagueExp, List<ItemData> notClaimedCache = null)
	{
        LeagueData leagueData = seasonConfigContent.leagueRankContent.GetLeagueData(selectedLeague);

		leagueRewardOptions.expLimit = leagueExp;
		leagueRewardOptions.claimedPrizes = SeasonRank.claimedPrizes_V_1_0;
		leagueRewardOptions.currentExp = SeasonRank.exp;
		leagueRewardOptions.leagueName = leagueData.leagueName;
        leagueRewardOptions.leagueFrame = leagueData.leagueFrame;
        leagueRewardOptions.leagueColorHex = leagueData.leagueColorHex;
		// Any unclaimed items switch the status to PARTIAL_CLAIMS; a null or empty cache keeps the
		// status the earlier checks set.
		leagueRewardOptions.claimStatus = (notClaimedCache != null && notClaimedCache.Count > 0) ? RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PARTIAL_CLAIMS : leagueRewardOptions.claimStatus;
		// The overlay's callback refreshes the ladder with a full rank update.
		leagueRewardOptions.updateLeagueTower = () => { UpdateLeagueLadder(true); };

		Sprite selectedSprite = screenOverlays.seasonEndRewardsSetter.GetLeagueGiftSprite(leagueData.leagueName);
		if (selectedSprite != null)
		{
			leagueRewardOptions.leagueRewardSprite = selectedSprite;
		}

		// PARTIAL_CLAIMS shows the unclaimed items and ALL_CLAIMED the selected league's medal
		// items. Otherwise rewards is shown, holding the prerequisite medals for PREREQ and
		// nothing for NO_CLAIMS, since it was cleared on opening.
		if (leagueRewardOptions.claimStatus == RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PARTIAL_CLAIMS)
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(notClaimedCache.ToArray(), leagueRewardOptions, true);
		}
		else if (leagueRewardOptions.claimStatus == RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.ALL_CLAIMED)
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(selectedLeagueRewards.ToArray(), leagueRewardOptions, true);
		}
		else
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(rewards.ToArray(), leagueRewardOptions, true);
		}
	}

	/// <summary>
	/// Season-end variant reading seasonEndConfigContent, so that config must be loaded.
	/// Prerequisite and achieved checks share one loop; in the achieved branch every medal set goes
	/// into rewards, claimed or not, and unclaimed ones also go into notClaimedCache.
	/// </summary>
	public void OpenLadderEndLeagueRewardOverlay(int leagueDataIndex)
    {
		rewards.Clear();
		List<ItemData> notClaimedCache = new List<ItemData>();

		//above that league threshold
		uint currentLeagueMinExp = seasonEndConfigContent.leagueRankContent.GetMinEXPForLeague(SeasonRank.highestExp);
		string currentLeague = seasonEndConfigContent.leagueRankContent.GetLeagueByEXP(currentLeagueMinExp);

		seasonEndConfigContent.leagueRankContent.GetLeagueData(currentLeague);

		//below currently selected league
		uint leagueExp = leagueDataIndex - 1 < 0 ? 0 : seasonEndConfigContent.leagueRankContent.leagueData[leagueDataIndex - 1].rankData.Last().expLimit;
		string league = seasonEndConfigContent.leagueRankContent.GetLeagueByEXP(leagueExp);

		LeagueData leagueData = seasonEndConfigContent.leagueRankContent.GetLeagueData(league);

		leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.NO_CLAIMS;

        foreach (var kvp in seasonEndConfigContent.seasonEndRewardsContent.seasonRewards)
        {
            uint minExp = seasonEndConfigContent.leagueRankContent.GetLeagueMinExp(kvp.Key);
            if (leagueExp > currentLeagueMinExp)
            {
                if (minExp == leagueExp)
                {
					leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PREREQ;

					foreach (PrizeInfo pi in kvp.Value)
					{
						ItemSet itemSet;
						if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL && ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
						{
							rewards.AddRange(itemSet.itemSet);
						}
					}
				}
            }
            else if (minExp <= currentLeagueMinExp) // all rewards for this league and leagues below
            {
				foreach (PrizeInfo pi in kvp.Value)
				{
					if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL)
					{
						bool req = false;
						if (SeasonRank.claimedPrizes_V_1_0.Contains(pi.prizeID))
						{
							leagueRewardOptions.claimStatus = RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.ALL_CLAIMED;
						}
						else
						{
							req = true;
						}

						ItemSet itemSet;
						if (ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
						{
							if (req == true)
							{
								notClaimedCache.AddRange(itemSet.itemSet);
							}

							rewards.AddRange(itemSet.itemSet);
						}
					}
				}
			}
		}

		// Here expLimit is the start exp of the player's league, not of the selected league.
		leagueRewardOptions.expLimit = currentLeagueMinExp;
		leagueRewardOptions.claimedPrizes = SeasonRank.claimedPrizes_V_1_0;
		leagueRewardOptions.currentExp = SeasonRank.exp;
		leagueRewardOptions.leagueName = leagueData.leagueName;
        leagueRewardOptions.leagueFrame = leagueData.leagueFrame;
        leagueRewardOptions.leagueColorHex = leagueData.leagueColorHex;
		leagueRewardOptions.claimStatus = (notClaimedCache.Count > 0) ? RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PARTIAL_CLAIMS : leagueRewardOptions.claimStatus;
		// Closing the overlay runs CheckIfSeasonEnded again, so the season-end check repeats for
		// what is still unclaimed.
		leagueRewardOptions.updateLeagueTower = CheckIfSeasonEnded;
		Sprite selectedSprite = screenOverlays.seasonEndRewardsSetter.GetLeagueGiftSprite(leagueData.leagueName);
		if (selectedSprite != null)
		{
			leagueRewardOptions.leagueRewardSprite = selectedSprite;
		}

		if (leagueRewardOptions.claimStatus == RewardOverlaysController.LeagueRewardOptions.CLAIMSTATUS.PARTIAL_CLAIMS)
		{
			// The final Activate argument is false on this path and true on the other overlay
			// paths.
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(notClaimedCache.ToArray(), leagueRewardOptions, false);
		}
		else
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(rewards.ToArray(), leagueRewardOptions, false);
		}
	}

	public void OpenSeasonRewardsOverlay()
    {
        List<ItemData> seasonRewards = new List<ItemData>();

        // get rewards at highest exp
        string currentLeague = seasonConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.exp);
        // Collects SEASON_KEEPS item sets for the league of SeasonRank.exp; a league with no entry
        // yields an empty list.
        if (seasonConfigContent.seasonEndRewardsContent.seasonRewards.ContainsKey(currentLeague))
        {
            foreach (PrizeInfo pi in seasonConfigContent.seasonEndRewardsContent.seasonRewards[currentLeague])
            {
                ItemSet itemSet;
                if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_KEEPS && ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
                {
                    seasonRewards.AddRange(itemSet.itemSet);
                }
            }
        }

        // make overlay
        RewardOverlaysController.SeasonRewardOptions options = new RewardOverlaysController.SeasonRewardOptions()
        {
            callToAction = () => {
                // Started on this component, so the claim coroutine stops if the object is
                // disabled or destroyed.
                StartCoroutine(SeasonPrizeClaimRequest());
            }
        };
        ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.rewardsOverlay.Activate(seasonRewards.ToArray(), options, true);
    }

    /// <summary>
    /// Non-null while a season-end check runs. Each exit clears it, the last one through the
    /// season-end overlay's close callback, so another check can start.
    /// </summary>
    private IEnumerator ie_CheckSeasonEnded = null;
    public void CheckIfSeasonEnded()
    {
		// Avoids Season checks coming in before consent flow (May be able to revisit in future implmentation)
        if (ie_CheckSeasonEnded == null && ConsentFlow.consentDone)
        {
            // Further calls are ignored while a check is running or before consent is done.
            ie_CheckSeasonEnded = CheckSeasonEnded();
            StartCoroutine(ie_CheckSeasonEnded);
        }
    }

    public IEnumerator CheckSeasonEnded()
    {
        // Waits until the first rank request has finished, whatever its result.
        while (!seasonInfoRequested)
        {
            yield return null;
        }

        // current season the client has been the same season as config
        // pull in season end data usually due to, sudden rank up during viewing
        if (seasonEndConfigContent == null || seasonEndConfigContent.seasonID != SeasonRank.seasonIndex)
        {

            // Runs when no season-end config is held or it belongs to another season. A time-gate
            // or already-running block continues with whatever config is held and skips setting
            // the timer.
            yield return seasonEndRewardInfoRequest.DoRequest();

            ProfileServiceManager.TimeGatedRequest.ResultCode result = seasonEndRewardInfoRequest.GetResult();

            switch (result)
            {
                case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
                case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING:
                    break;
                case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
                    // A failed load of the season-end config ends the check and clears
                    // ie_CheckSeasonEnded, so a later call checks again.
                    ie_CheckSeasonEnded = null;
                    yield break;
                case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
					SetSeasonTimer();
                    break;
            }
        }
        else
        {
            SetSeasonTimer();
        }
		
		// if the client config has not changed over to the new season, display end of league rewards

		if (SeasonRank.seasonIndex < _seasonCurrentData.seasonID && SeasonRank.seasonIndex > 0)
		{
			// Runs only when the player's season is older than the current one and above zero.
			// Leagues from the lowest up to the player's league, found from highestExp, are
			// scanned. The first unclaimed medal waits until navigation is idle and no overlay is
			// open, then opens the season-end league overlay for the player's league and ends the
			// check.
			string playerLeague = seasonEndConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.highestExp);
			int leagueIndex = seasonEndConfigContent.leagueRankContent.leagueData.FindIndex(l => l.leagueName == playerLeague);
			
			if (leagueIndex> (-1))
			{
				for (int i = 0; i <= leagueIndex; i++)
				{                    
					if(seasonEndConfigContent.seasonEndRewardsContent.seasonRewards.TryGetValue(seasonEndConfigContent.leagueRankContent.leagueData[i].leagueName, out List<PrizeInfo> currentLeaguePrizes))
					{
						foreach (PrizeInfo p in currentLeaguePrizes)
						{
							if (p.prizeType == PrizeInfo.PRIZETYPE.SEASON_ONCEONLY_MEDAL && !SeasonRank.claimedPrizes_V_1_0.Contains(p.prizeID))
							{
								while (ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy || ManagerSingleton<OverlayManager>.instance.currentOverlay != null)
								{
									yield return null;
								}
								OpenLadderEndLeagueRewardOverlay(leagueIndex);
                                ie_CheckSeasonEnded = null;
								yield break;
							}
						}
					}
				}

            }
		}

        // Otherwise keep-rewards for the league of the player's current exp are shown; with no
        // season-end config the list stays empty and the overlay receives a null config.
        List<ItemData> seasonEndRewards = new List<ItemData>();

        // use the seasonEndConfigContent if it exists
        if (seasonEndConfigContent != null)
        {
			// get rewards at highest exp
			string currentLeague = seasonEndConfigContent.leagueRankContent.GetLeagueByEXP(SeasonRank.exp);
            if(!seasonEndConfigContent.seasonEndRewardsContent.seasonRewards.ContainsKey(currentLeague))
            {
                // No keep-rewards entry for the player's league ends the check, and
                // ie_CheckSeasonEnded is cleared.
                ie_CheckSeasonEnded = null;
                yield break;
            }

			foreach (PrizeInfo pi in seasonEndConfigContent.seasonEndRewardsContent.seasonRewards[currentLeague])
			{
				ItemSet itemSet;
				if (pi.prizeType == PrizeInfo.PRIZETYPE.SEASON_KEEPS && ItemSetDatabaseManager.instance.ItemSets.TryGetValue(pi.prizeID, out itemSet))
				{
					seasonEndRewards.AddRange(itemSet.itemSet);
				}
			}
		}

		// The first callback refreshes the ladder with a rank update, the second clears
		// ie_CheckSeasonEnded.
		screenOverlays.seasonEndRewardsSetter.Activate(seasonEndRewards.ToArray(), seasonEndConfigContent, ()=> { UpdateLeagueLadder(true); }, () => { ie_CheckSeasonEnded = null; });
	}

    public void SetSeasonTimer()
    {       
		// The end date is read only when seasonConfigContent is set.
		if (seasonConfigContent == null)
		{
			return;
		}
		// The end date comes from the current season config, even when the season-end check calls
		// this.
		DateTime dateTimeEnd = new DateValue(seasonConfigContent.endDate).ToDateTime();
        if (seasonTimer && seasonConfigContent != null)
        {
            seasonTimer.SetEndTime(dateTimeEnd);
        }
        
        if (playMenuTimer)
        {
            // check if the season is about to end
            TimeSpan remaining =  dateTimeEnd - DateTime.UtcNow;
            // TimeSpan.Days truncates to whole days: 6 days 23 hours gives 6 and shows the timer,
            // 7 days 1 hour gives 7 and hides it, and a past end date gives zero or less, so the
            // timer shows.
            playMenuTimer.gameObject.SetActive(remaining.Days < DAYS_TO_SHOW_PLAY_MENU_TIMER);
            playMenuTimer.SetEndTime(dateTimeEnd);
        }
    }

    /// <summary>
    /// Fills the shared info popup with the ranked header and the season info text, then opens it.
    /// </summary>
    public void OpenSeasonInfo()
    {
        ManagerSingleton<OverlayManager>.instance.infoPopup.headerText.SetTextByIDFormat("home_ranked");
        ManagerSingleton<OverlayManager>.instance.infoPopup.bodyText.SetTextByID("pvp_info");
        ManagerSingleton<OverlayManager>.instance.infoPopup.Activate();
    }
}
