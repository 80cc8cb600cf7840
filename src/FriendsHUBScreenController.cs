/*
 * Drives a friends list screen: it merges the friend service's friends, incoming friend requests
 * and pending direct match invitations into one sorted list, and feeds that list to an
 * EnhancedScroller in rows of friend buttons. RefreshFriendsStatus rebuilds the list whenever the
 * friend monitor, the matchmaker or a successful accept, decline or remove reports a change. Row
 * buttons call back into this controller to accept, decline, open per-friend options (a modal
 * drawer or, with usePopupOptions, a popup overlay) or challenge a friend. The shared
 * selectedFriend, outgoingChallenge and confirmState fields carry context between an overlay being
 * opened and its later confirm, cancel or close callbacks. A challenge ends in OnJoinMatch, which
 * proposes or accepts a direct match and opens the matchmaking overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils;
using _Rainier.Scripts.Utils.ReferenceProvider;
using _Rainier.Scripts.Utils.Tweening;
using EnhancedUI.EnhancedScroller;
using MatchLogic;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.Matchmaking;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Season;
using SharedSDKUtils;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.UI;
using LANNOLIX.UI.PlaySubGroups;
using LANNOLIX.UI.Screens.FriendsScreen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/*
 * Descr
 * This is the top most component of the friends screen.
 * This component is responsible for any state the friends scrolling list
 */
