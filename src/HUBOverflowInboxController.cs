/*
 * Fills a scroll list with unseen inbox messages and refreshes it in an endless coroutine that
 * runs on the AnywhereCoroutine host rather than on this component. OnEnable collects the item
 * views already under the content transform, hides them and starts the loop; OnDisable and
 * OnDestroy stop it. Each pass reads the inbox manager's cached responses, fetching once if the
 * cache is empty, and sorts the messages newest first. It reuses or instantiates a view per unseen
 * message, turns them on one per frame, marks never-received messages as received and then waits
 * ten seconds. While any object holds a pause through the static methods, the loop waits before
 * starting its next pass.
 */
using _Rainier.Scripts.Decorators;
using Platform.Sdk.Models.Inbox;
using SharedLogicUtils.source.DataTypes.Inbox;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HUBOverflowInboxController : HUBScreenController
{
    [SerializeField]
    private GameObject _inboxItemPrefab;
    [SerializeField]
    private Transform _inboxMessageScrollViewContent;
    [SerializeField]
    private OverlayScreenGroup _myOverlayScreenGroup;

    private string _paginationKey = "";
    private Coroutine _periodicInboxCheckCoroutine = null;
    private List<InboxMessageView> _inboxMessageViews = new List<InboxMessageView>();
    private List<InboxMessageInfo> _sortedInboxMessageInfo = new List<InboxMessageInfo>();

    /// <summary>
    /// Static registry shared by every instance: its keys are the objects currently holding a
    /// pause, and the bool is only a marker, so the key count alone decides whether the loop
    /// proceeds.
    /// </summary>
    private static Dictionary<UnityEngine.Object, bool> _membersWhoRequestedPauseForPeriodicUpdate = new Dictionary<UnityEngine.Object, bool>();

    public static void RequestPauseForPeriodicUpdate(UnityEngine.Object requestor)
    {
        // Unity's bool check skips null or destroyed objects; registering the same object twice
        // keeps one entry, so a single release undoes any number of requests from it.
        if (requestor)
            _membersWhoRequestedPauseForPeriodicUpdate[requestor] = true;
    }

    public static void ReleasePauseForPeriodicUpdate(UnityEngine.Object requestor)
    {
        // Releasing an object that never requested does nothing; once a requestor is destroyed the
        // bool check fails, so its entry stays until ReleaseAllPausesForPeriodicUpdates clears the
        // registry.
        if (requestor && _membersWhoRequestedPauseForPeriodicUpdate.TryGetValue(requestor, out bool _))
            _membersWhoRequestedPauseForPeriodicUpdate.Remove(requestor);
    }

    public static void ReleaseAllPausesForPeriodicUpdates()
    {
        // Because the registry is static, this lifts pauses held by every requestor, and OnDestroy
        // calls it.
        _membersWhoRequestedPauseForPeriodicUpdate.Clear();
    }

    void OnEnable()
    {
        // Rebuilds the view list from existing item children and hides each; walking from the last
        // child down stores them in reverse, so with children A, B, C the list is C, B, A and the
        // pass's stack pops A first.
        if (_inboxMessageScrollViewContent)
        {
            _inboxMessageViews.Clear();
            for (int i = _inboxMessageScrollViewContent.childCount - 1; i >= 0; i--)
            {
                InboxMessageView inboxMessageView = _inboxMessageScrollViewContent.GetChild(i).GetComponent<InboxMessageView>();
                if (inboxMessageView)
                {
                    _inboxMessageViews.Add(inboxMessageView);
                    inboxMessageView.gameObject.SetActive(false);
                }
            }
        }
        // Does nothing if a loop is already running, because StartPeriodicInboxCheck checks the
        // stored handle.
        StartPeriodicInboxCheck();
    }

    void OnDisable()
    {
        // The coroutine lives on the shared AnywhereCoroutine host, so disabling this object does
        // not stop it; it is stopped through that host and the handle cleared so the next OnEnable
        // can start a new loop.
        if (_periodicInboxCheckCoroutine != null)
        {
            AnywhereCoroutine.Instance.StopCoroutine(_periodicInboxCheckCoroutine);
            _periodicInboxCheckCoroutine = null;
        }
    }

    private void OnMessageDeleteClicked(InboxMessageView inboxMessageView)
    {
        // Only stops tracking the view; it is not hidden or destroyed here. When the last tracked
        // view goes, the empty-inbox notice is shown, since false means no messages.
        if (_inboxMessageViews.Contains(inboxMessageView))
        {
            _inboxMessageViews.Remove(inboxMessageView);

            if (_inboxMessageViews.Count == 0)
            {
                UpdateEmptyInboxMessage(false);
            }
        }
    }

    private IEnumerator MarkInboxItemRecieved(InboxMessageInfo inboxMessageInfo)
    {
        // The response object is handed to the manager; this method does not read it afterwards.
        InboxResponse inboxResponse = new InboxResponse();
        yield return ManagerSingleton<InboxManager>.instance.MarkMessageAsReceived(inboxMessageInfo.messageId, inboxResponse);
    }

    private void StartPeriodicInboxCheck()
    {
        // The null check keeps at most one loop per controller.
        if (_periodicInboxCheckCoroutine == null)
        {
            _periodicInboxCheckCoroutine = AnywhereCoroutine.Instance.StartCoroutine(PopulateInboxView());
        }
    }

    private void OnDestroy()
    {
        if (_periodicInboxCheckCoroutine != null)
        {
            AnywhereCoroutine.Instance.StopCoroutine(_periodicInboxCheckCoroutine);
            _periodicInboxCheckCoroutine = null;
        }

        ReleaseAllPausesForPeriodicUpdates();
    }

    private IEnumerator PopulateInboxView()
    {
        // loop forever, we only want to check for new inbox items periodically
        while (true)
        {
            // A) if anything requested a pause, then block waiting for it to be released,
            //    this also blocks the initial auto-refresh on bootup
            if (_membersWhoRequestedPauseForPeriodicUpdate.Count > 0)
            {
                // Yielding null rechecks once per frame, and continue skips the whole refresh,
                // including the cache read, until every requestor has released.
                yield return null;
                continue;
            }
            List<InboxResponse> inboxResponses = ManagerSingleton<InboxManager>.instance.GetCachedInboxResponses();
            // Only an empty cache triggers a fetch here; a non-empty cache is used as it is and is
            // refreshed later in the pass only after messages are marked received.
            if (inboxResponses.Count == 0)
            {
                yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
                inboxResponses = ManagerSingleton<InboxManager>.instance.GetCachedInboxResponses();
            }

            // Existing views become a pool: each unseen message pops one and any left after the
            // loop are hidden. Views to show are collected so their activation can be spread over
            // frames.
            Stack<InboxMessageView> inboxMessageViewPool = new Stack<InboxMessageView>(_inboxMessageViews);
            List<InboxMessageView> deferredActivation = new List<InboxMessageView>();

            _sortedInboxMessageInfo.Clear();
            bool hasMessage = false;
            for (int i = 0; i < inboxResponses.Count; ++i)
            {
                InboxResponse inboxResponse = inboxResponses[i];
                // Failed responses are skipped entirely. hasMessage turns true for any message in
                // a successful response, seen or not, so the empty notice can stay hidden even
                // when no view is shown.
                if (inboxResponse.success)
                {
                    List<InboxMessageInfo> messageInfoList = inboxResponse.GetInboxData();
                    if (messageInfoList.Count > 0)
                    {
                        hasMessage = true;
                    }
                    _sortedInboxMessageInfo.AddRange(messageInfoList);
                }
            }

            UpdateEmptyInboxMessage(hasMessage);

            // Newest first: for createdOn 5 and 9 the comparer returns 1, so 9 sorts ahead.
            // List.Sort is not stable, so equal timestamps may come out in any order.
            _sortedInboxMessageInfo.Sort((InboxMessageInfo lhs, InboxMessageInfo rhs) => { return lhs.createdOn > rhs.createdOn ? -1 : lhs.createdOn < rhs.createdOn ? 1 : 0; });

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("   All Data Received");
            int origInboxMessageViewCount = _inboxMessageViews.Count;
            foreach (InboxMessageInfo inboxMessageInfo in _sortedInboxMessageInfo)
            {
                stringBuilder.Append("     ").AppendLine(inboxMessageInfo.messageId);
                stringBuilder.Append("     ").AppendLine(inboxMessageInfo.type.ToString());
                foreach (KeyValuePair<string, string> dataEntry in inboxMessageInfo.data)
                {
                    stringBuilder.Append("        ").Append(dataEntry.Key).Append(" : ").AppendLine(dataEntry.Value);
                }


                // the message has not been seen, display it
                if (inboxMessageInfo.seenOn <= 0)
                {
                    // Only messages whose seenOn is zero or negative reach here; seen messages get
                    // no view.
                    GameObject messageToPopulateGo = null;
                    InboxMessageView messageToPopulate = null;
                    if (inboxMessageViewPool.Count > 0)
                    {
                        messageToPopulateGo = inboxMessageViewPool.Pop().gameObject;
                        messageToPopulate = messageToPopulateGo.GetComponent<InboxMessageView>();
                    }
                    else
                    {
                        // With the pool empty, a new item is created under the content and tracked
                        // so later passes reuse it; its name gets the new count as a suffix, so
                        // the fourth tracked view ends in " 4".
                        messageToPopulateGo = Instantiate(_inboxItemPrefab, _inboxMessageScrollViewContent);
                        messageToPopulate = messageToPopulateGo.GetComponent<InboxMessageView>();
                        _inboxMessageViews.Add(messageToPopulate);

                        messageToPopulateGo.name = messageToPopulateGo.name + " " + _inboxMessageViews.Count;
                    }

                    deferredActivation.Add(messageToPopulate);
                    messageToPopulate.myInfo = inboxMessageInfo;
                    messageToPopulate.OnDeleteCallback = OnMessageDeleteClicked;
                    // A message with receivedOn 0 has its view turned off now but kept in
                    // deferredActivation, so even a reused, already active view goes from inactive
                    // to active below and is then marked received.
                    if (inboxMessageInfo.receivedOn == 0)
                    {
                        messageToPopulateGo.SetActive(false);
                    }
                }

            }
            stringBuilder.AppendLine("   end   ");


            // Unclaimed pooled views are hidden, not destroyed, and stay available for the next
            // pass.
            while (inboxMessageViewPool.Count > 0)
            {
                inboxMessageViewPool.Pop().gameObject.SetActive(false);
            }

            // One view is activated per frame and populated only after that frame ends; the check
            // skips a view destroyed during the wait.
            foreach (InboxMessageView deferredActive in deferredActivation)
            {
                deferredActive.gameObject.SetActive(true);
                yield return new WaitForEndOfFrame();
                if (deferredActive && deferredActive.gameObject)
                {
                    deferredActive.Populate(deferredActive.myInfo);
                }
            }
            bool didMarkRecieved = false;
            // Messages still at receivedOn 0 are marked received one at a time, each request
            // awaited before the next; a single cache refresh follows only if at least one was
            // marked.
            foreach (InboxMessageView deferredActive in deferredActivation)
            {
                if (deferredActive.myInfo.receivedOn == 0)
                {
                    didMarkRecieved = true;
                    yield return MarkInboxItemRecieved(deferredActive.myInfo);
                }
            }
            if (didMarkRecieved)
            {
                yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
            }

            // Ten-second gap between passes.
            yield return new WaitForSeconds(10);
            while (ManagerSingleton<InboxManager>.instance.IsPerformingWork())
            {
                yield return null; // wait for the manager to finish what it's doing (whatever initiated that is likely waiting on us)
            }
        }
    }


    #region EmptyInbox
    /// <summary>
    /// Must be assigned, since UpdateEmptyInboxMessage uses it without a null check.
    /// </summary>
    [SerializeField, RequiredDecorator("Empty inbox group to show and hide")]
    private GameObject emptyInboxMessage;

    private void UpdateEmptyInboxMessage(bool hasMessage)
    {
        // Shows the notice when there are no messages and hides it when there are; SetActive runs
        // only when the state changes, so hasMessage true with the notice already hidden does
        // nothing.
        bool emptyInboxIsOn = emptyInboxMessage.activeSelf;
        if (!hasMessage && !emptyInboxIsOn)
        {
            emptyInboxMessage.SetActive(true);
        }
        else if (hasMessage && emptyInboxIsOn)
        {
            emptyInboxMessage.SetActive(false);
        }
    }
    #endregion

}
