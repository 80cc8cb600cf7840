/*
 * Shows one friend entry in a scroller list. SetData stores the friend id and four callbacks, then
 * sets the online/offline, friend-request and battle visuals from the FriendInfo. It picks a
 * subtext localization id and raises state UnityEvents. It also starts a coroutine on the shared
 * AnywhereCoroutine host that resolves the season config and loads the league border and rank icon
 * textures from an asset bundle. The public button handlers later pass the stored friendId back
 * through those callbacks, so SetData must run before any of them. An entry with an empty id only
 * raises OnEmpty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils.ReferenceProvider;
using AltUnityTester.AltUnityDriver.Commands;
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using Newtonsoft.Json;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.SeasonRank;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Season;
using LANNOLIX;
using LANNOLIX.Commands;
using LANNOLIX.Commands.Sequence;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.Parsing;
using LANNOLIX.UI.Screens;
using UnityEngine;
using UnityEngine.UI;


namespace LANNOLIX.UI.Screens.FriendsScreen
{
    public class FriendButtonEnhancedCellView : EnhancedScrollerCellView
    {
        [SerializeField, RequiredDecorator("Loc Text component for the name of the friend")]
        private LocText friendNameLoc;
        [SerializeField, RequiredDecorator("Loc Text component for info about the friend's state color")]
        private LocText subtext;
        [SerializeField, RequiredDecorator("The image for the league border")]
        private RawImage leagueBorderImage;
        [SerializeField, RequiredDecorator("The image for the rank icon")]
        private RawImage rankIconImage;
        [SerializeField, RequiredDecorator("the text to display the rank number")]
        private LocText rankNumberLocText;
    
        [SerializeField] private Color defaultTextColor = Color.black;
        [SerializeField] private Color battleTextColor = Color.white;
    
        [SerializeField, RequiredDecorator("The icons for indicating the friend is online")]
        private Image[] onlineImages;
        [SerializeField, RequiredDecorator("The icons for indicating the friend is offline")]
        private Image[] offlineImages;
        [SerializeField, RequiredDecorator("The text to indicate offline status")]
        private LocText offlineText;
        [SerializeField, RequiredDecorator("The images to overlay during a battle request")]
        private Image[] battleImages;
        [SerializeField, RequiredDecorator("Object to display request choices") ]
        private GameObject friendRequestOverlay;
        [SerializeField, RequiredDecorator("The images to overlay during a friend request")]
        private Image[] requestImages;

        
        /// <summary>
        /// Fallback league for when no season config can be read from the cache or fetched. It has
        /// a single rank, so the rank number shown with it is always 1.
        /// </summary>
        private readonly LeagueData fillerLeagueData = new LeagueData
        {
            leagueFrame = "rankIcon_Frame_QuickLeague",
            rankData = new List<RankData> { new RankData { rankImage = "rankIcon_Image_QuickLeague_4", rankName = "quick_league_rank1_togepi" } },
        };

        /// <summary>
        /// Set by SetData and invoked with friendId by AcceptFriendRequest, DenyFriendRequest and
        /// SelectFriend; the handlers do nothing while a callback is null.
        /// </summary>
        private Action<string> onAcceptFriendRequest;
        private Action<string> onDenyFriendRequest;
        private Action<string, bool> onAcceptChallenge;
        private Action<string> onSelectFriend;

        [RequiredDecorator("root canvas group for external display")] public CanvasGroup CanvasGroup;

        /// <summary>
        /// True when the friend has a challenge request with a non-empty sourceAccountId. It
        /// switches the text colours to battleTextColor and makes SelectFriend accept the challenge
        /// instead of selecting the friend.
        /// </summary>
        private bool challenging;
        private string friendId;

        /// <summary>
        /// Used as both the bundle key and the bundle name for the league border and rank icon
        /// textures.
        /// </summary>
        private const string BUNDLE_LEAGUE_ICONS = "leagueicons";
        private const string LOC_ID_OFFLINE = "friend_entry_offline";
        private const string LOC_ID_FRIEND_REQUEST = "friend_entry_request";
        private const string LOC_ID_CHALLENGE = "friend_entry_challenge";

        public UnityEngine.Events.UnityEvent OnIsRequest;
        public UnityEngine.Events.UnityEvent OnIsChallenge;
        public UnityEngine.Events.UnityEvent OnNoState;
        
        /// <summary>
        /// Raised instead of any other setup when SetData receives an entry without an id. The row
        /// view uses this for its unused slots.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnEmpty;
        
        /// <summary>
        /// Sets the button to the friend info content.
        /// </summary>
        public void SetData(FriendInfo info, IConfigLoader configLoader, Action<string> onAcceptFriend, Action<string> onDenyFriend, Action<string, bool> onAcceptChallenge, Action<string> onSelectFriend)
        {
            // Stored before the empty check, so even an empty entry replaces the previous friend's
            // id.
            friendId = info.id;

            if (string.IsNullOrEmpty(info.id))
            {
                OnEmpty?.Invoke();
                return;
            }
            
            // Stays empty when there is no request and no challenge, which hides the subtext. The
            // challenge id is assigned after the request id, so a challenge wins when both apply.
            string subtextContents = "";

            onAcceptFriendRequest = onAcceptFriend;
            onDenyFriendRequest = onDenyFriend;
            this.onAcceptChallenge = onAcceptChallenge;
            this.onSelectFriend = onSelectFriend;

            foreach (Image img in onlineImages)
            {
                img.enabled = info.online;
            }

            offlineText.enabled = !info.online;
            foreach (Image img in offlineImages)
            {
                img.enabled = !info.online;
            }
            
            // The accept/deny overlay and the request images appear only for an incoming friend
            // request.
            friendRequestOverlay.SetActive(info.requestType == FriendRequestType.REQUEST);
            foreach (Image img in requestImages)
            {
                img.enabled = info.requestType == FriendRequestType.REQUEST;
            }
            if (info.requestType == FriendRequestType.REQUEST)
            {
                subtextContents = LOC_ID_FRIEND_REQUEST;

                OnIsRequest?.Invoke();
            }

            // A null challengeRequest and an empty sourceAccountId both count as no challenge.
            challenging = info.challengeRequest != null && !String.IsNullOrEmpty(info.challengeRequest.sourceAccountId);
            foreach (Image img in battleImages)
            {
                img.enabled = challenging;
            }

            if (challenging)
            {
                subtextContents = LOC_ID_CHALLENGE;
                OnIsChallenge?.Invoke();
            }
            else
            {
                OnIsChallenge?.Invoke();
            }
            
            // The subtext object is hidden when no loc id was chosen. Both texts use
            // battleTextColor during a challenge and defaultTextColor otherwise.
            subtext.gameObject.SetActive(!string.IsNullOrEmpty(subtextContents));
            subtext.GetGraphic().color = challenging ? battleTextColor : defaultTextColor;

            friendNameLoc.SetTextDirect(info.screenName);
            friendNameLoc.GetGraphic().color = challenging ? battleTextColor : defaultTextColor;

            // Both values stay 0 when the profile has no "season-rank" entry, and those zeros are
            // still used for the season lookup.
            uint exp = 0;
            uint season = 0;
            // The profile value is a JSON string, deserialized into SeasonRankKey for its exp and
            // currentSeason.
            if (info.profileInfo != null && info.profileInfo.TryGetValue("season-rank", out string seasonRankValue))
            {
                SeasonRankKey seasonRankKey = JsonConvert.DeserializeObject<SeasonRankKey>(seasonRankValue);
                exp = seasonRankKey.exp;
                season = seasonRankKey.currentSeason;
                
            }
            // The coroutine runs on the shared AnywhereCoroutine MonoBehaviour, not on this cell,
            // so starting it does not depend on this cell's GameObject being active.
            AnywhereCoroutine.Instance.monobehaviour.StartCoroutine(LoadSeasonConfigAndImage(info.screenName, exp, season, configLoader));
            // Exactly one of the three state events fires here, and a friend request takes
            // priority over a challenge.
            if (info.requestType == FriendRequestType.REQUEST)
            {
                OnIsRequest?.Invoke();
            }
            else if (challenging)
            {
                OnIsChallenge?.Invoke();
            }
            else
            {
                OnNoState?.Invoke();
            }

            // The offline label text is always set. The subtext either gets the chosen loc id or
            // is cleared, so no text from a previously shown friend remains.
            offlineText.SetTextByID(LOC_ID_OFFLINE);
            if (!string.IsNullOrEmpty(subtextContents))
            {
                subtext.SetTextByID(subtextContents);
            }
            else
            {
                subtext.ClearText();
            }
        }

        /// <summary>
        /// Looks up the season config in the cache first and, if it is missing, awaits an async
        /// fetch. It then picks the league and rank for exp, or the filler league when no config is
        /// available, and starts both texture loads. The rank number is the 1-based position of the
        /// rank's name in the league's rankData. For example, names [a, b, c] with rank b leave idx
        /// at 1 and show "2". With no match, idx ends on the last entry; with an empty list it
        /// stays -1 and shows "0".
        /// </summary>
        private IEnumerator LoadSeasonConfigAndImage(string screenName, uint exp, uint season, IConfigLoader configLoader)
        {
            string docID = ConfigUtils.GetSeasonDocID_V_1_0(season);
            // The result is taken from the return value; the callback is empty. A null result
            // means the config is not cached.
            SeasonConfigContent content = configLoader.GetCachedValue<SeasonConfigContent>(docID, ConfigUtils.GetSeasonKey(season), response =>
            {

            });

            if (content == null)
            {
                Task<SeasonConfigContent> configTask = configLoader.GetValueAsync<SeasonConfigContent>(docID, ConfigUtils.GetSeasonKey(season), response =>
                {
                    
                });
                // Yielding the task as an IEnumerator makes the coroutine wait frame by frame
                // instead of blocking the main thread.
                yield return configTask.AsIEnumerator();
                // A null result falls through to the filler league below.
                content = configTask.Result;
            }

            LeagueData league;
            RankData rank;
            if (content != null)
            {
                string leagueKey = content.leagueRankContent.GetLeagueByEXP(exp);
                league = content.leagueRankContent.GetLeagueData(leagueKey);
                rank = content.leagueRankContent.GetRankByEXP(exp);
            }
            else
            {
                league = fillerLeagueData;
                rank = league.rankData[0];
            }

            // Both texture loads run as separate coroutines on the shared host and can complete in
            // any order.
            AnywhereCoroutine.Instance.monobehaviour.StartCoroutine(LoadAssetBundleImage(league.leagueFrame, BUNDLE_LEAGUE_ICONS, BUNDLE_LEAGUE_ICONS, leagueBorderImage));
            AnywhereCoroutine.Instance.monobehaviour.StartCoroutine(LoadAssetBundleImage(rank.rankImage, BUNDLE_LEAGUE_ICONS, BUNDLE_LEAGUE_ICONS, rankIconImage));

            int idx = -1;
            foreach (RankData rankData in league.rankData)
            {
                idx++;
                if (rankData.rankName.Equals(rank.rankName))
                {
                    break;
                }
            }

            int rankNumber = idx + 1;
            rankNumberLocText.SetTextDirect(rankNumber.ToString());
        }

        /// <summary>
        /// Loads a texture by name from an asset bundle into a RawImage, loading the bundle first
        /// when it is not loaded yet. It returns without doing anything when no AssetBundleManager
        /// instance exists.
        /// </summary>
        private IEnumerator LoadAssetBundleImage(string assetName, string bundleKey, string bundleName, RawImage image)
        {
            if (!AssetBundleSystem.AssetBundleManager.instance)
            {
                yield break;
            }
            
            if (!AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(bundleName))
            {
                AssetBundleSystem.AssetBundleManager.LoadParams loadParams = new AssetBundleSystem.AssetBundleManager.LoadParams
                {
                    bundleKey = bundleKey,
                    bundleName = bundleName,
                };

                yield return AssetBundleSystem.AssetBundleManager.instance.LoadAssetBundle(loadParams);
            }

            Texture tex = AssetBundleSystem.AssetBundleManager.instance.LoadAssetFromAssetBundle<Texture>(bundleName,
                assetName, "");

            // The texture is assigned only when both objects pass Unity's null check. The image
            // may have been destroyed while the bundle was loading, for example when the row
            // rebuilds its buttons.
            if (tex && image)
            {
                image.texture = tex;
            }
        }

        public void AcceptFriendRequest()
        {
            onAcceptFriendRequest?.Invoke(friendId);
        }

        public void DenyFriendRequest()
        {
            onDenyFriendRequest?.Invoke(friendId);
        }

        public void SelectFriend()
        {
            // A pending challenge takes precedence, so tapping the friend accepts the challenge
            // (with true) instead of calling onSelectFriend.
            if (challenging)
            {
                onAcceptChallenge?.Invoke(friendId, true);
                return;
            }
            
            onSelectFriend?.Invoke(friendId);
        }
    }
}
