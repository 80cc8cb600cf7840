/*
 * Startup manager that holds loading until the remote game settings are in hand. Initialize checks
 * connectivity, downloads the settings JSON with up to three tries and stores its entries under
 * lowercase keys. It then refreshes the tou_ and privacy_ text files when needed, shows any
 * forced-update or startup popup, and applies or clears the server redirect. GetValue serves every
 * lookup, preferring platform- and language-specific keys; before ParseConfig runs the dictionary
 * is empty, so it returns the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using LANNOLIX.Build;
using LANNOLIX.EndpointConfigs;
using LANNOLIX.Localization;
using LANNOLIX.NetworkSystem;
using LANNOLIX.PTCS;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class GameSettingsEndpoint : ManagerSingleton<GameSettingsEndpoint>
{
    private string urlEndpoint = "";

    public override List<Type> Dependencies
    {
        get
        {
            return new List<Type> { typeof(LocalizationBootstrapper) };
        }
    }
    // The connection, forced-update and notice popups wait for the player; the downloads time out on their own.
    public override bool IgnoreTimeout => true;
    /// <summary>
    /// Set while the prestartup popup is open; the popup's close callback clears it, which ends the
    /// wait loop in Initialize.
    /// </summary>
    [NonSerialized]
    public bool waitingForPopup = false;
    /// <summary>
    /// Keys are stored lowercase and GetValue lowercases every candidate, so lookups ignore case.
    /// </summary>
    private Dictionary<string, string> settingsEntries = new Dictionary<string, string>();
    [NonSerialized]
    public string touLocalPath = "";
    [NonSerialized]
    public string privacyLocalPath = "";
    [NonSerialized]
    public string countryCode = "none";

    protected override IEnumerator Initialize()
    {
        // First check for an internet connection. If there is none, show the connection error popup and stop loading.
        yield return NetworkHandler.instance.CheckInternetConnection();
        // With no connection the popup is shown and the coroutine yields forever, so startup never
        // gets past this manager.
        if (!NetworkHandler.instance.IsConnectedToInternet())
        {
            GameManager.instance.startupScreenText.ShowConnectionErrorPopup();
            while (true)
            {
                yield return null;
            }
        }
        urlEndpoint = GameSettingsEndpointSettings.instance.GetConfigPath();

        bool succesful = false;

        //Attempt it 3 times
        for (int i = 0; i < 3; i++)
        {
            // Each try builds a fresh request with the shared headers and a 20-second timeout, and
            // disposes it on both outcomes.
            UnityWebRequest www = UnityWebRequest.Get(urlEndpoint);

            var headers = _Rainier.Scripts.Network.HttpHeaderProviderFactory.GetProvider(new HashSet<string>()).GetHeaders();
            foreach (var header in headers) www.SetRequestHeader(header.Key, header.Value);

            www.timeout = 20;
            yield return www.SendWebRequest();
            if (www.isHttpError || www.isNetworkError)
            {
                Debug.LogError("Error downloading game settings at " + urlEndpoint + " : " + www.error);
                succesful = false;
                www.Dispose();
                // The pause grows with the try index: 0, then 0.5, then 1 second, the last one
                // after the final failure.
                yield return new WaitForSeconds(0.5f * i);
            }
            else
            {
                succesful = true;
                ParseConfig(www.downloadHandler.text);
                www.Dispose();
                break;
            }
        }
        if (!succesful)
        {
            // After three failures the error flag is set and none of the later steps run.
            hasError = true;
            yield break;
        }

        // DownloadLegal reads legal_editdate and legal_path, so it has to run after the settings
        // are parsed.
        yield return DownloadLegal();
        // A forced update stops startup for good by yielding forever.
        if (GameManager.instance.startupScreenText.ShowForceUpdateMessage())
        {
            while (true)
            {
                yield return null;
            }
        }
        // The flag is set only when ShowStartupMessage reports a popup; its callback clears the
        // flag, and the loop polls it each frame.
        if (GameManager.instance.startupScreenText.ShowStartupMessage("prestartup", () => { waitingForPopup = false; }))
        {
            waitingForPopup = true;
            while (waitingForPopup)
            {
                yield return null;
            }
        }
        // Redirect values override the server environment, with the base values kept for any field
        // missing from settings; the abbreviation becomes base->target, e.g. "A->B".
        if (GetValue("env_redirect_enabled", "") == "true")
        {
            GameVersionInfo.instance.OverrideActiveServerEnvValues(
                GetValue("env_redirect_name", GameVersionInfo.instance.GetBaseServerEnv().envName),
                GameVersionInfo.instance.GetBaseServerEnv().abbreviation + "->" + GetValue("env_redirect_abbreviation", GameVersionInfo.instance.GetBaseServerEnv().abbreviation),
                GetValue("env_redirect_apipath", GameVersionInfo.instance.GetBaseServerEnv().apiPath),
                GetValue("env_redirect_contentpath", GameVersionInfo.instance.GetBaseServerEnv().contentPath));
            PTCSUtils.overrideAuthUrl = GetValue("env_redirect_authurl", "");
            PTCSUtils.overrideLoginUrl = GetValue("env_redirect_loginurl", "");
            PTCSUtils.overrideAudienceValues = GetValue("env_redirect_audiencevalues", "");
        }
        else
        {
            // Without a redirect every override is cleared, so none carries over from an earlier
            // state.
            GameVersionInfo.instance.ClearOverrideActiveServer();
            PTCSUtils.overrideAuthUrl = "";
            PTCSUtils.overrideLoginUrl = "";
            PTCSUtils.overrideAudienceValues = "";
        }
        GameManager.instance.startupScreenText.SetVersionText();
        yield break;
    }

    private void ParseConfig(string json)
    {
        var data = JObject.Parse(json);
        // Expects an object whose "data" member maps keys to string values.
        var settings = data["data"].ToObject<Dictionary<string, string>>();
        foreach (var key in settings.Keys)
        {
            // Dictionary.Add throws on a key that repeats once lowercased.
            settingsEntries.Add(key.ToLower(), settings[key]);
        }
    }

    /// <summary>
    /// Tries keys from most to least specific: platform_key_language, platform_key, key_country,
    /// key_language, then key, all lowercased, with editor platforms counted as their player. E.g.
    /// "legal_path" in the Windows editor with language "en" and country "none" tries
    /// windowsplayer_legal_path_en, windowsplayer_legal_path, legal_path_none, legal_path_en, then
    /// legal_path.
    /// </summary>
    public string GetValue(string keyBase, string defaultValue = "")
    {
        string platformString = Application.platform.ToString();
        string language = "en";
        if (LocalizationManager.Instance != null) language = LocalizationManager.Instance.GetCurrentLanguage();

        if (string.Equals(platformString, RuntimePlatform.OSXEditor.ToString(), StringComparison.Ordinal)) platformString = RuntimePlatform.OSXPlayer.ToString();
        if (string.Equals(platformString, RuntimePlatform.WindowsEditor.ToString(), StringComparison.Ordinal)) platformString = RuntimePlatform.WindowsPlayer.ToString();

        string platformOnly = platformString + "_" + keyBase;
        string languageOnly = keyBase + "_" + language;
        string platformAndLanguage = platformString + "_" + languageOnly;
        string regionOnly = keyBase + "_" + countryCode;

        string returnValue;
        if (!settingsEntries.TryGetValue(platformAndLanguage.ToLower(), out returnValue))
        {
            if (!settingsEntries.TryGetValue(platformOnly.ToLower(), out returnValue))
            {
                if (!settingsEntries.TryGetValue(regionOnly.ToLower(), out returnValue))
                {
                    if (!settingsEntries.TryGetValue(languageOnly.ToLower(), out returnValue))
                    {
                        if (!settingsEntries.TryGetValue(keyBase.ToLower(), out returnValue))
                        {
                            returnValue = defaultValue;
                        }
                    }
                }
            }
        }

        string s3PathReplace = "https://s3-us-west-2.amazonaws.com/sample-content-bucket/";
        // On a devicefarm environment, a value containing the fixed S3 prefix loses its first
        // prefix-length characters, which is the prefix itself when the value starts with it, and
        // the rest goes to EndpointManager.GetS3Endpoint.
        if (!string.IsNullOrEmpty(returnValue) && returnValue.Contains(s3PathReplace) && EndpointManager.CurrentServerEnv.Contains("devicefarm"))
        {
            returnValue = returnValue.Substring(s3PathReplace.Length);
            returnValue = EndpointManager.GetS3Endpoint(returnValue);
        }
        return returnValue;
    }

    //If the app doesn't have internet the delays in this coroutine can put game load times drastically off.
    //instead it is being changed to only redownload when the legal_editdate is newer than what we have locally, or we have no local file.
    public IEnumerator DownloadLegal()
    {
        // ParseExact with "M/d/yyyy" throws FormatException on an empty or differently formatted
        // date, so the settings must supply legal_editdate in that form.
        string webLegalDateText = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("legal_editdate", "");
        // With no stored date, the default 1/1/2000 makes any later web date trigger a download.
        string localLegalDateText = PlayerPrefs.GetString("legalDate", "1/1/2000");
        DateTime webLegalDate = DateTime.ParseExact(webLegalDateText, "M/d/yyyy", CultureInfo.InvariantCulture);
        DateTime localLegalData = DateTime.ParseExact(localLegalDateText, "M/d/yyyy", CultureInfo.InvariantCulture);
        string languageOverride = LocalizationManager.Instance.GetSubstitutionLanguage("web_endpoint").ToLower();

        touLocalPath = Path.Combine(Application.persistentDataPath, "tou_" + languageOverride + ".txt");
        int tlcount = 0;
        if (File.Exists(touLocalPath))
        {
            // A missing file counts as zero lines.
            tlcount = File.ReadAllLines(touLocalPath).Length;
        }

        privacyLocalPath = Path.Combine(Application.persistentDataPath, "privacy_" + languageOverride + ".txt");
        int plcount = 0;
        if (File.Exists(privacyLocalPath))
        {
            plcount = File.ReadAllLines(privacyLocalPath).Length;
        }

        // Downloads when the web date is newer or either file has at most one line; e.g. a stored
        // 3/1/2020 against a web 5/1/2020 fetches both files.
        if (localLegalData < webLegalDate || tlcount <= 1 || plcount <= 1)
        {
            String content = GetValue("legal_path", "");
            bool touSaved = false, privacySaved = false;
            // File names are appended straight to legal_path, so that value has to end with a path
            // separator.
            string touWebPath = GetValue("legal_path", "") + "tou_" + languageOverride + ".txt";
            string privacyWebPath = GetValue("legal_path", "") + "privacy_" + languageOverride + ".txt";

            //Attempt it 3 times
            for (int i = 0; i < 3; i++)
            {
                // Unlike the settings download, these retries have no pause between them.
                UnityWebRequest www = UnityWebRequest.Get(touWebPath);

                var headers = _Rainier.Scripts.Network.HttpHeaderProviderFactory.GetProvider(new HashSet<string>()).GetHeaders();
                foreach (var header in headers) www.SetRequestHeader(header.Key, header.Value);

                www.timeout = 20;
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogError("Error downloading tou: " + www.error);
                    www.Dispose();
                }
                else
                {
                    // The file is overwritten only on success, so a failed refresh keeps the older
                    // copy.
                    File.WriteAllText(touLocalPath, www.downloadHandler.text);
                    touSaved = true;
                    www.Dispose();
                    break;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                UnityWebRequest www = UnityWebRequest.Get(privacyWebPath);

                var headers = _Rainier.Scripts.Network.HttpHeaderProviderFactory.GetProvider(new HashSet<string>()).GetHeaders();
                foreach (var header in headers) www.SetRequestHeader(header.Key, header.Value);

                www.timeout = 20;
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogError("Error downloading privacy: " + www.error);
                    www.Dispose();
                }
                else
                {
                    File.WriteAllText(privacyLocalPath, www.downloadHandler.text);
                    privacySaved = true;
                    www.Dispose();
                    break;
                }
            }

            // The date is stored only when both files were saved. The line-count check also forces a
            // retry when a file is missing or has at most one line.
            if (touSaved && privacySaved) PlayerPrefs.SetString("legalDate", webLegalDateText);
        }

    }
}
