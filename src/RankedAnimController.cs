using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;

/// <summary>
/// The controller for animating between ranks and letting the user know when they reach a new rank or league
/// </summary>
public class RankedAnimController : MonoBehaviour
{
    public enum Mode
    {
        NEW_RANK,
        NEW_LEAGUE
    }

    [Header("Internal References")]
    [SerializeField]
    private SeasonRankDetails mainSeasonRankDetails;            /// Main season rank details
    [SerializeField]
    private Animation anim;                                     /// Main animation for when we update our rank or league
    [SerializeField]
    private LocText messageTxt;                                 /// Message text reflecting the current rank or league

    [SerializeField]
    private List<ParticleSystem> rankDetailsAnimationFX;

    /// <summary>
    /// These three fields are overwritten by the animation coroutine and read by
    /// OnAnimationTrigger.
    /// </summary>
    private SharedLogicUtils.source.DataTypes.Season.RankData prevRankData;         // The previous rank data we think we're at (displayed infront)
    private SharedLogicUtils.source.DataTypes.Season.RankData newRankData;          // The tracked rank data we're aiming for (displayed behind)
    private SharedLogicUtils.source.DataTypes.Season.LeagueData newLeagueData;      // The league data for our reference

    [Header("Variables")]
    [SerializeField]
    private float animateDurationInSeconds = 1;

    private Coroutine rankDetailsAnimationCoroutine;

    /// <summary>
    /// Stop running the animation coroutine when this all smashes
    /// </summary>
    private void OnDestroy()
    {
        StopRankDetailsCoroutine();
    }

    /// <summary>
    /// Setup all of the details for this anim controller
    /// </summary>
    /// <param name="prevRankTier">The previous rank tier</param>
    /// <param name="newRankTier">The new rank tier we've just reached</param>
    /// <param name="newLeagueTier">The league this new rank is a part of</param>
    /// <param name="exp">The total exp of this new rank</param>
    public void Setup(SharedLogicUtils.source.DataTypes.Season.RankData prevRankTier, SharedLogicUtils.source.DataTypes.Season.RankData newRankTier, SharedLogicUtils.source.DataTypes.Season.LeagueData newLeagueTier, uint exp)
    {
        if (rankDetailsAnimationCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(rankDetailsAnimationCoroutine);
            rankDetailsAnimationCoroutine = null;
        }

        // The rank details are drawn at once from the given data; the cached fields below serve
        // the later animation trigger.
        mainSeasonRankDetails.Setup(prevRankTier, newRankTier, newLeagueTier, exp);

        prevRankData = prevRankTier;
        newRankData = newRankTier;
        newLeagueData = newLeagueTier;
    }

    /// <summary>
    /// Play the animation for the specified mode
    /// </summary>
    /// <param name="animMode">The animation mode</param>
    public void Play(Mode animMode)
    {
        switch (animMode)
        {
            case Mode.NEW_RANK:
                messageTxt.SetTextByID("pvp_new_rank");
                break;
            default:
                // Any mode other than NEW_RANK shows the league welcome using the cached league
                // name.
                messageTxt.SetTextByIDFormatIDs("pvp_welcome_to_league", newLeagueData.leagueName);
                break;
        }

        anim.Play();
    }

