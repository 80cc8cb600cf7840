/*
 * Controls the overflow menu overlay: it opens and closes through an OverlayManager, routes its
 * buttons to settings, legal and info overlays or to external URLs, and keeps an inbox
 * notification dot in step with the inbox manager's cache. The dot is refreshed when the overlay
 * group activates and on each cache update, through a listener added in OnEnable and removed in
 * OnDisable and OnDestroy. Start hooks the group's activate and deactivate events and hides the
 * dot. A PlayerPrefs flag picks the legacy or new settings screen. The landscape subclass adds a
 * show/hide toggle, a gated Show and a quit confirmation popup.
 */
using _Rainier.Scripts.Decorators;
using Platform.Sdk.Models.Inbox;
using RainierCompendium;
using SharedLogicUtils.source.DataTypes.Inbox;
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Collections;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class HUBOverflowMenuController : HUBScreenController
{
    [SerializeField] private OverlayScreenGroup _oldSettingsController;
    [SerializeField] private OverlayScreenGroup _newSettingsController;
    [SerializeField] private OverlayScreenGroup _tosController;
    [SerializeField] private OverlayScreenGroup _privacyController;
    [SerializeField] private OverlayScreenGroup _aboutController;
    [SerializeField] private GameObject _notificationDotInbox;
    [SerializeField, RequiredDecorator("Needed to open and close the overlay")] protected OverlayScreenGroup _myOverlayScreenGroup;
    [SerializeField, RequiredDecorator("Needed to open and close the overlay")] protected OverlayManager overlayManager;

    public OverlayScreenGroup MyOverlayScreenGroup { get { return _myOverlayScreenGroup; } }

    /// <summary>
    /// Keys looked up in GameSettingsEndpoint; each click handler passes a fallback address as the
    /// second argument.
    /// </summary>
    private const string NEWS_LINK = "news_url";
    private const string FORUMS_LINK = "forums_url";
    private const string SUPPORT_LINK = "support_url";
    /// <summary>
    /// PlayerPrefs key for the legacy-settings flag, stored as an int where nonzero means true.
    /// </summary>
    private const string KEY_SHOW_LEGACY_SETTINGS = "Rainier::HubOverflowMenuController.ShowLegacySettings";

    /// <summary>
    /// Added to the overlay group's listeners in Start; refreshes the dot from the current cache
    /// before the base activation runs.
    /// </summary>
    public void OnOverlayGroupActivate(HUBGroupController prevGroup)
    {
        TryToDisplayInboxNotificationDot();
        OnActivate(prevGroup);
    }

    public void OnOverlayGroupDeactivate(HUBGroupController nextGroup)
    {
        OnDeactivate(nextGroup);
    }

    void OnEnable()
    {
        // The listener added here is removed in both OnDisable and OnDestroy, where the
        // null-conditional tolerates a null manager instance.
        ManagerSingleton<InboxManager>.instance.AddCacheUpdateListener(OnInboxManagerCacheUpdated);
    }

    void OnDisable()
    {
        ManagerSingleton<InboxManager>.instance?.RemoveCacheUpdateListener(OnInboxManagerCacheUpdated);
    }

    void OnDestroy()
    {
        ManagerSingleton<InboxManager>.instance?.RemoveCacheUpdateListener(OnInboxManagerCacheUpdated);
    }

    protected override void Start()
    {
        base.Start();
        // Falls back to an OverlayScreenGroup on this object; if neither exists the activate hooks
        // are never added and only cache events update the dot.
        if (!_myOverlayScreenGroup)
        {
            _myOverlayScreenGroup = gameObject.GetComponent<OverlayScreenGroup>();
        }
        if (_myOverlayScreenGroup)
        {
            _myOverlayScreenGroup.OnActivateListeners.Add(OnOverlayGroupActivate);
            _myOverlayScreenGroup.OnDeactivateListeners.Add(OnOverlayGroupDeactivate);
        }

        if (_notificationDotInbox)
        {
            _notificationDotInbox.gameObject.SetActive(false);
        }
    }

    private void OnInboxManagerCacheUpdated(List<InboxResponse> cache)
    {
        // The bool check on this is false once the component is destroyed, so a cache event that
        // arrives afterwards is ignored.
        if (this)
        {
            TryToDisplayInboxNotificationDot();
        }
    }


    public virtual void Show()
    {
        overlayManager.OpenOverlay(_myOverlayScreenGroup);
    }

    /// <summary>
    /// Closes only this overlay; while the first-time flow runs and a dialogue manager exists, its
    /// dialogue is unpaused.
    /// </summary>
    public void Dismiss()
    {
        overlayManager.CloseOverlay(_myOverlayScreenGroup);

        // Check to continue FTUE
        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            if (ManagerSingleton<DialogueManager>.instance)
            {
                ManagerSingleton<DialogueManager>.instance.PauseDialogue(false);
            }
        }
    }

    /// <summary>
    /// Force-closes the submenu before this menu, then applies the same first-time-flow dialogue
    /// unpause as Dismiss.
    /// </summary>
    public void DismissWithSubMenu(OverlayScreenGroup submenu)
    {
        overlayManager.ForceCloseOverlay(submenu);
        overlayManager.ForceCloseOverlay(_myOverlayScreenGroup);
        
        // Check to continue FTUE
        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            if (ManagerSingleton<DialogueManager>.instance)
            {
                ManagerSingleton<DialogueManager>.instance.PauseDialogue(false);
            }
        }
    }

    private System.Collections.IEnumerator GetInboxMessages()
    {
        // Get Messages (might be cached manager from previous calls, or from elsewhere-in-application, could be stale)
        yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
    }

    public static void OnDebugToggleChanged(bool newval) => ShowLegacySettings = newval;
    
    /// <summary>
    /// Read from PlayerPrefs on every access, so the choice persists between runs; the default 0
    /// selects the new settings screen.
    /// </summary>
    public static bool ShowLegacySettings
    {
        get => PlayerPrefs.GetInt(KEY_SHOW_LEGACY_SETTINGS, 0) != 0;
        set
        {
             int intValue = value ? 1 : 0; 
             PlayerPrefs.SetInt(KEY_SHOW_LEGACY_SETTINGS, intValue);
        }
    }

    /// <summary>
    /// Flips the stored flag and returns the new value as read back from PlayerPrefs.
    /// </summary>
    bool OnDebugToggleChanged()
    {
        ShowLegacySettings = !ShowLegacySettings;
        return ShowLegacySettings;
    }
    
    /// <summary>
    /// Uses the OverlayManager passed in, not the serialized field. In landscape the new settings
    /// screen blurs on open only while the first-time flow runs; otherwise its blur flag is left as
    /// it was.
    /// </summary>
    public void OnClickSettings(OverlayManager overlayManager)
    {
        if(ShowLegacySettings)
        {
            overlayManager.OpenOverlay(_oldSettingsController);
        }
        else
        {
            if (GameManager.IsLandscapeAspectRatio())
            {
                _newSettingsController.blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
            }
            overlayManager.OpenOverlay(_newSettingsController);
        }
    }

    public void OnClickNews()
    {
        Application.OpenURL(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(NEWS_LINK, "https://www.news.example/us/news/"));
    }

    public void OnClickLoginLogout()
    {
        Application.OpenURL("https://sso.login.example/sso/login");
    }

    public void OnClickSupport()
    {
        // Support and forum links open only when login data exists and consent_age equals "over"
        // exactly (ordinal, case-sensitive); otherwise the click does nothing.
        bool isMature = ManagerSingleton<LoginManager>.instance.loginData != null && ManagerSingleton<LoginManager>.instance.loginData.UserData.consent_age.Equals("over", System.StringComparison.Ordinal);
        if(isMature)
        {
            Application.OpenURL(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(SUPPORT_LINK, "https://support.example/hc/en-us/categories/card-game-live"));
        }    
    }

    public void OnClickForums()
    {
        bool isMature = ManagerSingleton<LoginManager>.instance.loginData != null && ManagerSingleton<LoginManager>.instance.loginData.UserData.consent_age.Equals("over", System.StringComparison.Ordinal);
        if (isMature)
        {
            Application.OpenURL(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(FORUMS_LINK, "http://www.customer-service.example/us/customer-service/"));
        }
    }

    public void OnClickTOS()
    {
        // Terms, privacy and about share one pattern: in landscape, blur follows the first-time
        // flag, then the overlay opens through the serialized manager.
        if (GameManager.IsLandscapeAspectRatio())
        {
            _tosController.blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
        }
        overlayManager.OpenOverlay(_tosController);
    }

    public void OnClickPrivacyPolicy()
    {
        if (GameManager.IsLandscapeAspectRatio())
        {
            _privacyController.blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
        }
        overlayManager.OpenOverlay(_privacyController);
    }

    public void OnClickAbout()
    {
        if (GameManager.IsLandscapeAspectRatio())
        {
            _aboutController.blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
        }
        overlayManager.OpenOverlay(_aboutController);
    }

    /// <summary>
    /// Lights the dot only if a successful HUB_MESSAGES response holds a message with receivedOn 0;
    /// other response types and failed responses are ignored. The break exits only the inner loop,
    /// so later responses are still scanned without changing the result.
    /// </summary>
    public void TryToDisplayInboxNotificationDot()
    {
        if (_notificationDotInbox)
        {
            bool hasMessage = false;
            List<InboxResponse> inboxResponses = ManagerSingleton<InboxManager>.instance.GetCachedInboxResponses();
            foreach (InboxResponse inboxResponse in inboxResponses)
            {
                if (inboxResponse.responseType == ResponseType.HUB_MESSAGES && inboxResponse.success)
                {
                    List<InboxMessageInfo> messageInfoList = inboxResponse.GetInboxData();
                    foreach (InboxMessageInfo inboxData in messageInfoList)
                    {
                        // iff the message has not been received
                        if (inboxData.receivedOn == 0)
                        {
                            hasMessage = true;
                            break;
                        }
                    }
                }
            }
            // Called every time, so the dot goes off once no unreceived message remains.
            _notificationDotInbox.gameObject.SetActive(hasMessage);
        }
    }
}

