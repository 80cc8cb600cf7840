using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RainierClientSDK.source.Inbox;
using Platform.Sdk.Models.Inbox;
using Platform.Sdk.Models;
using SharedLogicUtils.source.DataTypes.Inbox;

/// <summary>
/// Keeps a paged copy of the inbox, refreshed in a loop, and runs all inbox requests one at a time
/// through a shared queue.
/// </summary>
public class InboxManager : ManagerSingleton<InboxManager>
{
    private const bool VERBOSE_LOGGING = false;

    private List<Action<List<InboxResponse>>> _onCacheUpdateListeners = new List<Action<List<InboxResponse>>>();

    /// <summary>
    /// Holds one id per waiting or running request; the head of the queue is the request allowed to
    /// call the service, and it is dequeued only after its task completes.
    /// </summary>
    public readonly Queue<string> _requestQueue = new Queue<string>();
    private Coroutine _continuousUpdate;
    
    /// <summary>
    /// Keyed by the pagination key each page was requested with, so the first page is stored under
    /// the empty key and each later page under the key returned with the page before it.
    /// </summary>
    private Dictionary<string, InboxResponse> _lastInboxResponses = new Dictionary<string, InboxResponse>();
    private const float _secondsUntilNextUpdate = 10f; // How long to wait after the responses are cached to query the inbox again
    private float _secondsRemainingUntilUpdate;
    private bool _cacheIsUpdating;
    
    public override List<Type> Dependencies {
        get {
            return new List<Type>
            {
                typeof(NetworkManager),
            };
        }
    }

    public bool isInitialized { get; private set; }

    public void AddCacheUpdateListener(Action<List<InboxResponse>> listener)
    {
        if (listener != null && !_onCacheUpdateListeners.Contains(listener))
        {
            _onCacheUpdateListeners.Add(listener);
        }
    }

    public void RemoveCacheUpdateListener(Action<List<InboxResponse>> listener)
    {
        if (listener != null)
        {
            var index = _onCacheUpdateListeners.IndexOf(listener);
            if (index >= 0)
            {
                _onCacheUpdateListeners.RemoveAt(index);
            }
        }
    }

    public void ClearCacheUpdateListeners()
    {
        _onCacheUpdateListeners.Clear();
    }

    private void NotifyCacheUpdateListeners()
    {
        var cachedResponses = GetCachedInboxResponses();
        // Walks backwards so a listener that removes itself during the callback does not shift the
        // entries still to be called.
        for (var i = _onCacheUpdateListeners.Count - 1; i >= 0; i--)
        {
            var callback = _onCacheUpdateListeners[i];
            callback?.Invoke(cachedResponses);
        }
    }
    
    public bool IsPerformingWork()
    {
        return _requestQueue.Count > 0;
    }
    
    /// <summary>
    /// isInitialized only turns true after one frame has passed.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        isInitialized = false;

        //Delay a frame or two to give all of Rainier time to actually finish loading
        //instead of just the outter shells of each manager.
        yield return null;

        isInitialized = true;
        
