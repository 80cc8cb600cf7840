/*
 * Sets up the client's telemetry manager and lets a remote config document decide where most
 * events go. Start attaches metadata callbacks and PlayerPrefs verbosity bars, sends AppLaunch
 * through built-in pipeline endpoints, then clears the endpoints, turns caching on and queues
 * heartbeat and launch-time events. Each Update runs CheckForConfig before ticking the manager.
 * CheckForConfig waits for the ConfigManager to be enabled, fetches a telemetry settings document,
 * adds the endpoints and verbosity overrides it lists, then stops caching and flushes what was
 * held. Static helpers turn SystemInfo strings into short metadata values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.Helpers.Settings;
using SharedLogicUtils.Settings.Models;
using UnityEngine;
using LANNOLIX.Build;
using LANNOLIX.Telemetry;

public class TelemetryComponent : MonoBehaviour
{
    /// <summary>
    /// Created in Start, so it is null until Start has run; Update uses it without a null check.
    /// </summary>
    public TelemetryManager manager { get; private set; }
    /// <summary>
    /// CheckForConfig moves through two phases: this flag stays set until the ConfigManager is
    /// found enabled, then the next flag stays set until the document task completes; once both are
    /// false the config step never runs again.
    /// </summary>
    private bool waitingForConfigServiceToStart = true;
    private bool waitingForConfigDocToReturn = false;
    /// <summary>
    /// Pending fetch started in the first phase; set back to null once its result has been applied.
    /// </summary>
    private Task<ConfigDocument> configDocTask;
    /// <summary>
    /// True only when the active server environment name is exactly "studio-prod"; it chooses the
    /// endpoint prefix and which settings document is requested.
    /// </summary>
    private bool weAreInProd;

	

    void Start()
    {
        TelemetryManager.ManagerOwner = "Client";
        weAreInProd = GameVersionInfo.instance.activeServerEnv.envName == "studio-prod";
        // A void endpoint is the only one given at construction; the pipeline endpoints are added
        // further down.
        IEndpoint endpointToUse = new Endpoint_Void();
        // Display version and change version joined by a dot, e.g. "1.4" and "213" give "1.4.213";
        // the same string is passed to the launch-time event.
        string version = GameVersionInfo.instance.appDisplayVersion + "." + GameVersionInfo.instance.appChangeVersion;
		manager = new TelemetryManager(app_version: version, logger: new TelemetryManager.Logger(UnityEngine.Debug.Log), endpoint: endpointToUse);

		// Set up metadata
		manager.MetadataCallbacks["product_id"] = () => "rainier";
        manager.MetadataCallbacks["sku_id"] = () => Application.identifier;
        manager.MetadataCallbacks["source"] = () => TelemetryManager.ManagerOwner;
        manager.MetadataCallbacks["device_id"] = () => SystemInfo.deviceUniqueIdentifier;
        // Each entry stores a delegate, not a value; os_platform yields the first word of
        // SystemInfo.operatingSystem.
        manager.MetadataCallbacks["os_platform"] = SanitizeOperatingSystemPlatform;
        manager.MetadataCallbacks["device_type"] = () => SanitizeDeviceType(SystemInfo.deviceType);
        manager.MetadataCallbacks["device_manufacturer"] = () => SanitizeDeviceManufacturer(SystemInfo.deviceModel);
        manager.MetadataCallbacks["device_model"] = () => SystemInfo.deviceModel;
        manager.MetadataCallbacks["locale"] = () => System.Globalization.CultureInfo.CurrentCulture;
        manager.MetadataCallbacks["environment"] = () => GameVersionInfo.instance.activeServerEnv.envName;
        manager.MetadataCallbacks["ClientOrServer"] = () => "Client";
        
        // Verbosity bars come from PlayerPrefs, defaulting to 1 for events and 0 for logs; the
        // stored integer is cast straight to Verbosity with no range check.
        int telemetryEventVerbosity = PlayerPrefs.GetInt("TELEMETRY_EVENT_VERBOSITY", 1);
        manager.EventVerbosityBar = (Verbosity)telemetryEventVerbosity;
        int telemetryLogVerbosity = PlayerPrefs.GetInt("TELEMETRY_LOG_VERBOSITY", 0);
        manager.LoggingVerbosityBar = (Verbosity)telemetryLogVerbosity;

		//Zero endpoints during initialization to make sure we don't have any stray events out in the field
		manager.ClearEndpoints();
        // Prod sends to bucket "rainier" with no prefix; other environments use prefix "dev." on
        // the same bucket and also get a second endpoint to "rainier-test" with an empty prefix,
        // the same pair GetEndpointsFromConfigDoc falls back to.
        string telemetryPrefix;
        string telemetryBucket;
        if (weAreInProd)
        {
            telemetryPrefix = "";
            telemetryBucket = "rainier";
        }
        else
        {
            telemetryPrefix = "dev.";
            telemetryBucket = "rainier";
        }
        IEndpoint prodEndpoint = new Endpoint_ProdPipeline(telemetryPrefix, telemetryBucket);
		manager.AddEndpoint(prodEndpoint);

		if (!weAreInProd)
        {
            IEndpoint testEndpoint = new Endpoint_ProdPipeline(string.Empty, "rainier-test");
            manager.AddEndpoint(testEndpoint);
        }

        //The first event is always going to be AppLaunch, so we want to always fire and force-delivery it
		AppLaunchEvent appLaunchEvent = new AppLaunchEvent();
		appLaunchEvent.Data["TelemetryVerbosity"] = manager.EventVerbosityBar;
		// Sent while the built-in endpoints are still attached and before caching is turned on, so
		// AppLaunch does not wait for the config document.
		manager.Send(appLaunchEvent);

        // From here events are cached until CheckForConfig sets CacheEvents back to false and
        // calls FlushCachedEvents.
        manager.CacheEvents = true;

		//Clear the endpoints again
		manager.ClearEndpoints();

		// Queued while caching is on and no endpoints are attached.
		PerformanceHeartbeatEvent performanceHeartbeatEvent = new PerformanceHeartbeatEvent(heartbeatDurationSeconds: 30);
		manager.AddToQueue(performanceHeartbeatEvent);

        AppLaunchTimeEvent appLaunchTimeEvent = new AppLaunchTimeEvent(version);
        manager.AddToQueue(appLaunchTimeEvent);
	}

    
	public void Update()
	{
        // Runs before manager.Update, so endpoints and a flush from a fetch that just completed
        // are applied ahead of this frame's manager update.
        CheckForConfig();
		manager.Update();
	}

    private void CheckForConfig()
    {
        if (waitingForConfigServiceToStart)
        {
            //Have to wait until the Config Service starts.
            if (ManagerSingleton<ConfigManager>.instance != null && ManagerSingleton<ConfigManager>.instance.enabled)
            {
                // The fetch is started only once; flipping the flags makes later frames poll the
                // task instead.
                configDocTask = GetTelemetryConfigDoc();
                waitingForConfigServiceToStart = false;
                waitingForConfigDocToReturn = true;
            }
        }
        else if (waitingForConfigDocToReturn)
        {
            if (configDocTask.IsCompleted)
            {
                // A faulted or cancelled task is treated like a missing document: no endpoints or
                // overrides are added, but caching is still turned off and the flush still runs.
                ConfigDocument configDoc = configDocTask.Status == TaskStatus.RanToCompletion ? configDocTask.Result : null;
                IDictionary<string, string> endpoints = configDoc != null ? GetEndpointsFromConfigDoc(configDoc) : new Dictionary<string, string>();
                foreach (var e in endpoints)
                {
                    // Key is the endpoint prefix and value the bucket, matching the
                    // Endpoint_ProdPipeline(prefix, bucket) calls in Start.
                    manager.AddEndpoint(new Endpoint_ProdPipeline(e.Key, e.Value));
                }

                IDictionary<string, bool> verbosityOverrides = configDoc != null ? GetVerbosityOverrideFromConfigDoc(configDoc) : new Dictionary<string, bool>();
                foreach (var eventName in verbosityOverrides)
                {
                    manager.ConfigVerbosityOverride.Add(eventName.Key, eventName.Value);
                }

                configDocTask = null;
                manager.CacheEvents = false; //Send cached events

                // Runs only after the configured endpoints and overrides have been added.
                manager.FlushCachedEvents();

                waitingForConfigDocToReturn = false;
            }
        }
    }

    /// <summary>
    /// Returns the first listed name that the input starts with, e.g. "Windows 10 (10.0.19045)
    /// 64bit" gives "Windows 10"; input matching none is returned unchanged.
    /// </summary>
    private static string SanitizeOperatingSystem(string osWithVersion)
    {
        string[] validAnswers = new[] {"Android OS", "Mac OS X", "Windows 10", "iOS"};
        foreach (string answer in validAnswers)
        {
            if (osWithVersion.StartsWith(answer))
            {
                return answer;
            }
        }

        return osWithVersion;
    }

    /// <summary>
    /// Rewrites the parenthesised fourth word of a five-word "Windows 10 ..." string with the
    /// four-part Environment.OSVersion.Version; with version 10.0.19045.0 it becomes
    /// "(10.0.19045.0)". Any other string is returned as reported.
    /// </summary>
    public static string GetOperatingSystem()
    {
        string fullOs = SystemInfo.operatingSystem;

        string[] words = fullOs.Split(' ');
        bool needToReplaceOsVersion =
            words.Length == 5 &&
            "Windows" == words[0] &&
            "10" == words[1] &&
            words[3].StartsWith("(") &&
            words[3].EndsWith(")");

        if (needToReplaceOsVersion)
        {
            System.Version sysVersion = Environment.OSVersion.Version;
            words[3] = string.Format("({0}.{1}.{2}.{3})", sysVersion.Major,
                sysVersion.Minor, sysVersion.Build, sysVersion.Revision);
            fullOs = string.Join(" ", words);
        }

        return fullOs;
    }

    /// <summary>
    /// Passed to GetDocumentAsync as its error callback; it only logs.
    /// </summary>
    private void OnErrorFunction(ErrorResponse errorResponse)
    {
        Debug.LogError("[Telemetry] Failed to grab configuration information from ConfigService. No events other than AppLaunch will be sent.");
    }

    private async Task<ConfigDocument> GetTelemetryConfigDoc()
    {
        // Prod reads "telemetry-settings-prod" and other environments read "telemetry-settings",
        // both at version "0.0".
        return await ConfigManager.GetDocumentAsync(weAreInProd ? "telemetry-settings-prod" : "telemetry-settings", "0.0", x => OnErrorFunction(x));
    }

    /// <summary>
    /// Shape of one entry under "endpoints": environment is used as the endpoint prefix and bucket
    /// as its bucket.
    /// </summary>
    private class Endpoint
    {
        public string environment;
        public string bucket;
    }
    
    /// <summary>
    /// shouldFire is an integer flag; any nonzero value becomes true.
    /// </summary>
    private class VerbosityOverride
    {
        public string eventName;
        public int shouldFire;
    }

    private class VerbosityOverrideBox
    {
        public List<VerbosityOverride> events;
    }
    
    private IDictionary<string, string> GetEndpointsFromConfigDoc(ConfigDocument doc)
    {
        // Entries with the same environment overwrite each other, so the last one wins. Without an
        // "endpoints" key, non-prod gets the same two defaults as Start and prod gets none.
        bool foundEndpoints = doc.TryGetValue("endpoints", out List<Endpoint> endpoints);
        IDictionary<string, string> endpointDictionary = new Dictionary<string, string>();
        if (foundEndpoints)
        {
            foreach (Endpoint endpoint in endpoints)
            {
                endpointDictionary[endpoint.environment] = endpoint.bucket;
            }
        }
        else if (!weAreInProd)
        {
            //We don't have endpoints from config, so take the defaults
            endpointDictionary.Add(string.Empty, "rainier-test");
            endpointDictionary.Add("dev.", "rainier");
        }

        return endpointDictionary;
    }
    
    private IDictionary<string, bool> GetVerbosityOverrideFromConfigDoc(ConfigDocument doc)
    {
        // Uses Dictionary.Add, so a repeated eventName throws ArgumentException.
        bool foundVerbosityOverrides = doc.TryGetValue("verbosity-override", out VerbosityOverrideBox overrides);
        var finalDictionary = new Dictionary<string, bool>();
        if (foundVerbosityOverrides)
        {
            foreach (VerbosityOverride overr in overrides.events)
            {
                finalDictionary.Add(overr.eventName, overr.shouldFire != 0);
            }
        }

        return finalDictionary;
    }
    
    /// <summary>
    /// Keeps the text before the first hyphen or space, e.g. "Abc-X1 Pro" gives "Abc"; a string
    /// with neither separator is returned whole.
    /// </summary>
    private static string SanitizeDeviceManufacturer(string systemInfoManufacturer)
    {
        string[] words = systemInfoManufacturer.Split(new[] {'-', ' '});
        return words[0];
    }

    /// <summary>
    /// Maps the three named Unity DeviceType values to their names; any other value gives
    /// "Unknown".
    /// </summary>
    public static string SanitizeDeviceType(DeviceType type)
    {
        switch (type)
        {
            case DeviceType.Console:
                return "Console";
            case DeviceType.Desktop:
                return "Desktop";
            case DeviceType.Handheld:
                return "Handheld";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// First space-separated word of the OS string, e.g. "Mac OS X 13.0" gives "Mac".
    /// </summary>
    public static string SanitizeOperatingSystemPlatform()
    {
        return SystemInfo.operatingSystem.Split(new[] {' '})[0];
    }
}