/// <summary>
/// Landscape variant that adds a show/hide toggle, a gated Show and a quit confirmation flow.
/// </summary>
public class HUBOverflowMenuController_L : HUBOverflowMenuController
{
    public void ToggleShowDismiss()
    {
        // This object's own active flag decides between closing and opening.
        if (gameObject.activeSelf)
        {
            Dismiss();
        }
        else
        {
            Show();
        }
    }

    public override void Show()
    {
        // Blur is set before the gate. Outside the first-time flow the menu opens only if the main
        // menu allows the top bar, and it closes every other overlay first; during the flow it
        // opens on top of whatever is shown.
        _myOverlayScreenGroup.blurOnOpen = ManagerSingleton<FTUEManager>.instance.runFTUE;
        if (!ManagerSingleton<FTUEManager>.instance.runFTUE && !ManagerSingleton<RainierManager>.instance._mainMenuController.IsTopBarAllowed())
            return;
        if (!ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            overlayManager.CloseAllOverlays();
        }
        overlayManager.OpenOverlay(_myOverlayScreenGroup);
    }

    public void OnClickQuitGame()
    {
        Button.ButtonClickedEvent confirm_quit = new Button.ButtonClickedEvent();
        confirm_quit.AddListener(CreateConfirmQuitButtonCallback());
        Button.ButtonClickedEvent cancel_quit = new Button.ButtonClickedEvent();
        cancel_quit.AddListener(CreateCancelQuitButtonCallback());

        // Two-button modal: No runs the cancel action and Yes quits; both buttons share the same
        // constructor arguments and differ only in label loc id and click event. The drawer body
        // is one message given by a loc id.
        ModalPopupSetupData ppopupSetupData = new(
            "quit_game_question",
            null,
            new List<BottomButtonSetup>
            {
                new(true, "global_close", true, null, null){ LabelLocID = "Global_No", OnClick = cancel_quit },
                new(true, "global_close", true, null, null){ LabelLocID = "Global_Yes", OnClick = confirm_quit }
            },
            new(false));

        List<ModalDrawerOption.ModalOptionSetupData> list = new()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData("overflow_quitconfirm", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId)
        };
        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(ppopupSetupData, list);
    }

    public UnityEngine.Events.UnityAction CreateConfirmQuitButtonCallback()
    {
        return () =>
        {
            // Application.Quit is ignored when running in the Unity editor.
            Application.Quit();
        };
    }

    public UnityEngine.Events.UnityAction CreateCancelQuitButtonCallback()
    {
        return () =>
        {

        };
    }
}