        _continuousUpdate = StartCoroutine(UpdateCache());
    }

    /// <summary>
    /// One refresh cycle: wait for the queue to drain, reload every page, count down, notify
    /// listeners, then start a new cycle coroutine.
    /// </summary>
    private IEnumerator UpdateCache()
    {
        var paginationKey = "";

        _cacheIsUpdating = true;
        
        //Wait until we are not processing any requests
        while (IsPerformingWork())
        {
            yield return null;
        }
        
        // The cache is cleared before the reload, so readers see missing pages until all pages
        // have been fetched again.
        _lastInboxResponses.Clear();
        
        // Make the first request
        // We can only move to the next page once we've downloaded the previous pages contents
        do
        {
            var rainierInboxResponse = new InboxResponse();
            // Each page needs the key from the previous page, so pages are fetched one after
            // another, never in parallel.
            yield return GetLatestMessages(paginationKey, rainierInboxResponse);
            _lastInboxResponses[paginationKey] = rainierInboxResponse;
            paginationKey = rainierInboxResponse.GetPaginationKey();
        }
        while (!string.IsNullOrEmpty(paginationKey) && paginationKey != ""); // If the pagination key is "" or null there is nothing more to download

        _cacheIsUpdating = false;
        
        // Wait ten seconds to give us some time for any asynchronous code to run after the cache has been updated.
        _secondsRemainingUntilUpdate = _secondsUntilNextUpdate;
        // Uses Time.fixedDeltaTime, not the frame delta, so the countdown runs at one fixed step
        // per frame and its wall-clock length follows the frame rate; with a 0.02 step the 10
        // seconds take 500 frames. UpdateCachedMessages sets the remaining time to -1 to skip the
        // wait.
        while (_secondsRemainingUntilUpdate > 0f)
        {
            _secondsRemainingUntilUpdate -= Time.fixedDeltaTime;
            yield return null;
        }

        yield return null;
        
        NotifyCacheUpdateListeners();
        
        // Make the update process continuous
        _continuousUpdate = StartCoroutine(UpdateCache());
    }

    /// <summary>
    /// Follows the same key chain as UpdateCache, starting at "". Each page in the result is a
    /// copy, so callers cannot change the cache through it.
    /// </summary>
    public List<InboxResponse> GetCachedInboxResponses()
    {
        var cachedResponses = new List<InboxResponse>();

        var paginationKey = "";
        do
        {
            var inboxResponse = GetCachedInboxResponse(paginationKey);
            // If a key has no stored page (a reload has not fetched it yet), the pages found so far
            // are returned.
            if (inboxResponse != null)
            {
                cachedResponses.Add(inboxResponse);
                paginationKey = inboxResponse.GetPaginationKey();
            } 
            else
            {
                break;
            }
        } while (!string.IsNullOrEmpty(paginationKey) && paginationKey != ""); // If the pagination key is "" or null there is nothing more to download
        
        return cachedResponses;
    }

    private InboxResponse GetCachedInboxResponse(string withPaginationKey)
    {
        InboxResponse duplicatedResponse = null;
        InboxResponse response;
        if (_lastInboxResponses.TryGetValue(withPaginationKey, out response))
        {
            duplicatedResponse = new InboxResponse();
            response.Copy(duplicatedResponse);
        }

        return duplicatedResponse;
    }

    /// <summary>
    /// Skips the wait between refreshes and waits until the next reload has finished.
    /// </summary>
    public IEnumerator UpdateCachedMessages()
    {
        // Cancel the continuous timer
        _secondsRemainingUntilUpdate = -1f;
        _cacheIsUpdating = true;
        
        yield return null;
        
        // Wait until the cache is updated
        while (_cacheIsUpdating)
        {
            yield return null;
        }
    }
    
    protected IEnumerator GetLatestMessages(string paginationKey, InboxResponse refInboxResponse)
    {
        // The GUID makes each queue id unique, so two calls of the same kind cannot both match the
        // head of the queue.
        var guid = Guid.NewGuid();
        var id = $"GetLatestMessage() {guid}";
        _requestQueue.Enqueue(id);
        VerboseLog($"Enqueue {id}");
        
        //Wait until this request has finished processing
        while (_requestQueue.Peek() != id)
        {
            VerboseLog($"<color=yellow>InboxManager.GetLatestMessages() {guid} waiting its turn.</color>", RainierLogType.REQUESTQUEUE);
            yield return null;
        }
        
        var task = Inbox.LatestInboxMessagesAsync(paginationKey, OnError);
        
        //Wait until the task is complete
        while (!task.IsCompleted)
        {
            yield return null;
        }
        
        VerboseLog($"Dequeue {id}");
        // Every caller waits on Peek, so this request must be dequeued even when the service
        // result is null, or all later requests would wait forever.
        _requestQueue.Dequeue();
        
        //map to a rainier response
        if (task.Result != null)
        {
            task.Result.Copy(refInboxResponse);
        }
        else
        {
            refInboxResponse.responseType = ResponseType.GetLatestInboxMessages;
            refInboxResponse.status = Status.INTERNAL_ERROR;
            refInboxResponse.message = "Inbox Service Returned a null response";
        }
    }

    public IEnumerator GetMessageById(string messageId, InboxResponse refInboxResponse)
    {
        var guid = Guid.NewGuid();
        var id = $"GetMessageById() {guid}";
        _requestQueue.Enqueue(id);
        VerboseLog($"Enqueue {id}");
        
        //Wait until this request has finished processing
        while (_requestQueue.Peek() != id)
        {
            VerboseLog($"<color=yellow>InboxManager.GetMessageById() {guid} waiting its turn.</color>", RainierLogType.REQUESTQUEUE);
            yield return null;
        }

        var task = Inbox.GetInboxMessageById(messageId, OnError);
        
        //Wait until the task is complete
        while (!task.IsCompleted)
        {
            yield return null;
        }
        
        VerboseLog($"Dequeue {id}");
        _requestQueue.Dequeue();
        
        //map to a rainier response
        if (task.Result != null)
        {
            task.Result.Copy(refInboxResponse);
        }
        else
        {
            refInboxResponse.responseType = ResponseType.GetInboxMessageById;
            refInboxResponse.status = Status.INTERNAL_ERROR;
            refInboxResponse.message = "Inbox Service Returned a null response";
        }
    }

    public IEnumerator MarkMessageAsReceived(string messageId, InboxResponse refInboxResponse)
    {
        var guid = Guid.NewGuid();
        var id = $"MarkMessageAsReceived() {guid}";
        _requestQueue.Enqueue(id);
        VerboseLog($"Enqueue {id}");
        
        //Wait until this request has finished processing
        while (_requestQueue.Peek() != id)
        {
            VerboseLog($"<color=yellow>InboxManager.MarkMessageAsReceived() {guid} waiting its turn.</color>", RainierLogType.REQUESTQUEUE);
            yield return null;
        }
        
        //Optimistically update the cache to reflect the change
        foreach (var inboxResponse in _lastInboxResponses)
        {
            var messageWasFound = false;
            foreach (var inboxMessageInfo in inboxResponse.Value.GetInboxData())
            {
                if (inboxMessageInfo.messageId == messageId)
                {
                    messageWasFound = true;
                    inboxMessageInfo.receivedOn = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // Listeners are called inside the foreach over _lastInboxResponses, so a
                    // listener must not change that dictionary.
                    NotifyCacheUpdateListeners();
                    break;
                }
            }

            //If we've found the message there is no reason to parse anymore inbox responses
            if (messageWasFound)
            {
                break;
            }
        }
        
        var task = Inbox.MarkMessageRecieved(messageId, OnError);

        //Wait until the task is complete
        while (!task.IsCompleted)
        {
            yield return null;
        }

        VerboseLog($"Dequeue {id}");
        _requestQueue.Dequeue();
        
        //map to a rainier response
        if (task.Result != null)
        {
            task.Result.Copy(refInboxResponse);
        }
        else
        {
            refInboxResponse.responseType = ResponseType.MarkMessageReceived;
            refInboxResponse.status = Status.INTERNAL_ERROR;
            refInboxResponse.message = "Inbox Service Returned a null response";
        }
    }

    public IEnumerator MarkMessageAsSeen(string messageId, InboxResponse refInboxResponse)
    {
        var guid = Guid.NewGuid();
        var id = $"MarkMessageAsSeen() {guid}";
        _requestQueue.Enqueue(id);
        VerboseLog($"Enqueue {id}");
        
        //Wait until this request has finished processing
        while (_requestQueue.Peek() != id)
        {
            VerboseLog($"<color=yellow>InboxManager.MarkMessageAsSeen() {guid} waiting its turn.</color>", RainierLogType.REQUESTQUEUE);
            yield return null;
        }
        
        var task = Inbox.MarkMessageSeen(messageId, OnError);

        //Wait until the task is complete
        while (!task.IsCompleted)
        {
            yield return null;
        }

        VerboseLog($"Dequeue {id}");
        _requestQueue.Dequeue();
        
        //map to a rainier response
        if (task.Result != null)
        {
            task.Result.Copy(refInboxResponse);
        }
        else
        {
            refInboxResponse.responseType = ResponseType.MarkMessageSeen;
            refInboxResponse.status = Status.INTERNAL_ERROR;
            refInboxResponse.message = "Inbox Service Returned a null response";
        }
    }
    
    private void OnError(ErrorResponse response)
    {
    }

    private void VerboseLog(string message, RainierLogType logType = RainierLogType.INBOX)
    {
    }
}
