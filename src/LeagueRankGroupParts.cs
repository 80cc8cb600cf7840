/*
 * Sets up one rank entry of the league tower: rank and league titles, an optional rewards button,
 * a reward icon, and textures for the league frame and rank icon. The two overloads that take data
 * objects both go through the string-based Setup; the RankData one also sets up the name plate and
 * tints the entry for achieved or unachieved ranks. Textures come from the "leagueicons" asset
 * bundle. The stored asset names and assetBundleLoadCoroutine coordinate loading, so a frame or
 * icon loads only when its name changes and the bundle is loaded once.
 */
using SharedLogicUtils;
using SharedLogicUtils.source.DataTypes.Season;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LeagueRankGroupParts : MonoBehaviour, LeagueTowerElement
{
    public LocText rankTitleText;
    public LocText leagueTitleText;
    public LeagueNamePlateParts leaguePlateParts;
    public Button leagueRewardsButton;
    public RawImage leagueFrame;
    public RawImage rankImage;
    public Image rewardIcon;
    public GameObject rankGradient;
    public GameObject rankNamePlate;
    public List<Image> rankColors = new List<Image>();
    public float unachievedRankDarkness = 0.5f;
    Dictionary<string, Color> fallbackColors = new Dictionary<string, Color>
        {
            { "quick_league" , new Color(6f/255f, 121f/255f, 178f/255f, 1)},
            { "poke_league" , new Color(255f/255f, 40f/255f, 49f/255f, 1)},
            { "great_league" , new Color(255f/255f, 40f/255f, 49f/255f, 1)},
            { "ultra_league" , new Color(255f/255f, 40f/255f, 49f/255f, 1)},
            { "master_league" , new Color(255f/255f, 40f/255f, 49f/255f, 1)},
            { "arceus_league" , new Color(255f/255f, 40f/255f, 49f/255f, 1)}
        };

    private string leagueFrameAssetName;
    private string rankIconAssetName;
    private Coroutine assetBundleLoadCoroutine;

    /// <summary>
    /// Same as the full RankData overload, with no reward sprite.
    /// </summary>
    public void Setup(RankData rankData, LeagueData leagueData, UnityAction buttonAction, bool rankAchieved = true)
    {
        Setup(rankData, leagueData, null, buttonAction, rankAchieved);
    }

    public void Setup(RankData rankData, LeagueData leagueData, Sprite rewardSprite, UnityAction buttonAction, bool rankAchieved)
    {
        // rankData and leagueData are read directly, so both must be non-null here.
        Setup(rankData.rankName, rankData.rankImage, leagueData.leagueName, leagueData.leagueFrame, null, rewardSprite, buttonAction, rankAchieved);

        if (leaguePlateParts)
        {
            leaguePlateParts.Setup(leagueData, rankAchieved);
        }
        SetRankColors(leagueData, rankAchieved);
    }

    public void Setup(string rankText, string rankIcon, string leagueText, string leagueBorder, string leagueColor, Sprite rewardSprite, UnityAction buttonAction, bool rankAchieved)
    {
        if (rankTitleText)
        {
            rankTitleText.SetTextByID(rankText);
        }
        if (leagueTitleText)
        {
            leagueTitleText.SetTextByID(leagueText);
        }

        if (leagueRewardsButton)
        {
            // A null action hides the rewards button instead of leaving an old listener on it.
            if (buttonAction != null)
            {
                leagueRewardsButton.gameObject.SetActive(true);
                // Old listeners are removed first, so only the newest action runs on click.
                leagueRewardsButton.onClick.RemoveAllListeners();
                leagueRewardsButton.onClick.AddListener(buttonAction);
            }
            else
            {
                leagueRewardsButton.gameObject.SetActive(false);
            }
        }
        if (rewardIcon && rewardSprite)
        {
            rewardIcon.sprite = rewardSprite;
        }

        // While a bundle load started here is still running, this call records the new names and
        // starts no texture load.
        if (assetBundleLoadCoroutine != null)
        {
            leagueFrameAssetName = leagueBorder;
            rankIconAssetName = rankIcon;
            return;
        }

        // A load starts only when the name differs from the one last recorded. The same border
        // twice loads once, and the coroutine reads the field when it runs.
        if (leagueFrame && leagueFrameAssetName != leagueBorder)
        {
            leagueFrameAssetName = leagueBorder;
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadLeagueFrame());
        }

        if (rankImage && rankIconAssetName != rankIcon)
        {
            rankIconAssetName = rankIcon;
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadRankImage());
        }
    }

    /// <summary>
    /// Unlike the other images, leagueFrame and rankImage are used without a check, so both must be
    /// assigned when this runs.
    /// </summary>
    private void SetRankColors(LeagueData leagueData, bool rankAchieved)
    {
        if (!rankAchieved)
        {
            foreach (Image image in rankColors)
            {
                if (image)
                {
                    // White lerped with a darkness of 0.5 gives mid grey, which halves each
                    // image's brightness.
                    image.color = Color.Lerp(Color.white, Color.black, unachievedRankDarkness);
                }
            }
            leagueFrame.color = Color32.Lerp(Color.white, Color.black, unachievedRankDarkness);
            rankImage.color = Color32.Lerp(Color.white, Color.black, unachievedRankDarkness);
            if (rankNamePlate)
            {
                // GetComponentsInChildren includes an Image on the name plate itself and, by
                // default, only active children.
                Image[] components = rankNamePlate.GetComponentsInChildren<Image>();
                foreach (Image image in components)
                {
                    image.color = Color32.Lerp(Color.white, Color.black, unachievedRankDarkness);
                }
            }
        }
        else
        {
            foreach (Image image in rankColors)
            {
                if (image)
                {
                    image.color = Color.white;
                }
            }
            leagueFrame.color = Color.white;
            rankImage.color = Color.white;
            if (rankNamePlate)
            {
                foreach (Image image in rankNamePlate.GetComponentsInChildren<Image>())
                {
                    image.color = Color.white;
                }
            }
        }
    }

    private IEnumerator EnsureAssetBundleIsLoaded()
    {
        // Waits while another load of the bundle is in flight, so two entries never start it at
        // once.
        while (assetBundleLoadCoroutine != null)
        {
            yield return null;
        }

        var assetBundleManager = AssetBundleManager.instance;
        if (!assetBundleManager.IsAssetBundleLoaded("leagueicons"))
        {
            var iconLoadParam = new AssetBundleManager.LoadParams()
            {
                bundleKey = "leagueicons",
                bundleName = "leagueicons",
            };
            // The coroutine is stored so that other callers wait on it, and it is cleared once the
            // bundle finishes.
            assetBundleLoadCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(assetBundleManager.LoadAssetBundle(iconLoadParam));
            yield return assetBundleLoadCoroutine;
            assetBundleLoadCoroutine = null;
        }
    }

    private IEnumerator LoadLeagueFrame()
    {
        yield return EnsureAssetBundleIsLoaded();

        var iconAsset = new AssetBundleManager.AssetRequest<Texture>()
        {
            bundleName = "leagueicons",
            assetName = leagueFrameAssetName,
        };
        // The request object is filled in place, so its error and asset are read after the yield.
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(iconAsset);

        // The texture is set only on success with the frame still present. Otherwise an error is
        // logged, which includes a frame destroyed during the load.
        if (iconAsset.error == AssetBundleManager.ERROR.NONE && leagueFrame)
        {
            leagueFrame.texture = iconAsset.asset;
        }
        else
        {
            Debug.LogError(string.Format(
                            "LoadLeagueFrame failed. leagueFrameAssetName: {0}  iconAsset.error: {1}.",
                            leagueFrameAssetName,
                            iconAsset.error));
        }
    }

    private IEnumerator LoadRankImage()
    {
        yield return EnsureAssetBundleIsLoaded();

        // Same load flow as the league frame, using the rank icon name.
        var iconAsset = new AssetBundleManager.AssetRequest<Texture>()
        {
            bundleName = "leagueicons",
            assetName = rankIconAssetName,
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(iconAsset);

        if (iconAsset.error == AssetBundleManager.ERROR.NONE && rankImage)
        {
            rankImage.texture = iconAsset.asset;
        }
        else
        {
            Debug.LogError(string.Format(
                            "LoadRankImage failed. rankIconAssetName: {0} iconAsset.error: {1}.",
                            rankIconAssetName,
                            iconAsset.error));
        }
    }

    /// <summary>
    /// Lets the league tower handle this entry through the LeagueTowerElement interface.
    /// </summary>
    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
