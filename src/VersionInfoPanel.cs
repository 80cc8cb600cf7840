using System.Collections;
using LANNOLIX.Build;
using TMPro;
using UnityEngine;

/// <summary>
/// Panel for display of game version info through the debug nav system.<br/>
/// </summary>
public class VersionInfoPanel : DebugLayoverPanel
{
    [SerializeField][Tooltip("What TMPro object do you want to show version info?")]
    TextMeshProUGUI versionInfoDisplay;

    protected override void Show_Custom() 
    {
        // When server info is not ready yet, the client version is shown while a coroutine waits
        // for the server.
        if (!ServerVersionInfo.IsAvailable) 
        {
            ApplyWaitingText();
            StartCoroutine(ShowVersionInfoWhenAvailable());
            return;
        }
        ApplyServerVersionText();
    }

    /// <summary>
    /// Shows default client version info while we wait for versions from server
    /// </summary>
    void ApplyWaitingText() => versionInfoDisplay.SetText($"{GetDefaultVersionText()}\nAwaiting full version info from server...");

    /// <summary>
    /// Post process client version info with server version info
    /// </summary>
    void ApplyServerVersionText() => versionInfoDisplay.SetText(GetDetailedGameVersionText());

    /// <summary>
    /// Waits on our server version info to populate and then renders versions
    /// </summary>
    IEnumerator ShowVersionInfoWhenAvailable()
    {
        while(!ServerVersionInfo.IsAvailable) yield return null;
        ApplyServerVersionText();
    }

    /// <summary>
    /// Get full client/server version info from game version info singleton
    /// </summary>
    static string GetDetailedGameVersionText() => ServerVersionInfo.ConcatServiceInfoToDescription() + GetDefaultVersionText();

    /// <summary>
    /// Get all available client build info from game version info singleton
    /// </summary>
    static string GetDefaultVersionText() => GameVersionInfo.instance.GetGameVersion();

    /// <summary>
    /// Copy version text to clip board, so non-technical persons can post it in bugs
    /// </summary>
    public void CopyTextToClipboard() => versionInfoDisplay.text.CopyToClipboard();

    public void Refresh()
    {
        if (ServerVersionInfo.IsAvailable) 
        {
            ApplyServerVersionText();
            return;
        }
        ApplyWaitingText();
    }
}
