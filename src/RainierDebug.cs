/*
 * Static logging wrappers that filter messages by severity and category using flags stored in
 * PlayerPrefs, then forward them to the log backend with the category passed as an int. Initialize
 * runs lazily, on the first log call or in Start, and only once; it loads the three severity
 * switches and one switch per category, and registers each category state with the backend. The
 * log methods carry a Conditional attribute, so call sites compile to nothing unless ENABLE_LOG is
 * defined. OnToggleChanged writes a category change to PlayerPrefs and to the in-memory array, so
 * the setting survives into later sessions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class to log stuff to console.
/// </summary>
public class RainierDebug : MatchComponent
{
    /// <summary>
    /// Indexed by a category's position in the enum value list, holding whether that category is
    /// currently logged; it stays null until Initialize runs.
    /// </summary>
    static bool[] logLayersActive;

    static bool initialized;

    private static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        // Set before any prefs are read, so a nested call made while loading returns at once
        // instead of loading twice.
        initialized = true;

        DebugLog = Convert.ToBoolean(PlayerPrefs.GetInt("DebugLog", 1));
        DebugWarning = Convert.ToBoolean(PlayerPrefs.GetInt("DebugWarning", 1));
        DebugError = Convert.ToBoolean(PlayerPrefs.GetInt("DebugError", 1));

        var categories = (RainierLogType[])Enum.GetValues(typeof(RainierLogType));
        logLayersActive = new bool[categories.Length];
        string logs = "";
        for (int i = 0; i < categories.Length; i++)
        {
            // The pref key is the enum name plus "Logs", for example UI becomes "UILogs"; when no
            // pref is stored, categories listed in defaultZero start off and every other category
            // starts on.
            logLayersActive[i] = Convert.ToBoolean(PlayerPrefs.GetInt(categories[i] + "Logs", defaultZero.Contains(categories[i]) ? 0 : 1));
            LANNOLIXLog.ToggleKey(i, logLayersActive[i]);
            if (logLayersActive[i])
            {
                logs += categories[i] + ",";
            }
        }
        // Prints the enabled categories as one comma-separated line, which keeps a trailing comma.
        UnityEngine.Debug.Log("RainierDebug Active Logs: " + logs);
    }

    static bool DebugLog = true;
    static bool DebugWarning = true;
    static bool DebugError = true;

    //logs to be shut off by default
    static RainierLogType[] defaultZero = new RainierLogType[] { RainierLogType.INTERACTIONS, RainierLogType.CARD_MOVEMENT, RainierLogType.HAND, RainierLogType.CARD, RainierLogType.UI, RainierLogType.TEST,
        RainierLogType.GAMEOBJECT, RainierLogType.AVATAR, RainierLogType.DECK, RainierLogType.AUDIO, RainierLogType.REQUESTQUEUE, RainierLogType.PROGRESSION,
        RainierLogType.RESOURCES, RainierLogType.MATCHLOGIC, RainierLogType.PERFORMANCE, RainierLogType.INBOX };

    [Conditional("ENABLE_LOG")]
    public static void Log(string message, RainierLogType category = RainierLogType.DEFAULT)
    {
        Initialize();
        if (DebugLog)
        {
            LANNOLIXLog.Log(message, (int)category);
        }
    }

    [Conditional("ENABLE_LOG")]
    public static void LogWarning(string message, RainierLogType category = RainierLogType.DEFAULT)
    {
        Initialize();
        if (DebugWarning)
        {
            LANNOLIXLog.LogWarning(message, (int)category);
        }
    }

    [Conditional("ENABLE_LOG")]
    public static void LogError(string message, RainierLogType category = RainierLogType.DEFAULT)
    {
        Initialize();
        if (DebugError)
        {
            LANNOLIXLog.LogError(message, (int)category);
        }
    }

    private IEnumerator Start()
    {
        yield return null;
        Initialize();
        // Waits one frame, then sets the asset bundle system's log level by casting the stored
        // int, with 3 used when no pref exists.
        LANNOLIX.AssetBundleSystem.AssetBundleSettings.instance.logLevel = (LANNOLIX.AssetBundleSystem.AssetBundleLogLevel)PlayerPrefs.GetInt("AssetBundleLogLevel", 3);
    }

    void OnToggleChanged(RainierLogType category, bool newVal)
    {
        // Uses the same key format that Initialize reads, storing 1 or 0.
        PlayerPrefs.SetInt(category + "Logs", Convert.ToInt32(newVal));
        // Indexes by enum value, so Initialize must have run first or the array is still null.
        logLayersActive[(int)category] = newVal;
        LANNOLIXLog.ToggleKey((int)category, newVal);
    }
}
