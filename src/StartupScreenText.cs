/*
 * Drives the text and popups of the startup screen. Loading progress is shown by picking a
 * localization key from the step number and formatting it with the step and the total; version
 * text comes from GameVersionInfo. Error, notice and forced-update popups open through a
 * SimpleMessage, with text from StartupLocalization and switches read as strings from
 * GameSettingsEndpoint. The forced-update path can start an external updater process, built from
 * paths under Application.dataPath, and then quit the app.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LANNOLIX.Build;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;

public class StartupScreenText : MonoBehaviour
{
    [SerializeField] TMPro.TextMeshProUGUI versionText;
    [SerializeField] TMPro.TextMeshProUGUI loadingText;
    [SerializeField] int totalLoadSteps;
    [SerializeField] SimpleMessage _simpleMessage;
    [SerializeField] public StartupLocalization _startupLoc;

    /// <summary>
    /// Counts UpdateLoadString calls, capped at totalLoadSteps and set to it on the final call.
    /// </summary>
    private int currentLoadStep = 0;
    /// <summary>
    /// Set by the first ShowErrorPopup call and never cleared in this class, so only one error
    /// popup is shown.
    /// </summary>
    private bool errorPopupUp = false;

    void Start()
    {
        if (_startupLoc)
        {
            // A stored value of 1 turns on showing localization IDs; a missing key or any other
            // value turns it off.
            _startupLoc.DisplayLocIDs = PlayerPrefs.GetInt("LocalizationBootstrapper.DisplayLocIDs", 0) == 1;
        }
    }

    public void SetVersionText()
    {
        versionText.SetText(GameVersionInfo.instance.GetGameVersion());
    }
    
    public void SetVersionTextWithUser(string user)
    {
        versionText.SetText(user + "\n" + GameVersionInfo.instance.GetGameVersion());
    }

    public void SetTotalSteps(int totalSteps)
    {
        totalLoadSteps = totalSteps;
    }

    /// <summary>
    /// The key is chosen from the step as passed, before a final call overwrites the step with the
    /// total. The localized string gets {0} as the step and {1} as the total; e.g. step 10 of 40
    /// uses loading_screen_2 formatted with 10 and 40.
    /// </summary>
    public void UpdateLoadString(int step = 0, bool final = false)
    {
        string loadString = GetLoadingText(step, final);
        if (final)
        {
            step = totalLoadSteps;
            currentLoadStep = totalLoadSteps;
        }

        if (currentLoadStep < totalLoadSteps)
        {
            ++currentLoadStep;
        }

        string locString = _startupLoc.GetString(loadString);

        loadingText.text = string.Format(locString, step, totalLoadSteps);
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are compiled away unless
    /// ENABLE_DEBUG is defined.
    /// </summary>
    [Conditional("ENABLE_DEBUG")]
    public void CONDITIONAL_AppendManagerNameToLoadString(List<Tuple<int, ManagerBase>> loadingManagers)
    {
        if (loadingManagers.Count == 0) { return; }

        // Appends the loading managers' names, minus any (Clone) suffix, as a comma-separated list
        // in smaller text on a new line; an empty list adds nothing.
        loadingText.text += "<size=70%>\n[ENABLE_DEBUG: " + loadingManagers[0].Item2.name.Replace("(Clone)", "");

        for (int i = 1; i < loadingManagers.Count; i++)
        {
            loadingText.text += ", " + loadingManagers[i].Item2.name.Replace("(Clone)", "");
        }

        loadingText.text += "]</size>";
    }

    /// <summary>
    /// Steps map to keys by ascending thresholds: below 7, 7 to 14, 15 to 18, 19 to 21, 22 to 23,
    /// 24 to 31, then 32 and above. E.g. step 20 gives loading_screen_7; negative steps fall into
    /// the first band.
    /// </summary>
    string GetLoadingText(int step, bool isFinal)
    {
        if(isFinal)
        {
            return "loading_screen_4";
        }
        else if(step < 7)
        {
            return "loading_screen_3";
        }
        else if(step < 15)
        {
            return "loading_screen_2";
        }
        else if(step < 19)
        {
            return "loading_screen_1";
        }
        else if(step < 22)
        {
            return "loading_screen_7";
        }
        else if(step < 24)
        {
            return "loading_screen_8";
        }
        else if(step < 32)
        {
            return "loading_screen_6";
        }
        return "loading_screen_5"; 
    }

    /// <summary>
    /// The message defaults to the failed-load text with errorCode inserted, replaced by the
    /// localized errorMessage when that lookup is non-empty. RETRY gives a restart button and QUIT
    /// a quit button; any other value uses the key Undefined with the restart action. The header
    /// key defaults to global_error.
    /// </summary>
    public void ShowErrorPopup(string errorCode, string errorMessage, ManagerBase.BehaviorOnError behaviorOnError, string locale = "", string optionalHeaderLocId = "")
    {
        if(errorPopupUp) { return; }
        errorPopupUp = true;

        string messageText = string.Format(_startupLoc.GetString("app_error_failed_load"), errorCode);
        
        string prelocalizedText = _startupLoc.GetString(errorMessage, locale);
        if(!string.IsNullOrEmpty(prelocalizedText))
        {
            messageText = prelocalizedText ?? "";
        }

        string buttonTextId;
        UnityEngine.Events.UnityAction buttonTextAction;
        switch (behaviorOnError)
        {
            case ManagerBase.BehaviorOnError.RETRY:
                buttonTextId = "global_retry";
                buttonTextAction = ManagerSingleton<GameManager>.instance.RestartProject;
                break;
            case ManagerBase.BehaviorOnError.QUIT:
                buttonTextId = "overflow_quit";
                buttonTextAction = ManagerSingleton<GameManager>.instance.QuitGame;
                break;
            default:
                buttonTextId = "Undefined";
                buttonTextAction = ManagerSingleton<GameManager>.instance.RestartProject;
                break;
        }

        string headerLocId = string.IsNullOrEmpty(optionalHeaderLocId) ? "global_error" : optionalHeaderLocId;
        string headerText = _startupLoc.GetString(headerLocId);
        string errorMessageText = _startupLoc.GetString(buttonTextId, locale);

        _simpleMessage.OpenNewMessage(headerText,
            messageText,
            errorMessageText,
            buttonTextAction);
    }

    public void ShowConnectionErrorPopup()
    {
        // Retry-only popup whose text includes GameManager's current errorCode.
        _simpleMessage.OpenNewMessage(_startupLoc.GetString("global_error"),
            string.Format(_startupLoc.GetString("app_error_connection"), ManagerSingleton<GameManager>.instance.errorCode),
            _startupLoc.GetString("global_retry"),
            ManagerSingleton<GameManager>.instance.RestartProject);
    }

    /// <summary>
    /// Shows a notice only when the setting prefix_message equals true, and returns whether it did.
    /// Text priority: prefix_message_override if set; otherwise the localized prefix_message_id,
    /// formatted with prefix_message_args split on plus signs when those are present. E.g. args 3+5
    /// fill {0} with 3 and {1} with 5.
    /// </summary>
    public bool ShowStartupMessage(string messagePrefix, UnityEngine.Events.UnityAction close)
    {
        if (ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(messagePrefix + "_message", "false") == "true")
        {
            // A missing _message_continue setting counts as true, giving an OK button that calls
            // close.
            bool hasContinue = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(messagePrefix + "_message_continue", "true") == "true";
            string title = _startupLoc.GetString("global_notice");
            string continueMessage = "";

            if (hasContinue)
            {
                continueMessage = _startupLoc.GetString("global_ok");
            }
            else
            {
                continueMessage = _startupLoc.GetString("overflow_quit");
            }

            string locString = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(messagePrefix + "_message_id", "");
            string finalMessageOverride = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(messagePrefix + "_message_override", "");
            string[] messageArgs = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(messagePrefix + "_message_args", "").Split('+');

            // Splitting an empty string yields one empty element, so messageArgs[0] is empty when
            // no args are set.
            if (string.IsNullOrEmpty(finalMessageOverride) && string.IsNullOrEmpty(messageArgs[0]))
            {
                finalMessageOverride = _startupLoc.GetString(locString);
            }
            else if(string.IsNullOrEmpty(finalMessageOverride))
            {
                string formatString = _startupLoc.GetString(locString);
                finalMessageOverride = string.Format(formatString, messageArgs);
            }

            if (hasContinue)
            {
                _simpleMessage.OpenNewMessage(title, finalMessageOverride, continueMessage, close);
            }
            else
            {
                // Without continue the button quits the application; RestartProject is passed as a
                // further callback.
                _simpleMessage.OpenNewMessage(title, finalMessageOverride, continueMessage,
                    delegate
                    {
                        Application.Quit();
                    },
                    ManagerSingleton<GameManager>.instance.RestartProject);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true whenever forceupdate is true. The button then runs the updater if a manifest
    /// URL is set, else opens the store link if that is set, else just continues with no action.
    /// </summary>
    public bool ShowForceUpdateMessage()
    {
        if (ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("forceupdate", "false") == "true")
        {
            if (!string.IsNullOrEmpty(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("updatermanifest", "")))
            {
                _simpleMessage.OpenNewMessage(_startupLoc.GetString("app_update_now"), _startupLoc.GetString("app_update_available"), _startupLoc.GetString("app_update_now"),
                    delegate
                    {
                        OpenAppUpdater();
                    },
                    null, false);
            }
            else if (!string.IsNullOrEmpty(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("storelink", "")))
            {
                _simpleMessage.OpenNewMessage(_startupLoc.GetString("app_update_now"), _startupLoc.GetString("app_update_available"), _startupLoc.GetString("app_update_now"),
                    delegate
                    {
                        OpenStoreLink();
                    },
                    null, false);
            }
            else
            {
                _simpleMessage.OpenNewMessage(_startupLoc.GetString("app_update_now"), _startupLoc.GetString("app_update_available"), _startupLoc.GetString("global_continue"), null, null, false);
            }

            return true;
        }

        return false;
    }

    private void OpenStoreLink()
    {
        Application.OpenURL(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("storelink", ""));
    }

    /// <summary>
    /// Removes double quotes so a value cannot end the quoted command-line argument early; null
    /// stays null.
    /// </summary>
    private static string StripQuotes(string value)
    {
        return value == null ? null : value.Replace("\"", string.Empty);
    }

    void OpenAppUpdater()
    {
        string updaterManifestUrl = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("updatermanifest", "");
        // Returns without effect when no manifest URL is configured.
        if (string.IsNullOrEmpty(updaterManifestUrl)) { return; }
        
        string supportUrl = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("support_url", "");
        string updaterPath = string.Empty;
        string updaterProcessPath = string.Empty;
        string launchPath = string.Empty;
        string installPath = string.Empty;
        string commandLine = string.Empty;

        // get the app install location
        // on Mac, that is the folder that holds the foo.app folder
        // which in our case is the one that holds "CardGame.app" and our folder of Updaters, "Resources"
        installPath = Path.GetFullPath(Application.dataPath + "/../");

        // ignore path will be a relative path to the updater
        updaterPath = Path.Combine("/Resources", "Updater/" + GameVersionInfo.instance.appPatcherVersion + "/Updater.app");

        // choose to run the already-downloaded .app
        // full path will look something like this:
        // .../CardGame.app/Contents/Resources/Data/Resources/Updater/0.0.26036/Updater.app/Contents/MacOS/Updater
        updaterProcessPath = Path.Combine(Application.dataPath, "Resources/Updater/" + GameVersionInfo.instance.appPatcherVersion + "/Updater.app/Contents/MacOS/Updater");

        // full path to our executable; weirdly, we need to reach OUTSIDE the updater.app to do this
        launchPath = Path.Combine(Application.dataPath, "MacOS/" + Application.productName);

        // Each URL or path is wrapped in quotes after its own quotes are stripped; the locale is
        // passed unquoted.
        commandLine = "--manifestUrl \"" + StripQuotes(updaterManifestUrl)
            + "\" --locale " + LocalizationManager.Instance.GetCurrentLanguage()
            + " --supportUrl \"" + StripQuotes(supportUrl)
            + "\" --installPath \"" + StripQuotes(installPath)
            + "\" --ignorePath \"" + StripQuotes(updaterPath)
            + "\" --launchAppAt \"" + StripQuotes(launchPath)
            + "\"";

        string cleanupVersions = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("updatercleanup", "0");
        // The default 0 means --cleanup is added unless the setting is present but empty.
        if (!string.IsNullOrEmpty(cleanupVersions))
        {
            commandLine += " --cleanup \"" + StripQuotes(cleanupVersions) + "\"";
        }

        try
        {
            // The app quits only when a process object comes back; if Process.Start throws, the
            // exception is ignored and the app keeps running.
            System.Diagnostics.Process p = Process.Start(updaterProcessPath, commandLine);
            if (p != null)
            {
                // Let the updater own logging its stdout and stderr
                Application.Quit();
            }
        }
        catch (Exception)
        {
        }
    }

}
