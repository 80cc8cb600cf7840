/*
 * Runs the startup flow after login: the legal consent toggles, the analytics choice, and then an
 * account migration prompt. Progress is saved per screen name in PlayerPrefs. Start reads the
 * stage key "STARTUP_<screen_name>" to decide between fetching server consent (stage 0–1) and
 * going straight to the migration check (stage 2). It then opens one of the child MenuGroups in
 * `groups`, indexed by menuIndex: 0 for terms, 1 for analytics, 2 for the migration prompt and 3
 * for migration in progress. GetMigrateStatus runs alongside and writes migrateUser through SDK
 * callbacks, and CheckMigrate polls that field. Close writes the CONSENT key and sets the static
 * consentDone so that a later Start skips the flow.
 */
using SharedLogicUtils.DataTypes.Migration;
using Platform.Sdk.Models.Migration;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using System.Linq;
using LANNOLIXEventDispatchAPI;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.DataTypes.Consent;
using Platform.Sdk;
using RainierClientSDK.source.Consent;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.Enums;

public class ConsentFlow : MonoBehaviour, IOverlayBlurProvider
{
    /// <summary>
    /// Result of the server migration-status query. CheckMigrate waits while the value is
    /// GettingMigrationStatus. None, the default before any query has started, is handled the same
    /// way as an error.
    /// </summary>
    private enum MigrateStatus
    {
        None,
        GettingMigrationStatus,
        NeedMigration,
        DontNeedMigration,
        ErrorGettingMigrationStatus,
    }

    [SerializeField] private SimpleMessage simpleMessage = null;
    [SerializeField] private Image migrateProgress = null;

    [SerializeField] private CustomAnimation background = null;

    [SerializeField] private CanvasGroup canvasGroup = null;
    [SerializeField] private Toggle privacy = null;
    [SerializeField] private Toggle tos = null;

    [SerializeField] private Button tosConfirm = null;

    [SerializeField] private Button acceptAnalytics = null;
    [SerializeField] private Button denyAnalytics = null;

    [SerializeField] private Button migrate = null;

    [SerializeField] private GameObject[] debugObjects = null;
    [SerializeField] private ModalDrawerBuilder noMigrationConfirmation = null;
    [SerializeField] private ModalElementContainer.BlockerState migrationMessageBlockerState;

    /// <summary>
    /// The settings group and button are supplied by SetMigrationSettings. fromSettings is set by
    /// MigrateFromSettings and is never cleared in this class. It makes CheckMigrate ignore the
    /// SOFTLAUNCHMIGRATE counter and changes how SelectNotMigrate and UpdateMigrationItems finish.
    /// </summary>
    private GameObject settingsMigrationGroup;
    private Button settingMigrationButton;
    private bool fromSettings = false;


    /// <summary>
    /// Local copy of the consent records, keyed by contractId. GetConsentInfo replaces the whole
    /// list when its task succeeds, SetContractIdSigned edits it in place, and SetConsentInfo
    /// uploads all of it.
    /// </summary>
    List<SharedLogicUtils.DataTypes.Consent.ConsentData> consentData = new List<SharedLogicUtils.DataTypes.Consent.ConsentData>();
    const string PRIVACY_POLICY = "privacy_policy";
    const string TERMS_OF_USE = "terms_of_use";
    const string ANALYTICS_FULL = "analytics_full";
    const string ANALYTICS_PARTIAL = "analytics_partial";



    private static ConsentFlow _instance;
   