    /// <summary>
    /// Animate from a start exp to an end exp for the rank displays
    /// </summary>
    /// <param name="seasonConfigContent">The season config content, use to get league and rank data</param>
    /// <param name="startExp">The exp we start at for displaying</param>
    /// <param name="endExp">The exp we end at for displaying</param>
    public void AnimateToExp(SharedLogicUtils.source.DataTypes.Season.SeasonConfigContent seasonConfigContent, uint startExp, uint endExp)
    {
        StopRankDetailsCoroutine();
        // It runs on the shared coroutine host, so OnDestroy has to stop it or it would outlive
        // this object.
        rankDetailsAnimationCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_AnimateRankDetailsToExp(seasonConfigContent, startExp, endExp));
    }

    /// <summary>
    /// Stops the coroutine animating towards an exp value
    /// </summary>
    private void StopRankDetailsCoroutine()
    {
        if (rankDetailsAnimationCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(rankDetailsAnimationCoroutine);
            rankDetailsAnimationCoroutine = null;
        }
    }

    /// <summary>
    /// The coroutine to animate frow a beginning to an end exp value
    /// </summary>
    /// <param name="seasonConfigContent">The season config, used to get league and rank data</param>
    /// <param name="startExp">The starting exp end</param>
    /// <param name="endExp">The ending exp end</param>
    /// <returns></returns>
    private System.Collections.IEnumerator IE_AnimateRankDetailsToExp(SharedLogicUtils.source.DataTypes.Season.SeasonConfigContent seasonConfigContent, uint startExp, uint endExp)
    {
        // We make this check first because its quick and likely to need it somewhere soon in the main loop
        while (!gameObject.activeInHierarchy) { yield return null; }

        // These indices must keep pointing into leagues and rankData; the climb loop below relies
        // on them staying in step with newLeagueData and newRankData.
        int leagueIndex = 0;
        int rankIndex = 0;

        // Figure out where we should start, if we skipped levels (1-2 season, etc) we need to know what the real data will be
        // this will set the exp to start at the beginning of a valid league or rank level
        newRankData = null;

        var leagues = seasonConfigContent.leagueRankContent.leagueData;
        while (leagueIndex < leagues.Count)
        {
            bool rankFound = false;
            rankIndex = 0;

            newLeagueData = leagues[leagueIndex];

            while (rankIndex < newLeagueData.rankData.Count)
            {
                SharedLogicUtils.source.DataTypes.Season.RankData testRankData = newLeagueData.rankData[rankIndex];
                // For the first rank checked, prev and new are the same rank, so there is no
                // previous step to show.
                prevRankData = (newRankData != null) ? newRankData : testRankData;
                newRankData = testRankData;

                // Are we under the noob tier exp, then thats where we are at currently
                if (testRankData.expLimit > startExp)
                {
                    rankFound = true;
                    break;
                }

                rankIndex++;
            }

            if (rankFound)
            {
                // Found our current league and rank, this will keep current var's set up and we don't need to keep searching
                break;
            }
            else
            {
                leagueIndex++;
            }
        }

        if (leagueIndex >= leagues.Count)
        {
            leagueIndex = leagues.Count - 1;
            rankIndex = newLeagueData.rankData.Count - 1;
        }

        // When skipping, the loop runs once with curExp set to endExp and then exits through the
        // endExp check.
        bool skipToEnd = animateDurationInSeconds <= 0 || startExp == endExp;

        bool playNewLeagueAnim = false;
        bool playNewRankAnim = false;

        if (!skipToEnd)
        {
            _CoreUtils.PlayParticleSystems(rankDetailsAnimationFX);
        }

        float time = 0;
        while (time < animateDurationInSeconds || skipToEnd)
        {
            uint curExp;
            if (skipToEnd)
            {
                curExp = endExp;
            }
            else
            {
                time += Time.deltaTime;
                float t = Mathf.Clamp01(time / animateDurationInSeconds);
                // Linear interpolation; with start 100, end 300 and t 0.5 this gives 200. The
                // subtraction is signed, so an endExp below startExp moves the value down.
                curExp = (uint)((long)startExp + (long)(t * ((long)endExp - startExp)));
            }

            // Check to see if we've hit the limit for our rank
            while (curExp >= newRankData.expLimit)
            {
                // Check to see if its time to switch to a new league
                if (rankIndex + 1 >= leagues[leagueIndex].rankData.Count)
                {
                    // At the top rank of the last league the inner loop breaks, leaving curExp
                    // above the final limit.
                    if (leagueIndex + 1 >= leagues.Count)
                    {
                        // We've reached our maximum league level, we're done
                        break;
                    }
                    else
                    {
                        // We've reached a new league level, update the anims
                        leagueIndex++;
                        rankIndex = 0;

                        prevRankData = newRankData;
                        newLeagueData = leagues[leagueIndex];
                        newRankData = newLeagueData.rankData[rankIndex];

                        playNewLeagueAnim = true;
                    }
                }
                else
                {
                    // We've reached a new rank level, update the anims
                    rankIndex++;

                    prevRankData = newRankData;
                    newRankData = newLeagueData.rankData[rankIndex];

                    playNewRankAnim = true;
                }
            }

            // At t of 1, curExp equals endExp exactly, so this is where a timed run finishes.
            if (curExp == endExp)
            {
                // We've reached our end, we can stop this endless loop
                break;
            }

            yield return null;
        }

        _CoreUtils.StopParticleSystems(rankDetailsAnimationFX);

        // Play the notification animation
        if (playNewLeagueAnim)
        {
            Play(Mode.NEW_LEAGUE);
        }
        else if (playNewRankAnim)
        {
            Play(Mode.NEW_RANK);
        }

        rankDetailsAnimationCoroutine = null;
    }

    /// <summary>
    /// Triggered when the animation occurs in the updating process, this is a slightly more jolly in the right direction to avoid snapping on back animations
    /// </summary>
    public void OnAnimationTrigger()
    {
        // The exp shown comes from the client's current season rank, not from the animated value.
        mainSeasonRankDetails.Setup(prevRankData, newRankData, newLeagueData, RainierClientSDK.source.SeasonRank.SeasonRank.exp);
    }

}
