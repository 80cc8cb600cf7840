/*
 * Polls a friend service on timers and keeps a flags summary of pending inbound friend requests
 * and direct match invitations. StartMonitoring resolves the service and the polling intervals
 * through reference providers, then starts a friends coroutine, a requests coroutine or both, as
 * the options say. Each finished query recomputes friendNotificationStatus and raises
 * OnFriendUpdate. Direct match invitations from MatchMaker set their flag at once, between polls,
 * and StopMonitoring, also run on destroy, unsubscribes and stops both coroutines.
 */
using Platform.Sdk.Models;
using Platform.Sdk.Models.Matchmaking;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.Matchmaking;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils.ReferenceProvider;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendNotificationMonitor : MonoBehaviour
{
    #region Variables

    [RequiredDecorator("needed to provide reference for Game Settings Endpoint Manager")]
    [SerializeField] private ComponentReferenceProvider _singletonReferenceProvider;
    [RequiredDecorator("needed to provide reference for friends service")]
    [SerializeField] private ComponentReferenceProvider _serviceReferenceProvider;

    private IFriendService _friendsQuery;
    private Coroutine getFriendsCoroutineHandle;
    private Coroutine requestCoroutineHandle;


    private static FriendNotificationMonitor _instance;

    /// <summary>
    /// Values are 2 and 4, so they combine with bitwise OR; the value 1 has no name here.
    /// </summary>
    [Flags]
    public enum FriendNotificationStatus
    {
        None = 0,
        FriendRequest = 1 << 1,
        DirectMatchRequest = 1 << 2,
    }

    [Flags]
    public enum RequestOptions
    {
        None = 0,
        Friends = 1 << 0,
        Requests = 1 << 1,
    }

    /// <summary>
    /// Both default to 60 seconds; requestIntervalInSeconds is also the fallback passed for both
    /// game-setting lookups.
    /// </summary>
    private float requestIntervalInSeconds = 60f;
    private float getFriendsIntervalInSeconds = 60f;

    /// <summary>
    /// Both timers start at 0, so each coroutine queries on its first pass through the loop.
    /// </summary>
    private float requestTimer;
    private float getFriendsTimer;

    private readonly List<string> profileKeys = new List<string>() { "season-rank" };
    public FriendNotificationStatus friendNotificationStatus { get; private set; }

    private bool isMonitoring
    {
        get
        {
            // True when either coroutine runs.
            return getFriendsCoroutineHandle != null || requestCoroutineHandle != null;
        }
    }
    /// <summary>
    /// Read on each loop by the coroutines, which end themselves once their flag is absent.
    /// </summary>
    private RequestOptions requestOptions;
    #endregion

    #region Callbacks

    public Action<IFriendService> OnFriendUpdate;

    #endregion

    #region Methods

    /// <summary>
    /// Options are stored before any running monitoring is stopped, so a restart always uses the
    /// new options; with None, monitoring just stops.
    /// </summary>
    public void StartMonitoring(RequestOptions options)
    {
        requestOptions = options;
        if (isMonitoring)
        {
            StopMonitoring();
        }

        if (options == RequestOptions.None)
        {
            return;
        }

        if (_friendsQuery == null)
        {
            if (_serviceReferenceProvider)
            {
                // The service is resolved once and then cached for later calls.
                _serviceReferenceProvider.TryGetReference(out _friendsQuery);
            }
        }

        if (_friendsQuery != null && _singletonReferenceProvider && _singletonReferenceProvider.TryGetReference(out GameSettingsEndpoint gameSettingsEndpoint))
        {
            // A missing or non-numeric setting leaves the current interval unchanged.
            if (float.TryParse(gameSettingsEndpoint.GetValue("poll_interval_friends", requestIntervalInSeconds.ToString()), out float parsedInterval))
            {
                getFriendsIntervalInSeconds = parsedInterval;
            }
            if (float.TryParse(gameSettingsEndpoint.GetValue("poll_interval_friends_requests", requestIntervalInSeconds.ToString()), out parsedInterval))
            {
                requestIntervalInSeconds = parsedInterval;
            }
        }

        if (options.HasFlag(RequestOptions.Friends))
        {
            getFriendsCoroutineHandle = StartCoroutine(MakeGetFriendsQueryOnInterval());
        }

        if (options.HasFlag(RequestOptions.Requests))
        {
            requestCoroutineHandle = StartCoroutine(MakeGetFriendRequestQueryOnInterval());
        }

        // Subscribed every call, and removed when monitoring stops.
        MatchMaker.onDirectMatchInvitation += OnDirectMatchInvitation;
    }

    /// <summary>
    /// The unsubscribe depends on isMonitoring, so it must come before the handles are cleared
    /// below.
    /// </summary>
    public void StopMonitoring()
    {
        if (isMonitoring)
        {
            MatchMaker.onDirectMatchInvitation -= OnDirectMatchInvitation;
        }

        if (getFriendsCoroutineHandle != null)
        {
            StopCoroutine(getFriendsCoroutineHandle);
            getFriendsCoroutineHandle = null;
        }
        if (requestCoroutineHandle != null)
        {
            StopCoroutine(requestCoroutineHandle);
            requestCoroutineHandle = null;
        }
    }

    /// <summary>
    /// Counts the timer down each frame; when it reaches zero it resets to the interval, waits for
    /// the friends query and then refreshes the status. The timer does not tick while the query
    /// runs, so polls are about one interval plus the query's duration apart. Query errors go to an
    /// empty callback, and OnFriendQuery runs anyway.
    /// </summary>
    private IEnumerator MakeGetFriendsQueryOnInterval()
    {
        while (true)
        {
            getFriendsTimer -= Time.deltaTime;
            yield return null;

            if (getFriendsTimer <= 0)
            {
                getFriendsTimer = getFriendsIntervalInSeconds;

                if (_friendsQuery != null)
                {
                    yield return _friendsQuery.GetFriendsAsync(profileKeys, (errorResponse) => { }).AsIEnumerator();
                    OnFriendQuery();
                }
            }

            if (!requestOptions.HasFlag(RequestOptions.Friends))
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Same timing loop as the friends poll, but for the request list and its own interval.
    /// </summary>
    private IEnumerator MakeGetFriendRequestQueryOnInterval()
    {
        while (true)
        {
            requestTimer -= Time.deltaTime;
            yield return null;

            if (requestTimer <= 0)
            {
                requestTimer = requestIntervalInSeconds;

                if (_friendsQuery != null)
                {
                    yield return _friendsQuery.GetAllRequestsAsync(profileKeys, (errorResponse) => { }).AsIEnumerator();
                    OnFriendQuery();
                }
            }

            if (!requestOptions.HasFlag(RequestOptions.Requests))
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Builds the flags fresh from current data: DirectMatchRequest when MatchMaker has any pending
    /// invitation, and FriendRequest when any request is INBOUND. For example, two outbound
    /// requests and one pending invitation give DirectMatchRequest alone, value 4.
    /// </summary>
    private static FriendNotificationStatus GetFriendsNotificationStatus(IFriendService friendService)
    {
        FriendNotificationStatus status = FriendNotificationStatus.None;

        if (MatchMaker.pendingDirectMatchInvitations.Count > 0)
        {
            status = status | FriendNotificationStatus.DirectMatchRequest;
        }
        else
        {
            status = status & ~FriendNotificationStatus.DirectMatchRequest;
        }

        bool containsFriendRequest = false;
        foreach (KeyValuePair<string, FriendInfo> friendRequest in friendService.requests)
        {
            if (friendRequest.Value.requestType == FriendRequestType.INBOUND)
            {
                containsFriendRequest = true;
                break;
            }
        }
        if (containsFriendRequest)
        {
            status = status | FriendNotificationStatus.FriendRequest;
        }
        else
        {
            status = status & ~FriendNotificationStatus.FriendRequest;
        }
        return status;
    }

    private void OnFriendQuery()
    {
        // The whole status is replaced, so a flag set by OnDirectMatchInvitation is dropped on the
        // next poll if MatchMaker's pending list is empty.
        friendNotificationStatus = GetFriendsNotificationStatus(_friendsQuery);
        OnFriendUpdate?.Invoke(_friendsQuery);
    }

    private void OnDirectMatchInvitation(DirectMatchInvitation invitation)
    {
        // Adds the flag without waiting for a poll; OnFriendUpdate is not raised here.
        friendNotificationStatus = friendNotificationStatus | FriendNotificationStatus.DirectMatchRequest;
    }

    private void OnDestroy()
    {
        StopMonitoring();
    }
    #endregion
}
