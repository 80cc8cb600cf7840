/*
 * Connects the game client to its backend. Once login data is ready, Initialize picks an SDK Stage
 * from the active server environment and ConnectClient builds a ClientHandler. ConnectClient then
 * concedes any match the server still reports as active, and only after that initializes the match
 * and profile controllers. SDK callbacks (OnConnect, OnNetworkChange, OnGlobalMessage) and
 * token-refresh listeners feed connection state back in, mostly by queuing UI work on
 * UnityMainThreadDispatcher, such as the poor-connection indicator and restart prompts.
 * SwitchOffline moves the same client between online and offline matches, using feature flags read
 * from config. Connection failures are recorded as queued New Relic events under one event name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Platform.Sdk;
using Platform.Sdk.Models.WebSocket;

using RainierClientSDK;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.Matchmaking;
using _Rainier.Scripts.Utils;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.Config;
using LANNOLIX.Build;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;

using LANNOLIX.NetworkSystem;
using LANNOLIX.NewRelic;
using LANNOLIX.PTCS;
using RainierClientSDK.Inventory.Models;
using LANNOLIX.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkManager : ManagerSingleton<NetworkManager>
{
    /// <summary>
    /// Manager types listed as dependencies of this singleton. Initialize reads LoginManager and
    /// NewRelicManager directly.
    /// </summary>
    public override List<Type> Dependencies =>
        new List<Type>() {typeof(DebugManager), typeof(NewRelicManager), typeof(LoginManager)};

    /// <summary>
    /// Cached result of InstallID. It is filled on first read and reset to null by CleanUp.
    /// </summary>
    private static string _installID;

    public static string InstallID
    {
        get
        {
            // Resolution order on first read: the login id_token; then a fresh GUID unless
            // PREFS_RANDOM_USER is stored as 0 or below; then the PREFS_OVERRIDE_USER string; then
            // the device identifier. Example: with no token and no prefs saved, GetInt returns its
            // default of 1, so a new GUID is generated and kept until CleanUp clears the cache.
            if (!string.IsNullOrEmpty(_installID))
            {
                return _installID;
            }

            // We have saved token 
            if (LoginManager.instance != null &&
                LoginManager.instance.loginData != null &&
                !string.IsNullOrEmpty(LoginManager.instance.loginData.TokenData.id_token))
            {
                _installID = LoginManager.instance.loginData.TokenData.id_token;
            }
            // Let's just fall back
            else if (PlayerPrefs.GetInt(PREFS_RANDOM_USER, 1) > 0)
            {
                _installID = Guid.NewGuid().ToString();
            }
            else
            {
                var mockID = PlayerPrefs.GetString(PREFS_OVERRIDE_USER, "");
                if (!String.IsNullOrEmpty(mockID))
                {
                    _installID = mockID;
                }
                else
                {
                    _installID = GameVersionInfo.instance.GetDeviceIdentifier();
                }
            }

            return _installID;
        }
    }

    /// <summary>
    /// Latched: only the first successful OnConnect sets it to true, and nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool isConnected { get; private set; }

    public ClientHandler client { get; private set; }

    /// <summary>
    /// True while matches run offline. It is changed only by SwitchOffline.
    /// </summary>
    public bool offline { get; private set; }

    /// <summary>
    /// Note: this is only true as reported by the SDK as a boolean.  This should NOT be relied
    /// on as accurate.  Better would be to do a specific timeout call to be sure.
    /// </summary>
    public bool debugClient
    {
        get
        {
            // If the client is set to MockClient, it's definitely a debug / dev client
            if(client.MockClient != null)
            {
                return true;
            }
            // If the PlatformClient is active, it's a real client.
            // This can run against the client env, so we can't assume that
            // if it's not mock it's always real.
            if(client.PlatformClient != null && client.PlatformClient.IsConnected)
            {
                var barf = client.PlatformClient.StudioAccessToken?.Flags?.Roles;

                // A connected client whose token has no role list falls through to false.
                if(barf != null)
                {
                    return barf.Contains(SessionFlag.DEVELOPER) ||
                           barf.Contains(SessionFlag.TEST) ||
                           barf.Contains(SessionFlag.ARTIST);
                }
            }

            // If we're not connected, default to false as this dev-only cheat set should be hidden.
            return false;
        }
    }

    protected override IEnumerator Initialize()
    {
        // Waits one frame at a time until login data exists. Unless login was skipped, it also
        // waits until the token refresh timer exists, because the listeners below are attached to
        // that timer.
        while (LoginManager.instance.loginData == null ||
               (LANNOLIX.PTCS.NetworkRefreshTimer.instance == null && !LoginManager.instance.skip))
        {
            yield return null;
        }

        // Have the friends service subscribe to refresh token event in the Unity project token refresh timer.
        if (!LoginManager.instance.skip)
        {
            // Each successful refresh passes the new access token to both the SDK client and the
            // friends helper. A refresh failure restarts the whole project.
            LANNOLIX.PTCS.NetworkRefreshTimer.instance.RefreshTokenSuccess
                ?.AddListener(RefreshAccessToken);

            LANNOLIX.PTCS.NetworkRefreshTimer.instance.RefreshTokenSuccess
                ?.AddListener(RefreshFriendsToken);

            LANNOLIX.PTCS.NetworkRefreshTimer.instance.RefreshTokenFailure
                ?.AddListener((GameManager.instance.RestartProject));
        }

        // Shows the login screen name when there is one. Otherwise it shows InstallID, which
        // resolves and caches the ID if it has not been read yet.
        GameManager.instance.startupScreenText.SetVersionTextWithUser((LoginManager.instance.loginData != null &&
                       LoginManager.instance.loginData.UserData.screen_name != null
                           ? LoginManager.instance.loginData.UserData.screen_name
                           : InstallID));

        // Writes the stage field that ConnectClient passes to client.Setup, so this call must come
        // before ConnectClient.
        SetupClientSDK(GameVersionInfo.instance.activeServerEnv, out stage);

        yield return ConnectClient();
        
        // Sends the queued New Relic events, including any failure events that ConnectClient or
        // OnConnect just queued.
        yield return ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();

        ServerVersionInfo.RefreshServerVersionInfo();

        // Subscribed only after the connection attempt. CleanUp removes this handler.
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
    }

    private string lastLoadedSceneName;

    /// <summary>
    /// Records the scene name for OnGlobalMessage. When a restart was deferred, the prompt appears
    /// as soon as the main menu finishes loading.
    /// </summary>
    private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        lastLoadedSceneName = scene.name;
        if (restartForUpdate && scene.isLoaded && SceneIsMainMenu(scene.name))
        {
            DisplayRestartMessage();
        }
    }

    private bool SceneIsMainMenu(string sceneName)
    {
        return sceneName == GameManager.GetFallbackMainMenuSceneName();
    }

    internal void SetEnv(ServerEnv newServerEnv)
    {
        GameVersionInfo.instance.SetActiveEnv(newServerEnv);
        GameManager.instance.RestartProject();
    }

    private void ModifyRestAddr(string restAddr)
    {
        PlayerPrefs.SetString("restAddr", restAddr);
    }

    private void ModifyWSAddr(string wsAddr)
    {
        PlayerPrefs.SetString("wsAddr", wsAddr);
    }

    private const int DIRECT_MATCH_TIMEOUT_MS = 300000;
    /// <summary>
    /// Set on the first Online status, so PoorConnection only shows the indicator once a connection
    /// has existed.
    /// </summary>
    private bool wsHasConnected = false;
    /// <summary>
    /// Set by CleanUp before it disconnects, so the OfflineUnexpected status that follows does not
    /// start the reconnect check.
    /// </summary>
    private bool manualDisconnect = false;
    private const             string PREFS_USE_MOCK_FOR_MATCHES = "prefs-use-mock-for-matches";
    public const        string PREFS_RANDOM_USER = "prefs-random-user";
    public const        string PREFS_OVERRIDE_USER = "prefs-override-user";
    private const             string NRE_FAILED_INITIALIZATION = "FailedNetworkInit";
    private const             string NRE_FIELD_NAME = "message";
    
    [SerializeField]
    private BattleOutro outroPrefab;
    /// <summary>
    /// RETRY_DELAY is the number of seconds between active-match checks. RETRY_ATTEMPTS is the
    /// total number of checks, counting the first one.
    /// </summary>
    const         int    RETRY_DELAY = 2;
    const         int    RETRY_ATTEMPTS = 3;

    private const    string GlobalMessageTypeReconnectRequest = "ReconnectRequest";

    /// <summary>
    /// Set when a ReconnectRequest arrives outside the main menu. SceneManagerOnSceneLoaded shows
    /// the prompt when the main menu next loads.
    /// </summary>
    private bool restartForUpdate;

    public override void CleanUp()
    {
        base.CleanUp();
        // Must be set before Disconnect so that OnNetworkChange ignores the resulting
        // unexpected-offline status.
        manualDisconnect = true;
        client.Disconnect();
        // Clearing the cache makes the next InstallID read resolve again from the current login
        // data and prefs.
        _installID = null;
        SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void OnServiceError(ErrorResponse response)
    {
    }

    const string ENV_CLIENT = "studio-client";
    const string ENV_SANDBOX = "studio-sandbox";
    const string ENV_DEV = "studio-dev";
    const string ENV_INTEGRATION = "studio-int";
    const string ENV_OPS = "studio-ops";
    const string ENV_IDE = "IDE";
    const string ENV_PREPROD = "studio-preprod";
    const string ENV_LOCAL = "LOCAL";
    const string ENV_DEVICEFARM_OPS = "devicefarm-studio-ops";
    const string ENV_DEVICEFARM_INT = "devicefarm-studio-int";
    const string ENV_DEVICEFARM_CLIENT = "devicefarm-studio-client";
    const string ENV_DEVICEFARM_TEST = "devicefarm-studio-test";
    const string ENV_DEMO = "studio-demo";
    const string ENV_PROD = "studio-prod";
    const string ENV_QA = "studio-qa";
    const string ENV_TEST = "studio-test";
    const string ENV_STABLE = "studio-stable";

    private Stage      stage;
    private string     region;
    private const string FeatureFlagId = "feature-flags_0.0";
    private const string FeatureFlagKey = "featureMap";

    private static void SetupClientSDK(ServerEnv serverEnv, out Stage currentStage)
    {
        // Maps envName to an SDK stage. Named environments use Stages constants, and the four
        // device-farm names build a FixedDomainStage from apiPath. Any other name gets an ApiStage
        // when apiPath is non-empty and leaves the stage null otherwise. Example: "studio-prod"
        // gives Stages.PROD, while an unlisted name with apiPath set gives new ApiStage(apiPath).
        Stage targetStage = null;
        switch (serverEnv.envName)
        {
            case ENV_DEMO:
                targetStage = Stages.DEMO;
                break;
            case ENV_CLIENT:
                targetStage = Stages.CLIENT;
                break;
            case ENV_SANDBOX:
                targetStage = Stages.SANDBOX;
                break;
            case ENV_LOCAL:
                targetStage = Stages.LOCAL;
                break;
            case ENV_DEV:
                targetStage = Stages.DEV;
                break;
            case ENV_INTEGRATION:
                targetStage = Stages.INTEGRATION;
                break;
            case ENV_IDE:
                targetStage = Stages.IDE;
                break;
            case ENV_PREPROD:
                targetStage = Stages.PREPROD;
                break;
            case ENV_OPS:
                targetStage = Stages.OPS;
                break;
            case ENV_PROD:
                targetStage = Stages.PROD;
                break;
            case ENV_TEST:
                targetStage = Stages.TEST;
                break;
            case ENV_STABLE:
                targetStage = Stages.STABLE;
                break;
            case ENV_DEVICEFARM_OPS:
            {
                targetStage = new FixedDomainStage(serverEnv.apiPath);
                break;
            }
            case ENV_DEVICEFARM_INT:
            {
                targetStage = new FixedDomainStage(serverEnv.apiPath);
                break;
            }
            case ENV_DEVICEFARM_CLIENT:
            {
                targetStage = new FixedDomainStage(serverEnv.apiPath);
                break;
            }
            case ENV_DEVICEFARM_TEST:
            {
                targetStage = new FixedDomainStage(serverEnv.apiPath);
                break;
            }
            default:
            {
                if (!string.IsNullOrEmpty(serverEnv.apiPath))
                {
                    targetStage = new ApiStage(serverEnv.apiPath);
                }
                break;
            }
        }

        currentStage = targetStage;
    }

    public IEnumerator ConnectClient()
    {
        ErrorResponse error = new ErrorResponse();

        // Every call replaces any previous ClientHandler with a new one.
        client = new ClientHandler();

        // A flag counts as on when its stored int is above 0. Disk import, export, load and save
        // default to off (0), service load and save default to on (1), and cards and items are
        // always loaded from the service.
        var inventoryConfig = new InventoryConfig()
        {
            deckAutoImport = PlayerPrefs.GetInt("prefs-deck-auto-import-deck", 0) > 0,
            deckAutoExport = PlayerPrefs.GetInt("prefs-deck-auto-export-deck", 0) > 0,
            deckAutoLoadFromDisk = PlayerPrefs.GetInt("prefs-deck-auto-load-from-disk", 0) > 0,
            deckAutoSaveToDisk = PlayerPrefs.GetInt("prefs-deck-auto-save-to-disk", 0) > 0,
            deckAutoLoadFromService = PlayerPrefs.GetInt("prefs-deck-auto-load-from-service", 1) > 0,
            deckAutoSaveToService = PlayerPrefs.GetInt("prefs-deck-auto-save-to-service", 1) > 0,
            outfitAutoLoadFromDisk = PlayerPrefs.GetInt("prefs-outfit-auto-load-from-disk", 0) > 0,
            outfitAutoSaveToDisk = PlayerPrefs.GetInt("prefs-outfit-auto-save-to-disk", 0) > 0,
            outfitAutoLoadFromService = PlayerPrefs.GetInt("prefs-outfit-auto-load-from-service", 1) > 0,
            outfitAutoSaveToService = PlayerPrefs.GetInt("prefs-outfit-auto-save-to-service", 1) > 0,
            cardsAutoLoadFromService = true,
            itemsAutoLoadFromService = true
        };

        // Defaults to 0, so real matches are used unless this pref is stored above 0.
        bool useMockMatches = PlayerPrefs.GetInt(PREFS_USE_MOCK_FOR_MATCHES, 0) > 0;

        var deviceId = GameVersionInfo.instance.GetDeviceIdentifier();
        deviceId = "";

        var logger = new SharedLogicUtils.source.Logging.Implementations.NullLogger();

        // Setup returns a Task, which the loop below polls once per frame. The timer settings
        // start with DIRECT_MATCH_TIMEOUT_MS (300000 ms, five minutes), and SwitchOffline passes
        // identical settings.
        var task = client.Setup
        (useMockMatches, InstallID,
            LoginManager.instance.loginData.TokenData.access_token,
            OnConnect, OnNetworkChange, RainierSdkLog, new ClientMessageHandler(OnGlobalMessage),
            default(ClientSetupContext), stage, region,
            Application.persistentDataPath, inventoryConfig, deviceId,
            LocalizationManager.Instance.GetSubstitutionLanguage("web_endpoint"),
            LoginManager.instance.loginData.playerID, Application.identifier,
            GameVersionInfo.instance.GetDeviceIdentifier(),
            TelemetryComponent.SanitizeDeviceType(SystemInfo.deviceType),
            TelemetryComponent.SanitizeOperatingSystemPlatform(),
            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.sessionId.ToString(),
            new MatchMakerTimerSettings(DIRECT_MATCH_TIMEOUT_MS, 3000, 10000, 100),
            logger,
            new _Rainier.Scripts.Utils.RainierClientPlatformUnityLogger(),
            (response) =>
            {
                hasError = true;
                return;
            });

        InventoryStatus currentInventoryStatus = InventoryStatus.Unknown;
        ClientHandler.ClientStatus clientStatus = ClientHandler.ClientStatus.Unknown;
        // Tracks status changes only until Ready is seen; after that client.status is no longer
        // read. A status value the switch does not list throws ArgumentOutOfRangeException out of
        // this coroutine.
        while (!task.IsCompleted)
        {
            if (clientStatus != ClientHandler.ClientStatus.Ready && clientStatus != client.status)
            {
                clientStatus = client.status;
                switch (clientStatus)
                {
                    case ClientHandler.ClientStatus.Unknown:
                        break;
                    case ClientHandler.ClientStatus.Initial:
                        break;
                    case ClientHandler.ClientStatus.Connecting:
                        break;
                    case ClientHandler.ClientStatus.Loading:
                        break;
                    case ClientHandler.ClientStatus.Retrying:
                        break;
                    case ClientHandler.ClientStatus.Ready:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (InventoryService.status != currentInventoryStatus)
            {
                currentInventoryStatus = InventoryService.status;
            }
            yield return null;
        }

        // On a faulted setup, one New Relic event is queued per inner exception. A service error
        // is written as "StatusCode: Message" (for example "503: text"), and any other exception
        // as its full text. The coroutine then ends without the active-match check or controller
        // initialization.
        if (task.IsFaulted)
        {
            hasError = true;
            foreach (var inner in task.Exception.InnerExceptions)
            {
                if (inner is ServiceErrorException innerServiceError)
                {
                    NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME,
                        $"{innerServiceError.StatusCode}: {innerServiceError.Message}"));
                }
                else
                {
                    NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME,
                        $"{inner}"));
                }
            }

            yield break;
        }

        // Waits for the whole active-match check, retries included, before the match and profile
        // controllers start.
        yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(CheckForActiveMatch(0));

        NetworkMatchController.Initialize();
        NetworkProfile.Initilize();
    }

    private void OnGlobalMessage(Platform.Sdk.Client client, GlobalMessage message)
    {
        // Only ReconnectRequest messages act; every other message type is ignored.
        if (message.messageType != GlobalMessageTypeReconnectRequest)
        {
            return;
        }

        // In the main menu the prompt shows now. Elsewhere it waits, through restartForUpdate, for
        // the next main menu load.
        if (SceneIsMainMenu(lastLoadedSceneName))
        {
            DisplayRestartMessage();
        }
        else
        {
            restartForUpdate = true;
        }
    }

    

    private void DisplayRestartMessage()
    {
        // Queued on the dispatcher. When the action runs, it posts to "message/restartMessage"
        // with localized title, body and button text, but only if RainierManager and
        // LocalizationManager exist at that moment; otherwise the prompt is dropped.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            if (ManagerSingleton<RainierManager>.instance &&
                LocalizationManager.Instance) 
                // For some reason we postpone the message box till lower level managers e.g. GameManager have null reference
            {
                var title = LocalizationManager.Instance.GetString("global_notice");
                var msg = LocalizationManager.Instance.GetString("global_reset_required");
                var okBtn = LocalizationManager.Instance.GetString("global_ok");
                ManagerSingleton<GameManager>.instance.simpleMessageBus.Call("message/restartMessage",
                    new _Rainier.Scripts.Managers.StartUp.SimpleMessageContext(title, msg, okBtn));
            }
        });
    }

    private IEnumerator CheckForActiveMatch(int attempt)
    {
        var activeMatchIDTask = RainierClientSDK.source.EndGameStats.EndGameStats.GetActiveMatchIDAsync();

        while (!activeMatchIDTask.IsCompleted)
        {
            yield return null;
        }

        // An active match ID is handled like a faulted lookup: both cause a retry, but only a
        // known match ID is conceded.
        bool errored = false;
        var currentMatchID = "";

        if (activeMatchIDTask.IsFaulted)
        {
            errored = true;
        }
        else if (!string.IsNullOrEmpty(activeMatchIDTask.Result))
        {
            errored = true;
            currentMatchID = activeMatchIDTask.Result;
        }

        if (errored)
        {
            // Trace from the initial call with 0: 0 becomes 1 and retries, 1 becomes 2 and
            // retries, 2 becomes 3 and stops. That makes at most three lookups and two forced
            // concedes. A match still active at the third lookup is left as is.
            if (++attempt < RETRY_ATTEMPTS)
            {
                if(!string.IsNullOrEmpty(currentMatchID))
                {
                    RainierClientSDK.MatchUserOperations.SendForcedConcede(currentMatchID);
                }

                // Each retry starts as a nested coroutine after RETRY_DELAY seconds. The caller
                // waits on the whole chain.
                yield return new WaitForSeconds(RETRY_DELAY);

                yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(CheckForActiveMatch(attempt));
            }
        }
    }

    private void RefreshAccessToken(String access_token)
    {
        // Passes the refreshed token to the SDK client. A failure response only sets hasError.
        client.RefreshAccessToken(access_token, (response) =>
        {
            hasError = true;
            return;
        });
    }

    private void RefreshFriendsToken(String access_token)
    {
        // Skips silently when the friends helper does not exist yet.
        if (Friend.helper == null)
        {
            return;
        }

        Friend.helper.SetAuthToken(access_token);
    }

    private void RainierSdkLog(String log)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
        });
    }

    private void OnConnect(bool DidConnect, string errorMessage)
    {
        // isConnected only moves from false to true, so a later failed report leaves it true.
        if (!isConnected)
        {
            isConnected = DidConnect;
        }

        // A failed connect with an empty message sets no flag and queues no event. Otherwise the
        // event names the active environment and quotes the SDK's message.
        if (!DidConnect && !string.IsNullOrEmpty(errorMessage))
        {
            hasError = true;
            var message = "Failed connect to '" + GameVersionInfo.instance.activeServerEnv.envName + "' because: '" +
                          errorMessage + "'";

            NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME, message));

        }
    }

    private const int RECONNECT_ATTEMPT_DURATION = 5000;
    /// <summary>
    /// Called from Platform.Sdk.NetworkManager.  Called whenever network state changes from what was previously
    /// reported.  Can send out multiple times for poor network/reconnection attempts.
    /// </summary>
    /// <param name="status"></param>
    private void OnNetworkChange(NetworkStatus status)
    {
        // Every status is ignored while the dispatcher or RainierManager is missing.
        if (!UnityMainThreadDispatcher.Exists() ||
            !ManagerSingleton<RainierManager>.instance)
        {
            return;
        }

        switch (status)
        {
            case NetworkStatus.Online:
            {
                wsHasConnected = true;
                // Indicator changes run later on the dispatcher, so each queued action checks
                // RainierManager again before touching it.
                UnityMainThreadDispatcher.Instance().Enqueue(
                    () =>
                    {
                        if (ManagerSingleton<RainierManager>.instance)
                        {
                            ManagerSingleton<RainierManager>.instance.poorConnection.enabled = false;
                        }
                    });
                break;
            }
            case NetworkStatus.PoorConnection:
            {
                // Poor-connection reports before the first Online status are ignored.
                if (wsHasConnected)
                {
                    UnityMainThreadDispatcher.Instance().Enqueue(
                        () =>
                        {
                            if (ManagerSingleton<RainierManager>.instance)
                            {
                                ManagerSingleton<RainierManager>.instance.poorConnection.enabled = true;
                            }
                        });
                }
                break;
            }
            case NetworkStatus.OfflineExpected:
            {
                // Shows the restart prompt only once this manager has finished initializing.
                if (ManagerSingleton<NetworkManager>.instance.isInitialized)
                {
                    DisplayRestartMessage();
                }

                break;
            }
            case NetworkStatus.OfflineUnexpected:
            {
                // No reconnect check runs when LoginManager is missing, no last player value is
                // stored, or CleanUp set manualDisconnect.
                if (!ManagerSingleton<LoginManager>.instance ||
                    string.IsNullOrEmpty(ManagerSingleton<LoginManager>.instance.currentLastPlayerValue) ||
                    manualDisconnect)
                {
                    return;
                }

                WaitToSeeIfReconnect();
                break;
            }
        }
    }

    /// <summary>
    /// Fire-and-forget: waits RECONNECT_ATTEMPT_DURATION (5000 ms), then checks on the dispatcher
    /// whether the platform client is connected again. If it is not, it shows the logout notice,
    /// whose callback restarts the project. Each OfflineUnexpected status starts its own
    /// independent wait.
    /// </summary>
    private async void WaitToSeeIfReconnect()
    {
        await Task.Delay(RECONNECT_ATTEMPT_DURATION);

        UnityMainThreadDispatcher.Instance().Enqueue(
            () =>
            {
                if(client != null && client.PlatformClient != null && client.PlatformClient.IsConnected)
                {
                    // Client is reconnected, duck out
                    return;
                }

                // Note: we used to logout here and go back to login, but there were some cases we
                // were not stopping network manager connections, so it wasn't really working out.
                // Now we just restart the game, which should effectively accomplish the same premise.
                if (ManagerSingleton<RainierManager>.instance)
                {
                    ManagerSingleton<RainierManager>.instance.DisplayMessage("global_notice", "app_logout_otherdevice",
                        () => { ManagerSingleton<GameManager>.instance.RestartProject(); });
                }
            }
        );
    }

    private IEnumerator OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            //only relevant for resuming a paused application
            yield break;
        }

        // Nothing to reconnect before ConnectClient has built a client with a platform client, or
        // while it is still connected.
        if (client == null ||
            client.PlatformClient == null)
        {
            yield break;
        }

        if (client.PlatformClient.IsConnected)
        {
            yield break;
        }

        // Reconnects on resume. Success does nothing further; an error shows the connection-lost
        // notice, whose callback restarts the project.
        yield return LannoLixUtils.AsIEnumerator(client.PlatformClient.ConnectAsync(
            (Client sdk) => { },
            (Client sdk, Platform.Sdk.Models.ErrorResponse error) =>
            {
                ManagerSingleton<RainierManager>.instance.DisplayMessage("global_notice", "app_error_connectrion_lost",
                    () => { ManagerSingleton<GameManager>.instance.RestartProject(); });
            }
        ));
    }

    public void ToggleOfflineMatches(bool state)
    {
        // Runs SwitchOffline as a coroutine owned by this manager.
        StartCoroutine(SwitchOffline(state));
    }

    /// <summary>
    /// Builds the flag map for offline mode. It keeps only flag names that
    /// OfflineAdapter.FeatureFlags knows and re-keys each one by that name's int ID. A null loader
    /// or a null or empty result gives an empty map.
    /// </summary>
    public static async Task<Dictionary<int, bool>> GetFeatureFlagsAsync(IConfigLoader featureFlagConfigLoader)
    {
        if (featureFlagConfigLoader == null)
        {
            return new Dictionary<int, bool>();
        }

        var featureFlagData =
            await featureFlagConfigLoader.GetValueAsync
                <Dictionary<string, Dictionary<string, bool>>>(FeatureFlagId, FeatureFlagKey);

        if (featureFlagData.IsNullOrEmpty())
        {
            return new Dictionary<int, bool>();
        }

        // A non-empty result without a FeatureFlagKey entry throws KeyNotFoundException here.
        var featureMap = featureFlagData[FeatureFlagKey];
        var offlineFeatureFlags = new Dictionary<int, bool>();

        // Example: featureMap {"a": true, "b": false}, where only "a" is in
        // OfflineAdapter.FeatureFlags with ID 3, yields {3: true}.
        foreach (var featureFlag in featureMap)
        {
            if (OfflineAdapter.FeatureFlags.ContainsKey(featureFlag.Key))
            {
                offlineFeatureFlags.Add(OfflineAdapter.FeatureFlags[featureFlag.Key], featureFlag.Value);
            }
        }

        return offlineFeatureFlags;
    }
    
    public IEnumerator SwitchOffline(bool useOffline)
    {
        // Asking for the current mode does nothing. offline is updated before the first yield, so
        // a repeat request made during the switch also returns here.
        if (offline == useOffline)
        {
            yield break;
        }

        offline = useOffline;

        // The match controller is cleared here and re-initialized at the end, except when the
        // switch task faults.
        NetworkMatchController.Clear();
        IConfigLoader configLoader = ManagerSingleton<ConfigManager>.instance.GetConfigLoader(FeatureFlagId);
        var getFeatureFlagsTask = GetFeatureFlagsAsync(configLoader);
        yield return LannoLixUtils.AsIEnumerator(getFeatureFlagsTask);
        // A faulted flag load falls back to no flags instead of aborting the switch.
        Dictionary<int, bool> offlineFeatureFlags = getFeatureFlagsTask.IsFaulted
            ? new Dictionary<int, bool>()
            : getFeatureFlagsTask.Result;

        var task = client.SwitchOfflineWithFeatures(useOffline,
            new MatchMakerTimerSettings(DIRECT_MATCH_TIMEOUT_MS, 3000, 10000, 100),
            offlineFeatureFlags);
        while (!task.IsCompleted)
        {
            yield return null;
        }

        // Logs the failure the same way ConnectClient does and ends without re-initializing
        // NetworkMatchController. offline keeps the newly requested value.
        if (task.IsFaulted)
        {
            foreach (var inner in task.Exception.InnerExceptions)
            {
                if (inner is ServiceErrorException innerServiceError)
                {
                    NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME,
                        $"{innerServiceError.StatusCode}: {innerServiceError.Message}"));
                }
                else
                {
                    NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME,
                        $"{inner}"));
                }
            }

            yield break;
        }

        // A false result or a lost connection is reported, but the controller is still
        // re-initialized.
        if (!task.Result || !isConnected)
        {
            NewRelicManager.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent(NRE_FAILED_INITIALIZATION).Add(NRE_FIELD_NAME,
                "failed to connect to environment '" + GameVersionInfo.instance.activeServerEnv.envName + "'"));
        }

        NetworkMatchController.Initialize();
    }

    public BattleOutro SpawnBattleOutro()
    {
        // Each call instantiates a new copy of outroPrefab and returns it to the caller.
        var outro = Instantiate(outroPrefab);
        return outro;
    }

    private void SetupDebug()
    {
        bool debugLayoverActive = DebugLayover.instance != null;
    }

    public static HashSet<string> GetRoles()
    {
        // Returns a new set on each call, holding each role's ToString name. It is empty when the
        // manager, client, platform client, token, flags or roles are missing, so callers need no
        // null checks.
        HashSet<string> roles = new HashSet<string>();

        if (NetworkManager.instance != null &&
            NetworkManager.instance.client?.PlatformClient != null &&
            NetworkManager.instance.client.PlatformClient.StudioAccessToken?.Flags?.Roles != null)
        {
            foreach (var role in NetworkManager.instance.client.PlatformClient.StudioAccessToken.Flags.Roles)
            {
                roles.Add(role.ToString());
            }
        }

        return roles;
    }
}