    /// <summary>
    /// Finds the ConsentFlow in the scene on first access and caches it. Unity's null comparison
    /// treats a destroyed instance as null, which triggers a fresh lookup. Returns null when no
    /// instance is found.
    /// </summary>
    public static ConsentFlow Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ConsentFlow>();
            }
            return _instance;
        }
    }
    public List<MenuGroup> groups;
    /// <summary>
    /// Static, so the value outlives this component. Once it is true, a later Start calls Close
    /// immediately instead of showing any menu group.
    /// </summary>
    public static bool consentDone = false;
    [field: SerializeField]
    public OverlayAnimations OverlayAnimationsProvider { get; set; }

    public void OpenBlur()
    {
        if(OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(true);
        }
    }

    public void CloseBlur()
    {
        if(OverlayAnimationsProvider)
        {
            OverlayAnimationsProvider.AnimateOverlayBlur(false);
        }
    }

    IEnumerator Start()
    {
        // The listed non-production environments default to carrying on past migration errors (see
        // ShowMigrateFailedMessage). Every other environment shows the logout message instead.
        switch (LANNOLIX.Build.GameVersionInfo.instance.activeServerEnv.envName)
        {
            case "IDE":
            case "LOCAL":
            case "studio-sandbox":
            case "studio-test":
            case "studio-qa":
            case "studio-demo":
            case "studio-ops":
            case "studio-perf":
            case "devicefarm-studio-test":
            case "devicefarm-studio-client":
            case "devicefarm-studio-qa":
            case "devicefarm-studio-int":
            case "devicefarm-studio-ops":
                ignoreMigrateErrors = true;
                break;

            default:
                ignoreMigrateErrors = false;
                break;

        }

        // A per-environment PlayerPrefs value overrides the default above. A stored 1 means ignore
        // errors; any other stored number means don't.
        ignoreMigrationErrorsPlayerPrefKey = "STARTUP_IGNORE_MIGRATE_ERRORS_" + LANNOLIX.Build.GameVersionInfo.instance.activeServerEnv.envName;
        if (PlayerPrefs.HasKey(ignoreMigrationErrorsPlayerPrefKey))
        {
            ignoreMigrateErrors = PlayerPrefs.GetInt(ignoreMigrationErrorsPlayerPrefKey) == 1;
        }

        // Includes inactive children. Hierarchy order decides which group each menuIndex value
        // from 0 to 3 refers to.
        groups = GetComponentsInChildren<MenuGroup>(true).ToList();

        privacy.onValueChanged.AddListener(ConfirmButton);
        tos.onValueChanged.AddListener(ConfirmButton);

        tosConfirm.interactable = false;
        // When login is skipped, the overlay stops catching input and the flow counts as done
        // without showing anything.
        if (ManagerSingleton<LoginManager>.instance.skip == true)
        {
            canvasGroup.blocksRaycasts = false;
            consentDone = true;
            yield break;
        }

        string screenName = ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name;
        // The stage is 0 when nothing is stored, 1 after AcceptTos and 2 once CheckMigrate has
        // run. Any other value sets menuIndex to -1, which closes the flow.
        int stage = PlayerPrefs.GetInt("STARTUP_" + screenName, 0);

        if (consentDone)
        {
            Close();
            yield break;
        }
        else if (stage == 2)
        {
            // StartCoroutine runs GetMigrateStatus up to its first yield, so migrateUser is
            // already GettingMigrationStatus when CheckMigrate begins polling it.
            StartCoroutine(GetMigrateStatus());
            StartCoroutine(CheckMigrate());
            yield break;
        }
        else if (0 <= stage && stage <= 1)
        {
            StartCoroutine(GetMigrateStatus());
            // Server consent decides the step even at stage 1. For example, privacy and terms
            // signed, analytics_full false and analytics_partial true makes GetConsentStep return
            // 2, so the migration check runs instead of a group opening.
            yield return GetConsentInfo();
            menuIndex = GetConsentStep();

            if (menuIndex == 2)
            {
                StartCoroutine(CheckMigrate());
                yield break;
            }
        }
        else
        {
            menuIndex = -1;
        }
        
        if (-1 < menuIndex)         
        {
            groups[menuIndex].Open();
            canvasGroup.blocksRaycasts = true;
            background.Open();
        }
        else
        {
            canvasGroup.blocksRaycasts = false;
            consentDone = true;
            background.Close();
            Close();
        }
    }

    /// <summary>
    /// -1 means no group is selected. Close and CloseMenuIndex use this value to decide which group
    /// to shut.
    /// </summary>
    public int menuIndex = -1;

    /// <summary>
    /// Listener for both toggles; the bool argument is ignored. Updates the privacy and terms
    /// entries in consentData and enables the confirm button only while both toggles are on.
    /// </summary>
    void ConfirmButton(bool value)
    {
        SetContractIdSigned(PRIVACY_POLICY, privacy.isOn);

        SetContractIdSigned(TERMS_OF_USE, privacy.isOn);
        tosConfirm.interactable = privacy.isOn && tos.isOn;

    }

    /// <summary>
    /// Updates the entry for a contract, or appends a new one when it is missing. signDate is
    /// today's UTC date in the current culture's short date format.
    /// </summary>
    void SetContractIdSigned(string contractId, bool signed)
    {
        ConsentData data = consentData.FirstOrDefault(c => c.contractId.Equals(contractId));

        if (data == null)
        {
            data = new ConsentData();
            data.contractId = contractId;
            consentData.Add(data);
        }

        data.signed = signed; 
        data.signDate = DateTime.UtcNow.ToShortDateString();
    }

    void CloseMenuIndex()
    {
        // The range and IsOpen checks make this do nothing when no group is selected or the
        // selected group is already closed.
        if (-1 < menuIndex && menuIndex < groups.Count && groups[menuIndex].IsOpen)
        {
            groups[menuIndex].Close();
        }
    }

    public void OpenMenuIndex()
    {
        // Only the upper bound is checked, so callers must set menuIndex to 0 or more before
        // calling.
        if (menuIndex < groups.Count)
        {
            groups[menuIndex].Open();
            canvasGroup.blocksRaycasts = true;
        }
    }

    /// <summary>
    /// Confirm action of the decline-migration dialog opened by SelectNotMigrate.
    /// </summary>
    void CloseDefault()
    {
        Close();
        ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
    }

    public void Close(bool force = false)
    {
        // Disabling migrate stops a second migration from starting once the flow is closing.
        migrate.interactable = false;
        if (-1 < menuIndex)
        {
            groups[menuIndex].Close(force);
            // Marks consent as completed for this user under "CONSENT_<screen_name>", for example
            // "CONSENT_player1".
            PlayerPrefs.SetInt(string.Format(consent, ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name), 1);
        }
        else
        {
            // With no group selected, group 1 is closed instead.
            groups[1].Close(force);
        }

        if (background != null)
        {
            background.Close();
        }

        canvasGroup.blocksRaycasts = false;
        consentDone = true;
    }

    /// <summary>
    /// Removes only the stage key, so the next Start treats the player as stage 0 and re-reads
    /// consent from the server.
    /// </summary>
    public void Clear()
    {
        PlayerPrefs.DeleteKey("STARTUP_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);
        PlayerPrefs.Save();
    }

    public void AcceptTos()
    {
        // The stage is saved as 1 before branching, so a restart resumes at the analytics step
        // even if the upload has not finished.
        PlayerPrefs.SetInt("STARTUP_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name, 1);
        PlayerPrefs.Save();

        // Only players with consent_age "over" see the analytics choice. Everyone else is recorded
        // through DenyAnalytics with partial analytics and goes straight on to migration.
        if (ManagerSingleton<LoginManager>.instance.loginData.UserData.consent_age.Equals("over", StringComparison.Ordinal))
        {
            StartCoroutine(SetConsentInfo());
            CloseMenuIndex();
            menuIndex = 1;
            OpenMenuIndex();
        }
        else
        {
            DenyAnalytics();
        }
    }

    public void DenyAnalytics()
    {
        // Both analytics entries are written, one signed. GetConsentStep needs both contracts
        // present with at least one signed before it returns 2.
        SetContractIdSigned(ANALYTICS_FULL, false);
        SetContractIdSigned(ANALYTICS_PARTIAL, true);

        StartCoroutine(SetConsentInfo());
        // The upload and the migration check run concurrently; CheckMigrate does not wait for the
        // consent upload to finish.
        StartCoroutine(CheckMigrate());
    }

    public void AcceptAnalyicsAll()
    {
        SetContractIdSigned(ANALYTICS_FULL, true);
        SetContractIdSigned(ANALYTICS_PARTIAL, false);


        StartCoroutine(SetConsentInfo());
        StartCoroutine(CheckMigrate());
    }

    public void MigrateFromSettings()
    {
        fromSettings = true;
        migrate.interactable = true;

        StartCoroutine(CheckMigrate());
    }

    IEnumerator CheckMigrate()
    {
        // The analytics buttons are disabled so a second tap cannot start another upload and
        // check.
        acceptAnalytics.interactable = false;
        denyAnalytics.interactable = false;

        if (background)
        {
            background.Open();
        }

        CloseMenuIndex();

        menuIndex = 2;
        // A nonzero SOFTLAUNCHMIGRATE_ value skips the prompt and force-closes the flow, unless
        // the check came from settings. SelectNotMigrate passes this same key name to its
        // confirmation dialog.
        int startupMigrateCount = PlayerPrefs.GetInt("SOFTLAUNCHMIGRATE_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name, 0);
        PlayerPrefs.SetInt("STARTUP_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name, 2);
        PlayerPrefs.Save();
        if (startupMigrateCount == 0 || fromSettings)
        {
            // Checks once per frame until a GetMigrateStatus callback or a faulted task changes
            // the state.
            while (migrateUser == MigrateStatus.GettingMigrationStatus)
            {
                yield return null;
            }

            switch (migrateUser)
            {
                case MigrateStatus.NeedMigration:
                    OpenMenuIndex();
                    yield break;

                case MigrateStatus.DontNeedMigration:
                    Close();
                    ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
                    yield break;

                // None means no status query was ever started on this component, so it is reported
                // the same way as a failed query.
                case MigrateStatus.None:
                case MigrateStatus.ErrorGettingMigrationStatus:
                    ShowMigrateFailedMessage();
                    yield break;
            }

            yield break;
        }

        Close(true);
        ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
     }

    MigrateStatus migrateUser;

    bool ignoreMigrateErrors;
    private string ignoreMigrationErrorsPlayerPrefKey;

    /// <summary>
    /// The success callback sets NeedMigration or DontNeedMigration, and the error callback sets
    /// ErrorGettingMigrationStatus. A faulted task also sets ErrorGettingMigrationStatus after the
    /// task finishes.
    /// </summary>
    IEnumerator GetMigrateStatus()
    {
        migrateUser = MigrateStatus.GettingMigrationStatus;

        ResponseHandler<TCGOMigrationStatusResponse> success = GetMigrationResponse;
        ErrorHandler error = GetMigrationError;
        var getMigrationTask = ManagerSingleton<NetworkManager>.instance.client.PlatformClient.GetTCGOMigrationStatusAsync(success, error);
        yield return getMigrationTask.AsIEnumerator();

        if (getMigrationTask.IsFaulted)
        {
            migrateUser = MigrateStatus.ErrorGettingMigrationStatus;
        }
    }

    /// <summary>
    /// Called by a settings screen. Reruns the status query, then shows the settings migration
    /// group only when migration is needed and wires the button to MigrateFromSettings.
    /// </summary>
    public void SetMigrationSettings(GameObject pMigrateGroup, Button pMigrateButton)
    {
        this.settingsMigrationGroup = pMigrateGroup;
        this.settingMigrationButton = pMigrateButton;
        StartCoroutine(IE_WaitForStatus());
    }

    private IEnumerator IE_WaitForStatus()
    {
        yield return GetMigrateStatus();
        if (settingsMigrationGroup && settingMigrationButton)
        {
            settingsMigrationGroup.SetActive(migrateUser == MigrateStatus.NeedMigration);
            settingMigrationButton.onClick.AddListener(MigrateFromSettings);

        }
    }
    void GetMigrationResponse(Client sdk, TCGOMigrationStatusResponse success)
    {

        // Every status other than MIGRATION_COMPLETE counts as needing migration.
        migrateUser = success.status != TCGOMigrationStatus.MIGRATION_COMPLETE ? MigrateStatus.NeedMigration : MigrateStatus.DontNeedMigration;
    }

    /// <summary>
    /// Holds the most recent error from either the status query or the migration request.
    /// </summary>
    public Platform.Sdk.Models.ErrorResponse checkResponse = null;
    void GetMigrationError(Client sdk, HttpResponseMessage response, Platform.Sdk.Models.ErrorResponse errorResponse)
    {
        checkResponse = errorResponse;
        migrateUser = MigrateStatus.ErrorGettingMigrationStatus;
    }

    public void SelectMigrationConfirmation()
    {
        // Confirming runs SelectMigrate. Cancelling runs CloseBlur, with this object as the blur
        // provider.
        noMigrationConfirmation.ConfirmDestructiveActionBlur(this, SelectMigrate, null, "startup_tcgomigrate_yes_confirm_header","startup_tcgomigrate_yes_confirm",null , "startup_tcgomigrate_yes", "global_cancel", CloseBlur);
    }

    private void SelectMigrate()
    {
        // Switches to group 3, the migration progress view, and disables the migrate button before
        // sending the request.
        CloseMenuIndex();

        menuIndex = 3;

        OpenMenuIndex();
        migrate.interactable = false;
        MigrateUser();
    }

    /// <summary>
    /// async void, so nothing awaits this method. Exceptions from the SDK call are caught here and
    /// shown as a failure, while server error responses arrive through MigrationError.
    /// </summary>
    async void MigrateUser()
    {
        try
        {
            ResponseHandler<TCGOMigrationResponse> success = MigrationResponse;
            ErrorHandler error = MigrationError;
            await RainierClientSDK.ClientHandler.instance.PlatformClient.StartTCGOMigrationAsync(false, success, error);
        }
        catch (Exception)
        {
            ShowMigrateFailedMessage();
        }
    }

    void MigrationResponse(Client sdk, TCGOMigrationResponse response)
    {
        
        // Builds one "id:quantity" line per granted item and per granted currency, then adds the
        // migration version and the count of items that were not migrated.
        string itemLogString = string.Empty;
        foreach (TCGOMigrationGrantedItem item in response.itemsMigrated)
        {
            itemLogString += string.Format("{0}:{1}\n", item.itemId,item.quantity);
        }
        string currencyLogString = string.Empty;
        foreach (TCGOMigrationGrantedCurrency currency in response.currencyGranted)
        {
            currencyLogString += string.Format("{0}:{1}\n", currency.currencyName, currency.quantity);
        }
        string migrationLog = string.Empty + string.Format("Migration Version:{0}\n", response.migrationVersion) + string.Format("Items not migrated:{0}\n", response.itemsNotMigrated) + "Currency Granted\n" + currencyLogString + "\n" +
            string.Format("Items Granted Count: {0}\n", response.itemsMigrated.Count) + "Items Granted" + "\n" + itemLogString + "\n";

        // Called without await, so MigrationResponse returns before the inventory refresh
        // finishes.
        UpdateMigrationItems(response);
    }

    void MigrationError(Client sdk, HttpResponseMessage response, Platform.Sdk.Models.ErrorResponse errorResponse)
    {
        checkResponse = errorResponse;
        ShowMigrateFailedMessage();
    }

    private void ShowMigrateFailedMessage()
    {
        // In environments that ignore errors, the flow closes as if migration had not been needed.
        // Otherwise a message offers only the logout action.
        if (ignoreMigrateErrors)
        {
            Close();
            ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
        }
        else
        {
            simpleMessage.OpenNewMessage("startup_tcgomigrate_yes", "migration_failed", null, "global_logout", ManagerSingleton<LoginManager>.instance.ConfirmLogout, null, true);
        }
    }

    /// <summary>
    /// Awaits the dust, owned-cards and currency calls one after another, with empty error handlers
    /// so failures don't stop the sequence. It then refreshes the local card collection and reruns
    /// the status query so the settings group can hide before closing.
    /// </summary>
    public async Task UpdateMigrationItems(TCGOMigrationResponse migrationResponse)
    {
        Dictionary<string, int> ownedCards = new Dictionary<string, int>();
        await RainierClientSDK.Inventory.InventoryService.DustAllItemsAsync(ActionGroupType.Profile, (ErrorResponse response) => { });
        await RainierClientSDK.Inventory.InventoryService.GetOwnedCardsAsync(ownedCards, (ErrorResponse response) => { });
        await RainierClientSDK.source.Commerce.Commerce.GetCurrencyAsync((ErrorResponse errorResponse) => { });
        ManagerSingleton<PlayerInventoryManager>.instance.UpdateCardCollection();
        StartCoroutine(IE_WaitForStatus());

        if (fromSettings)
        {
            ManagerSingleton<OverlayManager>.instance.CloseAllOverlays();
        }

        Close();
        ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
    }

    public void SelectNotMigrate()
    {

        // At startup, declining needs a confirmation dialog that receives the SOFTLAUNCHMIGRATE_
        // key name. From settings, declining closes the flow at once.
        if (!fromSettings)
        {
            noMigrationConfirmation.ConfirmDestructiveActionBlur(this, CloseDefault, null, "startup_tcgomigrate_no_confirm_header", "startup_tcgomigrate_no_confirm", null, "startup_tcgomigrate_no", "global_cancel", CloseBlur ,string.Empty + "SOFTLAUNCHMIGRATE_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);
        }
        else
        {
            Close();
            ManagerSingleton<RainierManager>.instance._mainMenuController.leagueTowerController.CheckIfSeasonEnded();
        }
    }

    public void Debug_TurnOffStartup()
    {
        // A missing key gives -1, and |-1| = 1, so a fresh install is offered the DISABLE prompt,
        // the same as a stored 1. A stored 0 gets the ENABLE prompt.
        int toggle = -1;
        if (PlayerPrefs.HasKey("STARTUP_DEBUG"))
        {
            toggle = PlayerPrefs.GetInt("STARTUP_DEBUG");
        }

        if (Mathf.Abs(toggle) == 1)
        {
            simpleMessage.OpenNewMessage("STARTUP DISABLE", "If you disable Startup flow, you can turn it back on in the debug overlay menu.", "DISABLE STARTUP", ConfirmStartupOff);
        }
        else
        {
            simpleMessage.OpenNewMessage("STARTUP ENABLE", "If you enable Startup flow, you can turn it back off in the debug overlay menu.", "ENABLE STARTUP", ConfirmStartupOff);
        }
    }

    void ConfirmStartupOff()
    {
        // A missing key becomes 0. An existing 1 flips to 0, and any other stored value becomes 1.
        if (!PlayerPrefs.HasKey("STARTUP_DEBUG"))
        {
            PlayerPrefs.SetInt("STARTUP_DEBUG", 0);
        }
        else
        {
            int toggle = (PlayerPrefs.GetInt("STARTUP_DEBUG"));
            PlayerPrefs.SetInt("STARTUP_DEBUG", toggle == 1 ? 0 : 1);
        }
        PlayerPrefs.Save();

        Close();
    }

    void Debug_ResetConsentFlow()
    {
        simpleMessage.OpenNewMessage("RESET CONSENT FLOW", "If you reset consent flow, you will be logged out. You may need to restart app. Startup will be enabled", "RESET CONSENT", ConfirmResetConsentFlow);
    }

    void ConfirmResetConsentFlow()
    {
        // Every local contract is marked unsigned and uploaded. Every per-user key is then
        // deleted, so after logout the next login starts at stage 0.
        foreach (ConsentData data in consentData)
        {
            data.signed = false;
            data.signDate = "1/1/1970"; 
        }

        StartCoroutine(SetConsentInfo());
        PlayerPrefs.DeleteKey("LANGUAGE_TAG");
        PlayerPrefs.DeleteKey("STARTUP_DEBUG");
        PlayerPrefs.DeleteKey(ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);
        PlayerPrefs.DeleteKey("STARTUP_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);
        PlayerPrefs.DeleteKey(string.Format(consent, ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name));
        PlayerPrefs.DeleteKey("SOFTLAUNCHMIGRATE_" + ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);

        ManagerSingleton<LoginManager>.instance.LogOut();
    }

    /// <summary>
    /// Empty handler passed to the consent SDK calls, so a failure is noticed only as a faulted
    /// task.
    /// </summary>
    private void Error(ErrorResponse errorResponse)
    {
    }

    IEnumerator GetConsentInfo()
    {
        Task<List<ConsentData>> getCurrentConsent = Consent.GetConsentAsync(Error);
        yield return getCurrentConsent.AsIEnumerator();

        // On failure the previous consentData is kept, so GetConsentStep works on whatever was
        // already in memory.
        if (!getCurrentConsent.IsFaulted)
        {
            consentData = getCurrentConsent.Result;
        }

        string logConsentData = String.Empty;
        foreach (ConsentData data in consentData)
        {
            logConsentData += string.Format("{0}: {1} {2} \n", data.contractId, data.signed, data.signDate);
        }
    }

    private const string consent = "CONSENT_{0}";

    /// <summary>
    /// Returns 0 unless privacy and terms both exist and are signed. Returns 1 when they are signed
    /// but an analytics contract is missing or neither is signed. Returns 2 when either analytics
    /// contract is signed.
    /// </summary>
    int GetConsentStep()
    {
        var privacyPolicy = consentData.FirstOrDefault(c => c.contractId.Equals(PRIVACY_POLICY));
        var termsOfUse = consentData.FirstOrDefault(c => c.contractId.Equals(TERMS_OF_USE));
        var analyticsFull = consentData.FirstOrDefault(c => c.contractId.Equals(ANALYTICS_FULL));
        var analyticsPartial = consentData.FirstOrDefault(c => c.contractId.Equals(ANALYTICS_PARTIAL));

        if (privacyPolicy != null && termsOfUse != null)
        {
            if (privacyPolicy.signed && termsOfUse.signed)
            {
                if (analyticsFull != null && analyticsPartial != null)
                {
                    if (analyticsFull.signed || analyticsPartial.signed)
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }

            return 0;
        }

        return 0;
    }

    IEnumerator SetConsentInfo()
    {
        // Uploads the whole list; the returned bool is not checked.
        Task<bool> setCurrentConsent = Consent.SetConsentAsync(consentData, Error);
        yield return setCurrentConsent.AsIEnumerator();
    }
}