public class FriendsHUBScreenController : HUBScreenController, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Scroller that asks this controller, as its delegate, for row count, row size and row views.
    /// </summary>
    [SerializeField, RequiredDecorator("used to display friends")]
    private EnhancedScroller _scroller;

    /// <summary>
    /// Row prefab: each scroller cell is one row holding up to friendButtonPrefab.Entries friends,
    /// so the flat list is split into rows by that count.
    /// </summary>
    [SerializeField, RequiredDecorator("The prefab of the friends button")]
    private FriendButtonRowCellView friendButtonPrefab;

    /// <summary>
    /// Height returned for every row by GetCellViewSize; rows are never sized by their content.
    /// </summary>
    [SerializeField]
    private float cellSize = 700;

    [SerializeField]
    [RequiredDecorator("used to show and hide the loading graphic")]
    private TweenComponent loadingTween;

    [SerializeField] [RequiredDecorator("overlay manager to correctly display overlays")]
    private OverlayManager overlayManager;

    [SerializeField] [RequiredDecorator("send join match overlay")]
    private SendJoinMatchOverlayScreenGroup sendJoinMatchOverlay;

    [SerializeField] [RequiredDecorator("matchmaking overlay")]
    private MatchmakingOverlay matchmakingOverlay;

    [SerializeField] [RequiredDecorator("display errors")]
    private ConfirmOverlay confirmOverlay;

    [SerializeField] [TooltipAttribute("required for landscape")]
    private FriendOptionsOverlayScreenGroup friendOptionsOverlay;

    [SerializeField] [RequiredDecorator("message if the user has no friends")]
    private GameObject noFriendsMessage;

    [SerializeField] [RequiredDecorator("need this to show the correct close button style")]
    private DynamicButtonStyleSave closeButtonStyle;

    [SerializeField] [RequiredDecorator("needed to provide reference for modal drawer")]
    private ComponentReferenceProvider componentReferenceProvider;

    [SerializeField] [RequiredDecorator("needed to provide reference for FriendNotificationMonitor")]
    private ComponentReferenceProvider sceneReferenceProvider;

    [SerializeField] [RequiredDecorator("needed to provide reference for friends service")]
    private ComponentReferenceProvider serviceReferenceProvider;

    [SerializeField] private IconButtonModalOption.IconButtonSetupData challengeFriendOption;
    [SerializeField] private IconButtonModalOption.IconButtonSetupData removeFriendOption;


    [SerializeField]
    [TooltipAttribute("check if landscape")]
    private bool usePopupOptions = false;

    private ModalDrawerBuilder modalDrawerBuilder;
    private FriendNotificationMonitor friendNotificationMonitor;
    private MatchLogic.GameMode gameMode = GameMode.Friendly;

    private ModalDrawerSetupData friendOptionModalData;
    private ModalPopupSetupData friendOptionPopupData;

    private List<ModalDrawerOption.ModalOptionSetupData> friendOptionModalOptionsOnline;
    private List<ModalDrawerOption.ModalOptionSetupData> friendOptionModalOptionsOffline;

    /// <summary>
    /// Account id that the options, confirm and send-join overlays act on, because their callbacks
    /// carry no id; null means no friend is selected, and OnShow uses a non-empty value to reopen
    /// the send-join overlay.
    /// </summary>
    private string selectedFriend = null;
    /// <summary>
    /// Stored with selectedFriend so that the send-join callbacks know whether to accept a pending
    /// match (true) or propose a new one (false).
    /// </summary>
    private bool outgoingChallenge = false;

    public UnityEvent OnOpenDeckManager = new UnityEvent();
    public UnityEvent OnOpenOutfitCustomization = new UnityEvent();
    public UnityEvent OnOpenAddFriend = new UnityEvent();

    /// <summary>
    /// Scratch list reused by GetCellView to hold one row's friends; it is cleared before each row
    /// is filled.
    /// </summary>
    private readonly List<FriendInfo> cacheList = new List<FriendInfo>();
    /// <summary>
    /// Flattened display order built by RefreshFriendsStatus: challenges, then incoming requests,
    /// then online, then offline friends, each sorted by screen name. It is the data source for
    /// every scroller row.
    /// </summary>
    private readonly List<FriendInfo> cachedFriends = new List<FriendInfo>();
    private readonly List<string> profileKeys = new List<string>() { "season-rank" };

    /// <summary>
    /// Four buckets whose index sets display order: 0 friends with a pending match invitation, 1
    /// incoming friend requests, 2 online friends, 3 offline friends. RefreshFriendsStatus refuses
    /// to run with fewer than four.
    /// </summary>
    private readonly List<List<FriendInfo>> sortBucket = new List<List<FriendInfo>>() {
        new List<FriendInfo>(),
        new List<FriendInfo>(),
        new List<FriendInfo>(),
        new List<FriendInfo>(),
    };

    /// <summary>
    /// Tells which flow opened the shared confirmOverlay; every confirm and cancel listener checks
    /// it, so a single overlay can serve the too-many-friends, decline and remove flows without the
    /// other listeners reacting.
    /// </summary>
    private ConfirmState confirmState = ConfirmState.None;

    /// <summary>
    /// Click event handed to the modal drawer as its bottom close button; Subscribe wires it to
    /// HandleCloseFriendOptions.
    /// </summary>
    private readonly Button.ButtonClickedEvent buttonCloseFriendOptions = new Button.ButtonClickedEvent();

    private IFriendService friendsQuery;
    private IConfigLoader configLoader;
    private LANNOLIX.Localization.LocalizationManager localizationManager;
    /// <summary>
    /// Limit checked against cachedFriends.Count in OpenAddFriendOverlay; that list also holds
    /// incoming requests, so they count toward it.
    /// </summary>
    private const int MAX_FRIENDS_COUNT = 150;
    /// <summary>
    /// Pause between online checks on a challenged friend in CancelIfFriendOfflineAsync.
    /// </summary>
    private const int OPPONENT_ONLINE_STATUS_DELAY_MS = 5000;

    /// <summary>
    /// Seconds between friend service polls; Awake may replace the default of 15 with the
    /// "poll_interval_friends" game setting.
    /// </summary>
    private float pollFriendsServiceInterval = 15;
    private bool isFocusedPage;
    private float refreshCounter;

    protected override void Awake()
    {
        // The scroller needs its delegate before it can reload data in RefreshEntries.
        _scroller.Delegate = this;

        // The modal drawer is resolved only in drawer mode; with popup options, modalDrawerBuilder
        // stays null and every drawer call is behind a !usePopupOptions check.
        if (!usePopupOptions)
        {
            componentReferenceProvider.TryGetReference<ModalDrawer>(out ModalDrawer modalDrawer);
            modalDrawerBuilder = modalDrawer.GetComponent<ModalDrawerBuilder>();
        }

        componentReferenceProvider.TryGetReference<LANNOLIX.Localization.LocalizationManager>(out localizationManager);
        serviceReferenceProvider.TryGetReference<IFriendService>(out friendsQuery);
        serviceReferenceProvider.TryGetReference<IConfigLoader>(out configLoader);

        // Online friends get both challenge and remove options; offline friends only the remove
        // option, so an offline friend cannot be challenged from the drawer.
        friendOptionModalOptionsOnline = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            challengeFriendOption,
            removeFriendOption
        };

        friendOptionModalOptionsOffline = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            removeFriendOption
        };

        // Subscribe reads usePopupOptions and the option fields assigned above, so it runs after
        // them.
        Subscribe();

        // The current interval is passed as the default text, so a missing setting parses back to
        // the same value; a value that fails to parse, such as "abc", leaves 15 in place, while
        // "30" sets 30.
        if (componentReferenceProvider.TryGetReference(out GameSettingsEndpoint gameSettingsEndpoint) &&
            float.TryParse(gameSettingsEndpoint.GetValue("poll_interval_friends",
                pollFriendsServiceInterval.ToString()), out float gameSettingValuePollInterval))
        {
            pollFriendsServiceInterval = gameSettingValuePollInterval;
        }

        // FriendNotificationMonitor not available on main menu
        if (sceneReferenceProvider)
        {
            sceneReferenceProvider.TryGetReference(out friendNotificationMonitor);
            friendNotificationMonitor.OnFriendUpdate += HandleFriendUpdate;
        }

        // The counter starts at a full interval.
        refreshCounter = pollFriendsServiceInterval;
    }

    private void OnDestroy()
    {
        _scroller.Delegate = null;
        // Unsubscribe mirrors Subscribe, including the usePopupOptions branch, so the value must
        // not change between Awake and OnDestroy.
        Unsubscribe();

        if (friendNotificationMonitor)
        {
            friendNotificationMonitor.OnFriendUpdate -= HandleFriendUpdate;
        }
    }

    public override void OnShow()
    {
        // A friend still selected on show means the screen was left for the deck manager from the
        // send-join overlay; HandleDeckSelected reopens that overlay with the stored friend and
        // direction.
        if (!string.IsNullOrEmpty(selectedFriend))
        {
            HandleDeckSelected();
        }

        if (!usePopupOptions)
        {
            OnGainFocus();
        }
    }

    public void OnGainFocus()
    {
        isFocusedPage = true;
    }

    public void OnLoseFocus()
    {
        isFocusedPage = false;
    }

    /// <summary>
    /// Clearing the selection stops the next OnShow from reopening the send-join overlay.
    /// </summary>
    public void OnReset()
    {
        selectedFriend = null;
    }

    public override void Initialize()
    {
        base.Initialize();

        Startup();
    }

    public void Startup()
    {
        // Reloads the scroller with whatever cachedFriends holds before the full rebuild below.
        this.RefreshEntries();

        // Async void: this returns at its first await, so the friends rebuild below does not wait
        // for the season configs.
        LoadSeasonRankConfigs();

        this.RefreshFriendsStatus();

        // FriendNotificationMonitor not available on main menu
        if (friendNotificationMonitor)
        {
            // After this call the monitor raises OnFriendUpdate, which Awake wired to
            // HandleFriendUpdate and so to RefreshFriendsStatus.
            friendNotificationMonitor.StartMonitoring(FriendNotificationMonitor.RequestOptions.Friends | FriendNotificationMonitor.RequestOptions.Requests);
        }
    }

    private void OnDisable()
    {
        // FriendNotificationMonitor not available on main menu
        if (friendNotificationMonitor)
        {
            friendNotificationMonitor.StopMonitoring();
        }
    }

    private async void LoadSeasonRankConfigs()
    {
        // The loading graphic stays up until every season request has finished, or until the
        // current-season lookup returns null.
        this.ShowLoading();

        // get current season first
        var currentSeasonData = await configLoader.GetValueAsync<SeasonCurrentData>(
            id: "season_current_0.0",
            key: "season",
            response => { });

        if (currentSeasonData == null)
        {
            this.HideLoading();
            return;
        }

        // The loop runs seasonID times and requests seasons 1 through the current seasonID. When
        // seasonID is 0 or negative nothing is requested.
        for (int i = 0; i < currentSeasonData.seasonID; ++i)
        {
            // Requests run one after another; the returned configs are not kept here. The index is
            // shifted by one, so index 0 requests season 1, and a seasonID of 3 requests seasons
            // 1, 2 and 3.
            await configLoader.GetValueAsync<SeasonConfigContent>(
                ConfigUtils.GetSeasonDocID_V_1_0((uint)i + 1),
                ConfigUtils.GetSeasonKey((uint)i + 1),
                response => { });
        }

        this.HideLoading();
    }

    private void HandleFriendUpdate(IFriendService friendService) => this.RefreshFriendsStatus();

    /// <summary>
    /// Rebuilds cachedFriends from the friend service and the matchmaker's pending invitations,
    /// then reloads the scroller. The checks below throw instead of building a partial list.
    /// </summary>
    private void RefreshFriendsStatus()
    {
        if (this.friendsQuery == null)
        {
            throw new NullReferenceException("Expected a friendsQuery but it is null.");
        }

        if (this.friendsQuery.requests == null)
        {
            throw new NullReferenceException("Expected requests but it is null.");
        }

        if (!this.noFriendsMessage)
        {
            throw new NullReferenceException(
                "expected a noFriendsMessage but it is null. Is the reference assigned for this component on " +
                this.name + "?");
        }

        if (this.sortBucket.Count < 4)
        {
            throw new ArgumentOutOfRangeException(
                "expected 4 entries in sortBucket but there are" + $" only {sortBucket.Count}");
        }

        // The list and the buckets are rebuilt from scratch on every call, so repeated calls never
        // duplicate entries.
        this.cachedFriends.Clear();

        // wipe the list clean
        foreach (List<FriendInfo> bucket in this.sortBucket)
        {
            bucket.Clear();
        }

        // buckets entries by type
        foreach (FriendInfo info in this.friendsQuery.friends.Values)
        {
            Platform.Sdk.Models.Matchmaking.DirectMatchInvitation challengeInfo = null;

            // Invitations are keyed by account id; the lookup runs only when the friend has a
            // non-empty account id and the invitation table exists, otherwise challengeInfo stays
            // null and the friend lands in the online or offline bucket.
            if (info.signedAccountId != null && !string.IsNullOrEmpty(info.signedAccountId.accountId) &&
                MatchMaker.pendingDirectMatchInvitations != null)
            {
                MatchMaker.pendingDirectMatchInvitations.TryGetValue(info.signedAccountId.accountId,
                    out challengeInfo);
            }

            if (challengeInfo != null)
            {
                // The invitation is attached to the entry so the row can show the pending
                // challenge.
                FriendInfo challengeFriend = info;
                challengeFriend.challengeRequest = challengeInfo;
                this.sortBucket[0].Add(challengeFriend);
            }
            else if (info.online)
            {
                this.sortBucket[2].Add(info);
            }
            else
            {
                this.sortBucket[3].Add(info);
            }
        }

        // Only incoming requests are listed; outgoing requests are dropped.
        foreach (FriendInfo request in this.friendsQuery.requests.Values)
        {
            // Sanity check in case of a server error. Could be Incoming|Outgoing
            if (request.requestType == FriendRequestType.Incoming)
            {
                this.sortBucket[1].Add(request);
            }
        }

        // sorts the entries for each bucket
        foreach (List<FriendInfo> bucket in this.sortBucket)
        {
            // Sort by Screen Name
            bucket.Sort(((a, b) => String.Compare(a.screenName, b.screenName, StringComparison.Ordinal)));

            foreach (FriendInfo friend in bucket)
            {
                // Add sorted list to cached list
                this.cachedFriends.Add(friend);
            }
        }

        // Requests and challenges count here too, so the message shows only when there is no entry
        // of any kind.
        this.noFriendsMessage.gameObject.SetActive(this.cachedFriends.Count == 0);
        this.RefreshEntries();
    }


    private void RefreshEntries()
    {
        // ReloadData changes the scroll position, so it is saved and restored around the reload.
        float currentPosition = this._scroller.ScrollPosition;

        this._scroller.ReloadData();

        // Make sure we don't scroll backwards when we get updated friends list
        this._scroller.ScrollPosition = currentPosition;
    }

    /// <summary>
    /// Row count is the friend count divided by entries per row, rounded up: 7 friends with 3
    /// entries per row gives ceil(7 / 3.0) = 3 rows, the last one holding a single friend.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller) => Mathf
        .CeilToInt((float) this.cachedFriends.Count / this.friendButtonPrefab.Entries);

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) => cellSize;

    /// <summary>
    /// Fills one scroller row: dataIndex is the row index, and the row gets the friends from
    /// dataIndex * Entries up to but not including the next row's start.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        var row = scroller.GetCellView(this.friendButtonPrefab) as FriendButtonRowCellView;
        if (row == null)
        {
            return row;
        }

        if (dataIndex < 0 || dataIndex >= this.cachedFriends.Count)
        {
            return row;
        }

        // Example with 3 entries per row and 7 friends: row 2 covers indices 6 to 8, and the loop
        // stops after index 6 because indices 7 and 8 are past the end of the list.
        int start = dataIndex * row.Entries;
        int end = (dataIndex + 1) * row.Entries;

        this.cacheList.Clear();
        for (int i = start; i < end; ++i)
        {
            if (i >= this.cachedFriends.Count)
            {
                break;
            }

            this.cacheList.Add(this.cachedFriends[i]);
        }

        // The row's buttons call back into this controller to accept a request, decline one, open
        // the send-join overlay or open the friend options.
        row.SetData(this.cacheList, this.configLoader, this.AcceptFriendRequestAsync,
            this.OnSelectDeclineFriendRequest, this.OpenSendJoinMatchOverlay, this.SelectFriend);
        return row;
    }

    /// <summary>
    /// Builds the drawer header, formatted with the friend's screen name, and a close button wired
    /// to buttonCloseFriendOptions.
    /// </summary>
    private void BuildFriendOptionData(string friendId)
    {
        this.friendsQuery.friends.TryGetValue(friendId, out FriendInfo info);
        friendOptionModalData = new ModalDrawerSetupData("friend_friend_options_with_name",
            new object[] { info.screenName },
            new BottomButtonSetup(true, "global_close", true, this.buttonCloseFriendOptions,
                        this.closeButtonStyle),
            new AuxiliaryButtonSetup(false, null, null, null)
            , ModalElementContainer.BlockerState.BLOCK);
    }

    private void ShowLoading() => this.loadingTween.Play();

    private void HideLoading()
    {
        // Stopping only a playing tween lets HideLoading be called when nothing is showing.
        if (this.loadingTween.IsPlaying)
        {
            this.loadingTween.Stop();
        }
    }

    private void Subscribe()
    {
        // Registered on both confirm and cancel so that either button closes the too-many-friends
        // notice.
        confirmOverlay.OnConfirm.AddListener(this.ConfirmTooManyFriends);
        confirmOverlay.OnCancel.AddListener(this.ConfirmTooManyFriends);

        if (usePopupOptions)
        {
            friendOptionsOverlay.OnRemoveFriend.AddListener(this.HandleRemoveFriend);
            friendOptionsOverlay.OnChallengeFriend.AddListener(this.HandleChallengeFriend);
            friendOptionsOverlay.OnClose.AddListener(this.HandleCloseFriendOptions);
        }
        else
        {
            removeFriendOption.ButtonAction.AddListener(this.HandleRemoveFriend);
            challengeFriendOption.ButtonAction.AddListener(this.HandleChallengeFriend);
            buttonCloseFriendOptions.AddListener(this.HandleCloseFriendOptions);
        }

        // Several listeners share OnConfirm and OnCancel; the confirmState check in each lets only
        // the listener for the open flow act.
        confirmOverlay.OnConfirm.AddListener(this.HandleConfirmDeclineFriendRequest);
        confirmOverlay.OnCancel.AddListener(this.HandleCancelDeclineFriendRequest);

        confirmOverlay.OnConfirm.AddListener(this.HandleConfirmRemoveFriend);
        confirmOverlay.OnCancel.AddListener(this.HandleCancelRemoveFriend);

        sendJoinMatchOverlay.OnSendMatchRequest.AddListener(HandleSendMatchRequest);
        sendJoinMatchOverlay.OnClose.AddListener(HandleCloseJoinMatch);
        sendJoinMatchOverlay.OnSelectDeck.AddListener(HandleSelectDeck);

        // Matchmaker events about direct match invitations rebuild the list, so challenges move
        // into or out of the top bucket.
        MatchMaker.onDirectMatchInvitation += OnDirectMatchInvitation;
        MatchMaker.onDirectMatchCancellation += OnDirectMatchCancellation;
    }

    private void Unsubscribe()
    {
        confirmOverlay.OnConfirm.RemoveListener(this.ConfirmTooManyFriends);
        confirmOverlay.OnCancel.RemoveListener(this.ConfirmTooManyFriends);

        if (usePopupOptions)
        {
            friendOptionsOverlay.OnClose.RemoveListener(this.HandleCloseFriendOptions);
            friendOptionsOverlay.OnChallengeFriend.RemoveListener(this.HandleChallengeFriend);
            friendOptionsOverlay.OnRemoveFriend.RemoveListener(this.HandleRemoveFriend);
        }
        else
        {
            buttonCloseFriendOptions.RemoveListener(this.HandleCloseFriendOptions);
            challengeFriendOption.ButtonAction.RemoveListener(this.HandleChallengeFriend);
            removeFriendOption.ButtonAction.RemoveListener(this.HandleRemoveFriend);
        }

        confirmOverlay.OnConfirm.RemoveListener(this.HandleConfirmDeclineFriendRequest);
        confirmOverlay.OnCancel.RemoveListener(this.HandleCancelDeclineFriendRequest);

        confirmOverlay.OnConfirm.RemoveListener(this.HandleConfirmRemoveFriend);
        confirmOverlay.OnCancel.RemoveListener(this.HandleCancelRemoveFriend);

        sendJoinMatchOverlay.OnSendMatchRequest.RemoveListener(HandleSendMatchRequest);
        sendJoinMatchOverlay.OnClose.RemoveListener(HandleCloseJoinMatch);
        sendJoinMatchOverlay.OnSelectDeck.RemoveListener(HandleSelectDeck);

        MatchMaker.onDirectMatchInvitation -= OnDirectMatchInvitation;
        MatchMaker.onDirectMatchCancellation -= OnDirectMatchCancellation;
    }

    /// <summary>
    /// RefreshFriendsStatus is queued on the main thread dispatcher so the list and scroller are
    /// updated from Unity's main thread.
    /// </summary>
    private void OnDirectMatchInvitation(Platform.Sdk.Models.Matchmaking.DirectMatchInvitation invitation) =>
        UnityMainThreadDispatcher.Instance().Enqueue(RefreshFriendsStatus);

    private void OnDirectMatchCancellation(Platform.Sdk.Models.Matchmaking.CancellationToken cancellation) =>
        UnityMainThreadDispatcher.Instance().Enqueue(RefreshFriendsStatus);

    public void OpenAddFriendOverlay()
    {
        // At the limit the add-friend event is not raised; the confirm overlay shows the limit
        // message instead.
        if (this.cachedFriends.Count >= MAX_FRIENDS_COUNT)
        {
            this.confirmOverlay.SetConfirmText("friend_max_friend_title", "friend_max_friend_message",
                "friend_max_friend_action");
            this.confirmState = ConfirmState.TooManyFriends;
            this.overlayManager.OpenOverlay(this.confirmOverlay);
            return;
        }

        this.OnOpenAddFriend?.Invoke();
    }

    private void ConfirmTooManyFriends()
    {
        if (this.confirmState != ConfirmState.TooManyFriends)
        {
            return;
        }

        this.confirmState = ConfirmState.None;
        this.overlayManager.CloseOverlay(this.confirmOverlay);
    }

    /// <summary>
    /// The options UI closes before the remove confirmation opens, which then acts on
    /// selectedFriend.
    /// </summary>
    private void HandleRemoveFriend()
    {
        if (usePopupOptions)
        {
            this.overlayManager.CloseOverlay(this.friendOptionsOverlay);
        }
        else
        {
            this.modalDrawerBuilder.CloseDrawer();
        }

        this.OnSelectFriendRemove(this.selectedFriend);
    }

    private void HandleChallengeFriend()
    {
        if (usePopupOptions)
        {
            this.overlayManager.CloseOverlay(this.friendOptionsOverlay);
        }
        else
        {
            this.modalDrawerBuilder.CloseDrawer();
        }

        this.OnSelectFriendChallenge(this.selectedFriend);
    }

    /// <summary>
    /// Reloading the rows resets any cell state left by the options UI before the selection is
    /// cleared.
    /// </summary>
    private void HandleCloseFriendOptions()
    {
        if (!usePopupOptions)
        {
            this.modalDrawerBuilder.CloseDrawer();
        }

        this.RefreshEntries();
        this.selectedFriend = null;
    }

    /// <summary>
    /// Opens the options UI for a friend. An id not in the friends table counts as offline, so only
    /// removal is offered and the popup falls back to the header without a name.
    /// </summary>
    private void SelectFriend(string accountId)
    {
        this.selectedFriend = accountId;

        var online = false;

        if (this.friendsQuery.friends.TryGetValue(accountId, out FriendInfo friendInfo))
        {
            online = friendInfo.online;
        }

        if (usePopupOptions)
        {
            var header = "";
            if (this.friendsQuery.friends.TryGetValue(accountId, out FriendInfo info))
            {

                header = string.Format(
                    localizationManager.GetString("friend_friend_options_with_name"),
                    info.screenName);
            }
            else
            {
                header = localizationManager.GetString("friend_friend_options");
            }

            this.friendOptionsOverlay.SetOptions(true, online);
            this.friendOptionsOverlay.SetHeaderText(header);
            this.overlayManager.OpenOverlay(this.friendOptionsOverlay);
        }
        else
        {
            this.BuildFriendOptionData(accountId);

            if (online)
            {
                this.modalDrawerBuilder.SetupModalDrawer(this.friendOptionModalData,
                    this.friendOptionModalOptionsOnline);
            }
            else
            {
                this.modalDrawerBuilder.SetupModalDrawer(this.friendOptionModalData,
                    this.friendOptionModalOptionsOffline);
            }
        }
    }

    /// <summary>
    /// The loading graphic covers the service call; the list is rebuilt only on success, so a
    /// failed accept leaves the rows unchanged.
    /// </summary>
    private async void AcceptFriendRequestAsync(string accountId)
    {
        this.selectedFriend = accountId;
        this.ShowLoading();

        var success = await this.friendsQuery.AcceptFriendRequestAsync(accountId, response => { });

        this.HideLoading();

        if (success)
        {
            this.RefreshFriendsStatus();
        }
    }

    private void HandleConfirmDeclineFriendRequest()
    {
        if (this.confirmState != ConfirmState.Decline)
        {
            return;
        }

        this.OnConfirmDeclineFriendRequestAsync(this.selectedFriend);
    }

    private void HandleCancelDeclineFriendRequest()
    {
        if (this.confirmState != ConfirmState.Decline)
        {
            return;
        }

        this.OnCloseDeclineFriendRequest();
    }

    /// <summary>
    /// The target is stored in selectedFriend, because the confirm overlay's callbacks carry no id.
    /// </summary>
    private void OnSelectDeclineFriendRequest(string accountId)
    {
        this.selectedFriend = accountId;
        this.confirmOverlay.SetConfirmText("friend_decline_friend_title", "friend_decline_friend_message",
            "friend_decline_friend_action");
        this.confirmState = ConfirmState.Decline;
        this.overlayManager.OpenOverlay(this.confirmOverlay);
    }

    /// <summary>
    /// Reached from the decline cancel button; it clears the state so that no listener acts on the
    /// next use of the overlay.
    /// </summary>
    private void OnCloseDeclineFriendRequest()
    {
        this.confirmState = ConfirmState.None;
        this.overlayManager.CloseOverlay(this.confirmOverlay);

        // Needed to close any cell options
        this.RefreshEntries();
    }

    /// <summary>
    /// The state is cleared before the await, so later OnConfirm listeners in the same click see
    /// None.
    /// </summary>
    private async void OnConfirmDeclineFriendRequestAsync(string id)
    {
        this.ShowLoading();
        this.confirmState = ConfirmState.None;
        this.overlayManager.CloseOverlay(this.confirmOverlay);

        var success = await this.friendsQuery.RejectFriendRequestAsync(id, response => { });

        this.HideLoading();

        if (success)
        {
            this.RefreshFriendsStatus();
        }
    }

    private void HandleConfirmRemoveFriend()
    {
        if (this.confirmState != ConfirmState.Remove)
        {
            return;
        }

        this.OnConfirmRemoveFriendAsync(this.selectedFriend);
    }

    private void HandleCancelRemoveFriend()
    {
        if (this.confirmState != ConfirmState.Remove)
        {
            return;
        }

        this.OnCloseCancelRemovePopup(this.selectedFriend);
    }

    /// <summary>
    /// The remove target is read later from selectedFriend by HandleConfirmRemoveFriend, not from
    /// this argument.
    /// </summary>
    private void OnSelectFriendRemove(string id)
    {
        this.confirmOverlay.SetConfirmText("friend_remove_friend_title", "friend_remove_friend_message",
            "friend_remove_friend_action");
        if (!usePopupOptions)
        {
            modalDrawerBuilder.CloseDrawer();
        }

        this.confirmState = ConfirmState.Remove;
        this.overlayManager.OpenOverlay(this.confirmOverlay);
    }

    private async void OnConfirmRemoveFriendAsync(string id)
    {
        this.ShowLoading();
        this.overlayManager.CloseOverlay(this.confirmOverlay);

        var success = await this.friendsQuery.RemoveFriendAsync(id, response => { });

        this.HideLoading();

        if (success)
        {
            this.RefreshFriendsStatus();
        }
    }

    /// <summary>
    /// Cancelling a removal reopens the options for the same friend instead of leaving the list.
    /// </summary>
    private void OnCloseCancelRemovePopup(string id)
    {
        this.confirmState = ConfirmState.None;
        this.overlayManager.CloseOverlay(this.confirmOverlay);
        this.SelectFriend(id);
    }

    /// <summary>
    /// A challenge from the options menu passes false, so sending leads to ProposeDirectMatch in
    /// OnJoinMatch.
    /// </summary>
    private void OnSelectFriendChallenge(string id) => this.OpenSendJoinMatchOverlay(id, false);

    private void HandleSendMatchRequest() =>
        this.OnJoinMatch(this.selectedFriend, this.outgoingChallenge, MatchLogic.GameMode.Friendly);

    private void HandleCloseJoinMatch() =>
        this.OnSendJoinMatchOverlayDeactivate(this.selectedFriend, this.outgoingChallenge);

    private void HandleSelectDeck() => this.OpenDeckManager(this.selectedFriend, this.outgoingChallenge);

    private void HandleSelectOutfit() => this.OpenOutfitCustomization();

    private void OpenSendJoinMatchOverlay(string id, bool outgoing)
    {
        this.selectedFriend = id;
        this.outgoingChallenge = outgoing;

        // The overlay is told !outgoing, so it is set up for proposing when outgoing is false.
        this.sendJoinMatchOverlay.Setup(!outgoing);
        this.overlayManager.OpenOverlay(this.sendJoinMatchOverlay);
    }

    /// <summary>
    /// Closing the send-join overlay returns to the options of the same friend when proposing; when
    /// accepting, the selection is cleared.
    /// </summary>
    private void OnSendJoinMatchOverlayDeactivate(string id, bool outgoing)
    {
        this.RefreshEntries();

        if (!outgoing)
        {
            this.SelectFriend(id);
        }
        else
        {
            this.selectedFriend = null;
        }
    }

    /// <summary>
    /// Checks the active deck and the friend before any network call. With outgoing false it
    /// proposes a direct match and watches the friend's online state; with outgoing true it accepts
    /// the pending match. Both paths open the matchmaking overlay.
    /// </summary>
    private void OnJoinMatch(string id, bool outgoing, MatchLogic.GameMode gameMode)
    {
        // With no active deck for the mode, the method returns without any message.
        if (!DeckValidationManager.TryGetActiveDeck(gameMode, out DeckInfo deck))
        {
            return;
        }

        if (!deck.valid)
        {
            this.HandleMatchmakeError(new ErrorResponse
            {
                errors = new List<ErrorResponse.Error>()
                {
                    new ErrorResponse.Error()
                    {
                        // HandleMatchmakeError matches this code to offer a route to the deck
                        // manager.
                        code = 42054,
                        message = "active deck was not valid"
                    }
                }
            });
            return;
        }

        if (!this.friendsQuery.friends.TryGetValue(id, out FriendInfo info))
        {
            this.HandleMatchmakeError(new ErrorResponse(42055, "Failed to find friend."));
            return;
        }

        if (!outgoing)
        {
            // The token is cancelled on either the success or the error callback of the proposal,
            // which ends the online watch below.
            CancellationTokenSource ctSource = new CancellationTokenSource();
            AnywhereCoroutine.Instance.StartCoroutine(NetworkMatchController.ProposeDirectMatch(gameMode,
                info.signedAccountId,
                () =>
                {
                    ctSource.Cancel();
                    ctSource.Dispose();
                },
                error =>
                {
                    ctSource.Cancel();
                    ctSource.Dispose();
                    this.HandleMatchmakeError(error);
                }));

            // Not awaited: the watch runs while the proposal coroutine waits for a reply.
            this.CancelIfFriendOfflineAsync(info.id, ctSource.Token);
        }
        else
        {
            AnywhereCoroutine.Instance.StartCoroutine(NetworkMatchController.AcceptDirectMatch(gameMode,
                info.signedAccountId,
                null,
                   this.HandleMatchmakeError));
        }

        var ctx = new MatchmakingOverlayContext()
        {
            gameplayType = GameplayType.Direct,
            gameMode = gameMode,
            deck = deck,
            lobbyCode = string.Empty,
            friendScreenName = info.screenName
        };

        this.matchmakingOverlay.OpenMatchmakingOverlay(ctx);
    }

    /// <summary>
    /// Polls the friend's online state every 5000 ms until the token is cancelled; an offline
    /// result cancels matchmaking, reports an error and rebuilds the list. If the friend goes
    /// offline before the second check, the cancel happens about 10 seconds after the start.
    /// </summary>
    private async Task CancelIfFriendOfflineAsync(string id, CancellationToken cancellationToken)
    {
        // Starting as online makes the first pass wait before checking, instead of cancelling at
        // once.
        bool isFriendOnline = true;

        while (!cancellationToken.IsCancellationRequested)
        {
            if (!isFriendOnline)
            {
                NetworkMatchController.CancelMatchmaking();
                this.HandleMatchmakeError(new ErrorResponse(42055, "Friend is no longer online."));
                this.RefreshFriendsStatus();
                break;
            }

            // Cancellation during the delay ends the task with a cancellation exception rather
            // than through the loop condition.
            await Task.Delay(OPPONENT_ONLINE_STATUS_DELAY_MS, cancellationToken);

            isFriendOnline = await this.friendsQuery.IsFriendOnlineAsync(id, this.HandleFriendOnlineStatusError);
        }
    }

    private void HandleMatchmakeError(ErrorResponse reason)
    {
        // The matchmaking overlay closes first, so the error is shown with nothing else on top.
        this.overlayManager.CloseOverlay(this.matchmakingOverlay);

        foreach (var error in reason.errors)
        {
            switch (error.code)
            {
                case 42054:
                    // For an invalid deck, the error's go-to-deck action is wired to
                    // HandleSelectDeck, which opens the deck manager for the stored friend and
                    // direction.
                    MatchErrorController.onSelectGoToDeck.AddListener(this.HandleSelectDeck);
                    break;
            }
        }

        // An outfit error can send the player to the customization page through
        // HandleSelectOutfit.
        MatchErrorController.HandleMatchmakeError(
            new NetworkMatchController.MatchmakeErrorContext
            {
                OnOutfitErrorAction = this.HandleSelectOutfit,
            },
            reason);
    }

    private void HandleFriendOnlineStatusError(ErrorResponse reason)
    {
        // nothing needs to happen after we fail to get the online status of a friend
    }

    /// <summary>
    /// Reopens the send-join overlay with the friend and direction that were stored before the deck
    /// manager opened.
    /// </summary>
    public void HandleDeckSelected() => this.OpenSendJoinMatchOverlay(this.selectedFriend, this.outgoingChallenge);

    /// <summary>
    /// selectedFriend and outgoingChallenge are kept, so OnShow can reopen the send-join overlay on
    /// return.
    /// </summary>
    public void OpenDeckManager(string id, bool outgoing)
    {
        this.OnOpenDeckManager?.Invoke();
        this.overlayManager.CloseOverlay(this.sendJoinMatchOverlay);
    }

    [SerializeField]
    [Tooltip("tweener that closes the landscape friends slide out menu")]
    private TweenRectTransform tweenerClose;

    [SerializeField]
    [Tooltip("drag manager that handles the portrait social page tabs")]
    private PageDragManager socialPageDragManager;

    [SerializeField]
    [Tooltip("the index of the socialPageDragManager tab for the avatar customization page")]
    private int customizePageIndex;

    /// <summary>
    /// Both the close tween and the page drag manager are optional and only used when assigned; the
    /// send-join overlay closes in either case.
    /// </summary>
    private void OpenOutfitCustomization()
    {
        if (tweenerClose)
        {
            tweenerClose.Play();
        }

        if (socialPageDragManager)
        {
            socialPageDragManager.SetMainPage(customizePageIndex);
            RefreshEntries();
        }

        this.overlayManager.CloseOverlay(this.sendJoinMatchOverlay);
    }

    /// <summary>
    /// One value per flow that uses the shared confirm overlay; None means no flow is waiting for
    /// its confirm or cancel.
    /// </summary>
    private enum ConfirmState
    {
        None,
        TooManyFriends,
        Decline,
        Remove
    }
}
