using System;
using System.Text;
using System.Threading.Tasks;
using Platform.Sdk.Models.GameServer;
using RainierClientSDK;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using LANNOLIX.Build;
using UnityEngine;

/// <summary>
/// Contains static methods & structures for getting, maintaining, and displaying network score server version info.
/// The returned versionInfo is all null if it is not known at time of use
/// </summary>
public static class ServerVersionInfo
{
    /// <summary>
    /// The response from a GameServer's GetServiceInfo call, containing its version info.
    /// </summary>
    private static ServiceInfoResponse versionInfo;
    /// <summary>
    /// Holds the fetch in progress so overlapping refreshes can wait for it.
    /// </summary>
    private static Task serviceInfoGetterTask;

    /// <summary>
    /// Commit hash associated with the current build of the server
    /// </summary>
    public static string commit { get; private set; }
    /// <summary>
    /// Rainier Client SDK version used for the current build of the server
    /// </summary>
    public static string sdkVersion { get; private set; }
    /// <summary>
    /// Source of the matchlogic engine (CI, local, GIT repo, etc.) for the current build of the server
    /// </summary>
    public static string engineSource { get; private set; }
    /// <summary>
    /// Match logic version for the current build of the server
    /// </summary>
    public static string matchLogicVersion { get; private set; }
    /// <summary>
    /// Config Data Date for the current build of the server
    /// </summary>
    public static string configDataDate { get; private set; }

    public static readonly string environmentLabel = "<Environment>: ";
    public static readonly string dateIndicatorConfigId = "date-indicator_0.0";
    public static readonly string dateIndicatorConfigKey = "date";

    /// <summary>
    /// Allows re-refreshing the version information, for use as needed.
    /// </summary>
    public static async Task RefreshServerVersionInfo()
    {
        // An overlapping call waits for the running fetch and then starts another, so each
        // caller's await ends with a fresh result.
        if (serviceInfoGetterTask != null && !serviceInfoGetterTask.IsCompleted)
        {
            Debug.LogWarning("Caller is attempting to RefreshServerVersionInfo while ServerVersionInfo is already in the midst of trying to get that info via GetServiceInfo.");
            await serviceInfoGetterTask;
        }
        serviceInfoGetterTask = GetServiceInfo();
        await serviceInfoGetterTask;
    }

    /// <summary>
    /// Concattenates the relevant service info to a string.
    /// This will not specifically show which values are null in the event that they are.
    /// </summary>
    public static string ConcatServiceInfoToDescription()
    {                
        StringBuilder concats = new StringBuilder();
        concats.Append(Environment.NewLine);

        // Each block has its own try so a failure in one section still lets the later lines be
        // appended.
        try
        {
            concats.Append(environmentLabel).Append(GameVersionInfo.instance.activeServerEnv.envName).Append(Environment.NewLine);
        }
        catch (Exception e)
        {
            LogServiceQueryError(e.Message);
        }

        try
        {
            // If no fetch has finished, versionInfo is null and the first access throws, so this
            // whole block is skipped and none of its lines appear.
            concats.Append("<image>: ").Append((versionInfo.image == null || versionInfo.image == string.Empty) ? "null" : versionInfo.image).Append(Environment.NewLine);
            concats.Append("<commit>: ").Append((versionInfo.commit == null || versionInfo.commit == string.Empty) ? "null" : versionInfo.commit).Append(Environment.NewLine);
            concats.Append("<sdkVersion>: ").Append((versionInfo.sdkVersion == null || versionInfo.sdkVersion == string.Empty) ? "null" : versionInfo.sdkVersion).Append(Environment.NewLine);
            concats.Append("<engineSource>: ").Append((versionInfo.engineSource == null || versionInfo.engineSource == string.Empty) ? "null" : versionInfo.engineSource).Append(Environment.NewLine);
            concats.Append("<Match Logic Version>: ").Append((versionInfo.engineVersion == null || versionInfo.engineVersion == string.Empty) ? "null" : versionInfo.engineVersion).Append(Environment.NewLine);
            concats.Append("<Account Id>: ").Append((RainierClientSDK.ClientHandler.instance == null) ? "null" : RainierClientSDK.ClientHandler.instance.accountID).Append(Environment.NewLine);
            // The FTUE line needs both the manager and its version response, otherwise it prints
            // "null".
            concats.Append("<ftueVersion:> ").Append((ManagerSingleton<FTUEManager>.instance == null || ManagerSingleton<FTUEManager>.instance.FtueVersionResponse == null) ? "null" : string.Format("{0}, checkpoint: {1}", ManagerSingleton<FTUEManager>.instance.ftueVersion, ManagerSingleton<FTUEManager>.instance.checkpoint)).Append(Environment.NewLine);
        }
        catch (Exception e)
        {
            LogServiceQueryError(e.Message);
        }

        try
        {
            concats.Append("<Card data build date>: ").Append((RainierClientSDK.MatchService.cardDataBuildDate == null || RainierClientSDK.MatchService.cardDataBuildDate == string.Empty) ? "null" : RainierClientSDK.MatchService.cardDataBuildDate).Append(Environment.NewLine);            
        }
        catch (Exception e)
        {
            LogServiceQueryError(e.Message);
        }

        // Outside any try, because configDataDate is a plain static string that reads safely even
        // when null.
        concats.Append("<Config data date>: ").Append(string.IsNullOrEmpty(configDataDate) ? "null" : configDataDate).Append(Environment.NewLine);


        return concats.ToString();
    }

