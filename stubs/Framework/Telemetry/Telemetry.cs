// Replacement for the maker's telemetry library: events with data and a priority, filtered, cached or queued, and logged (no service is called).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SharedLogicUtils.Helpers.Settings;

namespace LANNOLIX.Telemetry
{
    /// <summary>Lower values are more important; an event goes out when its level is at or under the bar.</summary>
    public enum Verbosity
    {
        Required = 0,
        Monetization = 1,
        INFO = 2,
        REGULAR = 3,
        Enhanced = 4
    }

    public abstract class TelemetryEvent
    {
        public Dictionary<string, object> Data = new Dictionary<string, object>();
        public Verbosity EventPriorityLevel = Verbosity.REGULAR;

        public abstract string Name { get; }
    }

    public interface IQueuedTelemetryEvent
    {
        string Name { get; }
        bool ShouldIFireNow();
        bool ShouldIStayInQueueAfterFiring();
    }

    public class CustomEvent : TelemetryEvent
    {
        private readonly string name;

        public CustomEvent(string name, Verbosity verbosity, Dictionary<string, object> data)
        {
            this.name = name;
            EventPriorityLevel = verbosity;
            if (data != null)
                Data = new Dictionary<string, object>(data);
        }

        public override string Name => name;
    }

    /// <summary>Fires every given number of seconds and stays queued.</summary>
    public class PerformanceHeartbeatEvent : TelemetryEvent, IQueuedTelemetryEvent
    {
        private readonly int heartbeatDurationSeconds;
        private DateTime nextBeat;

        public PerformanceHeartbeatEvent(int heartbeatDurationSeconds)
        {
            this.heartbeatDurationSeconds = heartbeatDurationSeconds;
            nextBeat = DateTime.UtcNow.AddSeconds(heartbeatDurationSeconds);
            EventPriorityLevel = Verbosity.Enhanced;
        }

        public override string Name => "PerformanceHeartbeat";

        public bool ShouldIFireNow()
        {
            if (DateTime.UtcNow < nextBeat)
                return false;
            nextBeat = DateTime.UtcNow.AddSeconds(heartbeatDurationSeconds);
            Data["heartbeat_duration_seconds"] = heartbeatDurationSeconds;
            return true;
        }

        public bool ShouldIStayInQueueAfterFiring() => true;
    }

    public class TelemetryManager
    {
        public delegate void Logger(object message);

        private static readonly Regex GuidSuffix = new Regex(@"[-_#:]?[0-9a-fA-F]{8}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{12}$");

        private readonly string appVersion;
        private readonly Logger logger;
        private readonly List<IEndpoint> endpoints = new List<IEndpoint>();
        private readonly List<TelemetryEvent> cached = new List<TelemetryEvent>();
        private readonly List<IQueuedTelemetryEvent> queue = new List<IQueuedTelemetryEvent>();

        public static string ManagerOwner { get; set; }

        public Guid sessionId { get; } = Guid.NewGuid();

        public Dictionary<string, Func<object>> MetadataCallbacks { get; } = new Dictionary<string, Func<object>>();
        public Dictionary<string, bool> ConfigVerbosityOverride { get; } = new Dictionary<string, bool>();
        public Verbosity EventVerbosityBar { get; set; } = Verbosity.Monetization;
        public Verbosity LoggingVerbosityBar { get; set; } = Verbosity.Required;
        public bool CacheEvents { get; set; }

        /// <summary>Every event that went out, in order.</summary>
        public List<TelemetryEvent> SentEvents { get; } = new List<TelemetryEvent>();

        public TelemetryManager(string app_version, Logger logger, IEndpoint endpoint)
        {
            appVersion = app_version;
            this.logger = logger;
            if (endpoint != null)
                endpoints.Add(endpoint);
        }

        public static string RemoveRedundantGuidFromPlayerName(string playerName)
        {
            return string.IsNullOrEmpty(playerName) ? playerName : GuidSuffix.Replace(playerName, "");
        }

        public void AddEndpoint(IEndpoint endpoint)
        {
            if (endpoint != null)
                endpoints.Add(endpoint);
        }

        public void ClearEndpoints() => endpoints.Clear();

        public void AddToQueue(IQueuedTelemetryEvent telemetryEvent)
        {
            if (telemetryEvent != null)
                queue.Add(telemetryEvent);
        }

        /// <summary>Sends the queued events that are due.</summary>
        public void Update()
        {
            foreach (IQueuedTelemetryEvent queued in queue.ToArray())
            {
                if (!queued.ShouldIFireNow())
                    continue;
                if (queued is TelemetryEvent e)
                    Send(e);
                if (!queued.ShouldIStayInQueueAfterFiring())
                    queue.Remove(queued);
            }
        }

        public void Send(TelemetryEvent telemetryEvent)
        {
            if (telemetryEvent == null)
                return;
            if (CacheEvents)
            {
                cached.Add(telemetryEvent);
                return;
            }
            bool send = ConfigVerbosityOverride.TryGetValue(telemetryEvent.Name ?? "", out bool forced)
                ? forced
                : telemetryEvent.EventPriorityLevel <= EventVerbosityBar;
            if (!send)
                return;
            SentEvents.Add(telemetryEvent);
            if (telemetryEvent.EventPriorityLevel <= LoggingVerbosityBar || LoggingVerbosityBar >= Verbosity.Enhanced)
                logger?.Invoke("[Telemetry] " + Describe(telemetryEvent));
        }

        public void FlushCachedEvents()
        {
            TelemetryEvent[] pending = cached.ToArray();
            cached.Clear();
            foreach (TelemetryEvent e in pending)
                Send(e);
        }

        private string Describe(TelemetryEvent e)
        {
            var text = new StringBuilder(e.Name).Append(" v").Append(appVersion).Append(" to ").Append(endpoints.Count).Append(" endpoint(s)");
            foreach (KeyValuePair<string, object> pair in e.Data.OrderBy(p => p.Key, StringComparer.Ordinal))
                text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
            return text.ToString();
        }
    }
}
