/*
 * Drives startup sign-in: the Initialize coroutine waits for a language choice, fetches a PTCS URL
 * config, starts the web login and then waits for the player profile. A language is chosen by
 * going from SelectLanguage through a confirmation dialog to SelectedLanguage, which fills
 * selectedLanguage and releases the first wait. A successful login returns through LoggedIn, which
 * stores the player and requests profile data; ReceivedProfileData then sets loggedIn, releasing
 * the second wait. The skip flag, set by debug entry points, aborts either wait. Logging out
 * clears stored player state and requests a project restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using LANNOLIX;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Build;
using LANNOLIX.Localization;
using LANNOLIX.PTCS;
using LANNOLIXExtensions;
using UnityEngine;
using LANNOLIX.Rainier.Client3rdParty.Core;
using UnityEngine.Events;
using _Rainier.Scripts.Network;
using UnityEngine.UI;

/// <summary>
/// Handles login & that whole’ish jazz
/// </summary>
public class LoginManager : ManagerSingleton<LoginManager>
{
    /// <summary>
    /// selectedLanguage stays empty until SelectedLanguage commits possibleLanguage, the candidate
    /// held while the confirmation dialog is open.
    /// </summary>
    private string selectedLanguage = string.Empty;
    private string possibleLanguage = string.Empty;

    [HideInInspector] public LoginWebView loginWebView = null;
    public OPCoreClient opCoreClient = null;

    [SerializeField] private SimpleMessage _simpleMessage = null;
    [SerializeField] private MenuGroupAnimation _languageAnimation = null;
    [SerializeField] private MenuGroupAnimation _loginAnimation = null;
    [SerializeField] private CustomAnimation _background = null;
    [SerializeField] private TextMeshProUGUI _selectLanguageTitle = null;
    [SerializeField] private GameObject canvasCameraGameObject;
    [SerializeField] private GameObject mobileCreateAccountButton = null;
    [SerializeField] private GameObject forgotPasswordButton = null;
    [SerializeField] private GameObject forgotUsernameButton = null;
    [SerializeField] private TextMeshProUGUI iOSCreateAccountText = null;
    /// <summary>
    /// PlayerPrefs key for the last signed-in screen name. LoggedIn writes it and LogOut deletes
    /// it; when it is missing, Initialize resets hasPlayerSelectedLanguage so the language menu
    /// shows again.
    /// </summary>
    public static string lastPlayer = "LAST_PLAYER";
    public delegate void LoggingOutEventListener();
    public event LoggingOutEventListener OnLoggingOut;
    /// <summary>
    /// Set true only in ReceivedProfileData, after the profile request returns, and false in
    /// LogOut; Initialize's second wait loop polls it.
    /// </summary>
    public bool loggedIn = false;
    public string currentLastPlayerValue;

    [HideInInspector] public PTCSUtils.LoginData loginData = null;
    /// <summary>
    /// Polled by both wait loops in Initialize. SkipDebug, SkipLogin and ConfirmStartupOff set it,
    /// and nothing here clears it.
    /// </summary>
    [HideInInspector] public bool skip = false;

    public UnityEvent OnLoggedIn = null;

    /// <summary>
    /// The last non-null overlay close callback passed to LogOutLogIn; it runs before LogOut.
    /// </summary>
    private Action _closeOverlay;

    public override List<Type> Dependencies => new List<Type>() { typeof(LocalizationBootstrapper), typeof(TelemetryManagerWrapper) };
    public override bool IgnoreTimeout => true;

    /// <summary>
    /// Stored as an int in PlayerPrefs. A nonzero value reads as true and a missing key reads as
    /// false.
    /// </summary>
    public bool hasPlayerSelectedLanguage
    {
        get { return PlayerPrefs.GetInt("LoginManager.hasPlayerSelectedLanguage", 0) != 0; }
        set { PlayerPrefs.SetInt("LoginManager.hasPlayerSelectedLanguage", value ? 1 : 0); }
    }

    public NetworkRefreshTimer networkRefreshTimer = null;

    protected override IEnumerator Initialize()
    {
        // The login timer measures this coroutine; both skip exits and the normal end stop it.
        ManagerSingleton<GameManager>.instance.loginTime.Restart();

        InitializeDebugCommands();

        if (CommandLineOptionsProvider.instance != null && CommandLineOptionsProvider.instance.CleDebugLogin)
        {
            SkipDebug();
        }

        if (!PlayerPrefs.HasKey(lastPlayer))
        {
            hasPlayerSelectedLanguage = false;
        }

        loginWebView.Initialize();
        // LoggedIn has to be subscribed before InitializePTCSSuccess opens the login page.
        loginWebView.OnLoggedIn.AddListener(LoggedIn);

        //handle background visibility here
        if (!hasPlayerSelectedLanguage)
        {
            _background.Open();
            _languageAnimation.Open();
            _selectLanguageTitle.SetText(ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("startup_select_language"));
        }
        else
        {
            // For a returning player, a non-empty result here lets the wait loop below pass at
            // once.
            selectedLanguage = LocalizationManager.Instance.GetSubstitutionLanguage("web_endpoint");
        }

        // Waits for SelectedLanguage to fill this field from the confirmation dialog; skip aborts
        // the whole startup flow, signing in the stored player without the login page.
        while (string.IsNullOrEmpty(selectedLanguage))
        {
            if(skip)
            {
                // selectedLanguage is still empty here, since the loop runs only while it is.
                loginWebView.LoginEvent(selectedLanguage);
                _background.Close();
                _languageAnimation.Close();
                ManagerSingleton<GameManager>.instance.loginTime.Stop();
                yield break;
            }
            yield return null;
        }

        if (_languageAnimation.isOpen)
            _languageAnimation.Close();

        // The config fetch and login start run as a Task, and AsIEnumerator lets the coroutine
        // yield until that task completes.
        Task loadTask = InitializePTCSAndLogin(GameVersionInfo.instance.GetBaseServerEnv(), loginWebView, selectedLanguage, InitializePTCSSuccess, InitializePTCSFailed, HttpHeaderProviderFactory.GetProvider(new HashSet<string>()));
        yield return loadTask.AsIEnumerator();

        // loggedIn is set by ReceivedProfileData, so this waits for both the web login and the
        // profile request.
        while (!loggedIn)
        {
            if(skip)
            {
                // On this path the login page may already have been started, so it is closed
                // rather than a new login started.
                loginWebView.Close();
                _background.Close();
                ManagerSingleton<GameManager>.instance.loginTime.Stop();
                yield break;
            }
            // A failed web login restarts the project rather than retrying in place.
            if(loginWebView.loginFailed)
            {
                ManagerSingleton<GameManager>.instance.RestartProject();
            }
            yield return null;
        }

        ManagerSingleton<GameManager>.instance.loginTime.Stop();

        yield return null;
    }

    private void InitializeDebugCommands()
    {

    }

    /// <summary>
    /// Reuses the existing NetworkRefreshTimer instance when there is one, or else creates a new
    /// GameObject carrying it. tokenUrl comes from ptcsUrlsObject, so this must run after
    /// InitializePTCSUrlsObject succeeds, as InitializePTCSSuccess ensures.
    /// </summary>
    private void CreateNetworkTimer(LoginWebView ptcsUrlsLoginWebView)
    {
        if(NetworkRefreshTimer.instance == null)
        {
            GameObject timerObj = new GameObject("NetworkRefreshTimer");
            networkRefreshTimer = timerObj.AddComponent<NetworkRefreshTimer>();
        }
        else
        {
            networkRefreshTimer = NetworkRefreshTimer.instance;
        }

        networkRefreshTimer.tokenUrl = ptcsUrlsLoginWebView.ptcsUrlsObject.tokenUrl;
    }

    /// <summary>
    /// We have to make language tags that have the Full label, RAI-13501
    /// </summary>
    private string CreateLanguageFullID(string language)
    {
        // The last underscore-separated segment picks the variant. "settings_fr" splits into
        // ["settings","fr"], and "fr" matches, giving "settings_fr_lower"; "settings_en" ends in
        // "en" and comes back unchanged.
        string fullLanguage = language;
        string[] tagArray = language.Split('_');
        if (tagArray.Length == 0)
            return fullLanguage;

        string regionTag = tagArray[tagArray.Length - 1];

        if (regionTag == "es" || regionTag == "esla" || regionTag == "ptbr" || regionTag == "fr" || regionTag == "it")
        {
            fullLanguage += "_lower";
        }

        return fullLanguage;
    }

    private bool selectingLanguage = false;

    /// <summary>
    /// Used by the select language list
    /// </summary>
    public void SelectLanguage(string language)
    {
        // Only one confirmation dialog can be open at a time. The flag is cleared by
        // CancelLanguageSelection alone, so once a choice is confirmed, further list clicks are
        // ignored.
        if(!selectingLanguage)
        {
            selectingLanguage = true;
            possibleLanguage = language;
            // Every dialog string is fetched in the candidate language, so the prompt reads in the
            // language being offered.
            string title = ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("startup_select_language", language);
            string startupClText = ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("startup_language_confirm", language);
            string continueText = ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("global_continue", language);

            string fullCLKey = CreateLanguageFullID("settings_" + possibleLanguage);

            string fullCLString = ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString(fullCLKey, language);

            // startup_language_confirm is a format string whose {0} receives the language's own
            // name. OK goes to SelectedLanguage and cancel goes to CancelLanguageSelection.
            _simpleMessage.OpenNewMessage(title,
                        string.Format(startupClText, fullCLString),
                        continueText, SelectedLanguage, CancelLanguageSelection);
        }
    }

    public void CancelLanguageSelection()
    {
        selectingLanguage = false;
    }

    /// <summary>
    /// OK button for selecting a language
    /// </summary>
    private void SelectedLanguage()
    {
        // Filling selectedLanguage releases Initialize's first wait loop. The flag is saved right
        // away, so the prompt stays hidden on later launches while a last player remains stored.
        selectedLanguage = possibleLanguage;
        hasPlayerSelectedLanguage = true;
        PlayerPrefs.Save();

        LocalizationManager.Instance.localizationSettings.ChangeLanguage(possibleLanguage);
        // The legal download runs as a coroutine on LocalizationManager's object, not on this one.
        LocalizationManager.Instance.StartCoroutine(ManagerSingleton<GameSettingsEndpoint>.instance.DownloadLegal());

        // Refreshes every SetStartupLoc in the scene so startup text switches to the new language.
        foreach(SetStartupLoc setLoc in FindObjectsOfType<SetStartupLoc>())
        {
            setLoc.SetLocalization();
        }
    }

    public void LogOutLogIn(bool dialogue, Action closeOverlay)
    {
        // A null argument keeps the callback from an earlier call, so LogOutLoginEvent reuses
        // whichever overlay closer was last supplied.
        if (closeOverlay != null)
            _closeOverlay = closeOverlay;

        // When a dialog is requested and a player is signed in, logout waits for confirmation;
        // otherwise it happens at once. The canvas camera is shown for the dialog and hidden again
        // on cancel, while confirm goes through ConfirmLogout.
        if (dialogue && loggedIn)
        {
            if(canvasCameraGameObject != null)
            {
                canvasCameraGameObject.SetActive(true);
            }

            _simpleMessage.OpenNewMessage("global_logout", "overflow_logout_confirm", new object[] { loginWebView.userData.screen_name }, "global_logout", ConfirmLogout, () => 
            {
                if (canvasCameraGameObject != null)
                {
                    canvasCameraGameObject.SetActive(false);
                }
            }
            );
            return;
        }

        _closeOverlay?.Invoke();
        LogOut();
    }

    public void LogOutLoginEvent(bool dialogue)
    {
        LogOutLogIn(dialogue, null);
    }

    /// <summary>
    /// Called from PTCS after LoginManager() has been completed successfully
    /// </summary>
    public void LoggedIn(PTCSUtils.LoginData loggedInData)
    {
        loginData = loggedInData;
        // The screen name is kept both in PlayerPrefs and in currentLastPlayerValue, and
        // PlayerPrefs.Save writes it before the UI changes.
        PlayerPrefs.SetString(lastPlayer, loginData.UserData.screen_name);
        currentLastPlayerValue = loginData.UserData.screen_name;
        PlayerPrefs.Save();

        loginWebView.Close();
        if (_background.isOpen)
        {
            _background.Close();
        }

        // Listeners such as LogOutHelper run here, after loginData is set but before loggedIn
        // becomes true, which waits on the profile request below.
        if (OnLoggedIn != null) 
            OnLoggedIn.Invoke();

        opCoreClient.GetOPProfileData(loginData.TokenData.access_token, ReceivedProfileData);

        if(canvasCameraGameObject != null)
        {
            canvasCameraGameObject.SetActive(false);
        }
    }

    private void ReceivedProfileData(OPCoreClient.OPPlayerData playerData)
    {
        // playerID is the first legacy alias parsed as an int, so "12345" gives 12345. A null
        // profile, a missing or empty alias list, or a non-numeric alias gives 0, and loggedIn is
        // set in every case.
        if(playerData == null || playerData.legacy_aliases == null || playerData.legacy_aliases.Length == 0 || !int.TryParse(playerData.legacy_aliases[0], out loginData.playerID))
        {
            loginData.playerID = 0;
        }
        loggedIn = true;
    }

    public void ExportLoginInfo()
    {
        // TextEditor is used as a clipboard helper: the id and refresh tokens, joined by a comma,
        // are placed on the system clipboard.
        TextEditor te = new TextEditor();
        te.text = loginData.TokenData.id_token + "," + loginData.TokenData.refresh_token;
        te.OnFocus();
        te.Copy();
    }

    public void ConfirmLogout()
    {
        _closeOverlay?.Invoke();
        LogOut();
    }

    public void LogOut()
    {
        // OnLoggingOut listeners run before any stored state is cleared.
        if (OnLoggingOut != null)
            OnLoggingOut();
        PlayerPrefs.DeleteKey(lastPlayer);
        currentLastPlayerValue = string.Empty;

        PlayerPrefs.DeleteKey("FTUEState");
        PlayerPrefs.DeleteKey("FTUEUseAssetBundle");
        PlayerPrefs.Save();

        // Unity's bool conversion treats a destroyed web view as false, so this also skips one
        // that has already been destroyed.
        if (loginWebView)
        {
            loginWebView.Logout();
            loginWebView.Destroy();
        }

        loggedIn = false;

        // Because lastPlayer has been deleted, the next Initialize resets the language choice.
        ManagerSingleton<GameManager>.instance.RestartProject();
    }

    public void SkipDebug()
    {
        skip = true;
    }

    public void TurnOffStartup()
    {
        // A missing key reads as -1. Mathf.Abs(state) == 1 holds for 1 and -1, so a missing key or
        // a stored 1 offers to disable, and 0 or any other value offers to enable.
        int state = -1;
        if (PlayerPrefs.HasKey("STARTUP_DEBUG"))
        {
            state = PlayerPrefs.GetInt("STARTUP_DEBUG");
        }

        if (Mathf.Abs(state) == 1)
        {
            _simpleMessage.OpenNewMessage("STARTUP DISABLE", "If you disable Startup flow, you can turn it back on in the debug overlay menu.",
                "DISABLE STARTUP", ConfirmStartupOff, () =>
                    {
                        //Do nothing
                    });
        }
        else
        {
            _simpleMessage.OpenNewMessage("STARTUP ENABLE", "If you enable Startup flow, you can turn it back off in the debug overlay menu.",
                "ENABLE STARTUP", ConfirmStartupOff, () =>
                    {
                        //Do nothing
                    });
        }
    }

    private void ConfirmStartupOff()
    {
        // Toggles the stored value: a missing key becomes 0, a stored 1 becomes 0, and any other
        // value becomes 1. Both dialogs in TurnOffStartup confirm here, and setting skip
        // afterwards aborts whichever Initialize wait is running.
        if (!PlayerPrefs.HasKey("STARTUP_DEBUG"))
        {
            PlayerPrefs.SetInt("STARTUP_DEBUG", 0);
        }
        else
        {
            int state = PlayerPrefs.GetInt("STARTUP_DEBUG");
            PlayerPrefs.SetInt("STARTUP_DEBUG", state == 1 ? 0 : 1);
        }

        PlayerPrefs.Save();

        skip = true;
    }

    public void SkipLogin()
    {
        skip = true;
    }

    public void ConfirmDeleteAccount()
    {
        if (canvasCameraGameObject != null)
        {
            canvasCameraGameObject.SetActive(true);
        }
        // LoggingOut is passed to DeletePTCSAccount as its callback. It shows a notice whose OK
        // and dismiss both end in LogOut.
        loginWebView.DeletePTCSAccount(LoggingOut);
    }

    public void LoggingOut()
    {
        _simpleMessage.OpenNewMessage("overflow_loggedout_header", "overflow_loggedout_body", null, "global_ok", LogOut, LogOut);
    }

    public async Task InitializePTCSAndLogin(ServerEnv serverEnv, LoginWebView loginWebView, string selectedLanguage, Action<LoginWebView, string> success, Action<LoginWebView> failed, IHttpHeaderProvider headerProvider)
    {
        // A new HttpClient is created on each call, and the data provider fetches the JSON from
        // the path that GetConfigPath builds.
        var httpClient = new System.Net.Http.HttpClient();
        IDataProvider<string> dataProvider = TextDataProviderFactory.Create(GetConfigPath(serverEnv), headerProvider, httpClient);

        var cts = new System.Threading.CancellationTokenSource();
        string ptcsUrlsJson = string.Empty;
        try
        {
            ptcsUrlsJson = await dataProvider.GetData(cts.Token);
        }
        catch (Exception)
        {
            // A fetch error is reported through the failed callback.
            failed?.Invoke(loginWebView);
        }

        // The web view parses the JSON. On success, Initialize's callback InitializePTCSSuccess
        // starts the refresh timer and the login page.
        if (loginWebView.InitializePTCSUrlsObject(ptcsUrlsJson))
        {
            success?.Invoke(loginWebView, selectedLanguage);
        }
        else
        {
            failed?.Invoke(loginWebView);
        }
    }

    public void InitializePTCSSuccess(LoginWebView loginWebView, string selectedLanguage)
    {
        CreateNetworkTimer(loginWebView);
        loginWebView.LoginEvent(selectedLanguage);
    }

    public void InitializePTCSFailed(LoginWebView loginWebView)
    {
        loginWebView.Close();
        _background.Close();
        // The retry button restarts the project. Texts use selectedLanguage, which Initialize has
        // filled before starting this load.
        _simpleMessage.OpenNewMessage(string.Empty, 
            ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("app_error_failed_load", selectedLanguage),
            ManagerSingleton<GameManager>.instance.startupScreenText._startupLoc.GetString("global_retry", selectedLanguage), 
            ManagerSingleton<GameManager>.instance.RestartProject, null);
    }

    public string GetConfigPath(ServerEnv serverEnv)
    {
        // The three studio environments share one config path, and any other environment gets its
        // own folder; an envName of "qa" gives contentPath + "rainier/PTCS/qa/ptcs-urls.json".
        switch (serverEnv.envName)
        {
            case "studio-prod":
            case "studio-preprod":
            case "studio-stable":
                return serverEnv.contentPath + "rainier/PTCS/ptcs-urls.json";
        }
        return serverEnv.contentPath + "rainier/PTCS/" + serverEnv.envName + "/ptcs-urls.json";
    }
}
