// Replacement for the maker's analytics (NewRelic insights) library: events built from key/value pairs, posted or queued, and logged (no service is called).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LANNOLIX.NewRelic
{
    public interface IInsightsEvent
    {
        string eventType { get; }
        IReadOnlyDictionary<string, object> attributes { get; }
        IInsightsEvent Add(string key, object value);
    }

    public class InsightsEvent : IInsightsEvent
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public InsightsEvent(string eventType)
        {
            this.eventType = eventType;
        }

        public string eventType { get; }
        public IReadOnlyDictionary<string, object> attributes => values;

        public InsightsEvent Add(string key, object value)
        {
            if (key != null)
                values[key] = value;
            return this;
        }

        IInsightsEvent IInsightsEvent.Add(string key, object value) => Add(key, value);

        /// <summary>An event of the game's SES event family with the given name.</summary>
        public static InsightsEvent GetSESEvent(string name)
        {
            return new InsightsEvent("SES").Add("name", name);
        }

        public override string ToString()
        {
            return eventType + " " + string.Join(" ", values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class InsightsApi
    {
        private readonly List<IInsightsEvent> postQueue = new List<IInsightsEvent>();

        /// <summary>Every event that was posted, in order.</summary>
        public List<IInsightsEvent> Posted { get; } = new List<IInsightsEvent>();

        public void Post(IInsightsEvent insightsEvent)
        {
            if (insightsEvent == null)
                return;
            Posted.Add(insightsEvent);
            Debug.Log("[Insights] " + insightsEvent);
        }

        public void AddToPostQueue(IInsightsEvent insightsEvent)
        {
            if (insightsEvent != null)
                postQueue.Add(insightsEvent);
        }

        /// <summary>Posts the queue at once; the returned routine has nothing left to wait for.</summary>
        public IEnumerator SendPostQueueYield()
        {
            IInsightsEvent[] pending = postQueue.ToArray();
            postQueue.Clear();
            foreach (IInsightsEvent e in pending)
                Post(e);
            return Enumerable.Empty<object>().GetEnumerator();
        }
    }

    public class NewRelicManager : MonoBehaviour
    {
        private static NewRelicManager _instance;

        public InsightsApi api { get; } = new InsightsApi();

        /// <summary>The live manager; one is made on a kept object when none exists.</summary>
        public static NewRelicManager instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = FindObjectOfType<NewRelicManager>();
                    if (!_instance)
                    {
                        var go = new GameObject("NewRelicManager");
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<NewRelicManager>();
                    }
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (!_instance)
                _instance = this;
        }
    }
}

/// <summary>Analytics helpers imported statically by the match flow; no member is used.</summary>
public static class CGAnalyticsEvent
{
}