    private static void LogServiceQueryError(string message)
    {
    }

    /// <summary>
    /// Returns true if the structure is initialized, false otherwise
    /// </summary>
    public static bool IsAvailable { get => versionInfo != null; }

    /// <summary>
    /// Gets the Service Info asynchronously from the Game Server. Stores info in properties with their own getters. 
    /// </summary>
    private static async Task GetServiceInfo()
    {
        // The awaited call can throw, which leaves the previous versionInfo and properties
        // unchanged.
        versionInfo = await GetServerVersionAsync();
        commit = versionInfo.commit;
        sdkVersion = versionInfo.sdkVersion;
        engineSource = versionInfo.engineSource;
        matchLogicVersion = versionInfo.engineVersion;
        // The config date is fetched last, after the version fields are set, so those fields are
        // ready even while this still waits on the config manager.
        await GetConfigDataDate();
    }

    private static async Task<ServiceInfoResponse> GetServerVersionAsync()
    {
        ServiceInfoResponse response = await ServiceInfo.GetServiceInfo();

        return response;
    }

    private static async Task GetConfigDataDate()
    {
        // Default to null to guarantee we don't use stale data if this config request fails somehow
        configDataDate = null;
        await ConfigManagerReady();
        Task<ConfigDocument> dataDateTask = ConfigManager.GetDocumentAsync(dateIndicatorConfigId, (response) => { });
        await dataDateTask;
        // A faulted request leaves configDataDate null, as reset above.
        if (!dataDateTask.IsFaulted)
        {
            // The date is set only if the document has a keys map that contains "date"; otherwise
            // it stays null.
            if(dataDateTask.Result.keys != null && dataDateTask.Result.keys.ContainsKey(dateIndicatorConfigKey))
            {
                configDataDate = dataDateTask.Result.keys[dateIndicatorConfigKey].contentString;
            }
        }
    }

    /// <summary>
    /// Waits until the Config Manager is instantiated, checking once per second.
    /// </summary>
    private static async Task<ConfigManager> ConfigManagerReady()
    {
        // This loop never times out, so a config manager that is never created keeps the refresh
        // pending forever.
        while ((ManagerSingleton<ConfigManager>.instance == false))
        {
            await Task.Delay(1000);
        }

        return ManagerSingleton<ConfigManager>.instance;
    }
}
