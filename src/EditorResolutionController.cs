/*
 * Stands in for platforms that cannot change resolution: it stores only a selected index under its
 * own key, always reports fullscreen, and infers portrait from the screen's current shape.
 */
using System.Xml.Xsl;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EditorResolutionController : IResolutionController {
    private const string KeyResolutionSelected = "UnityEditor::ResolutionManager.selected";

    private readonly LANNOLIX.Letterboxing.SwallowNativeAPI _swallowNativeAPI;
    private readonly IScreen _screen;
    private readonly UnityEngine.ILogger _logger;

    private ResolutionManager.Res[] _supportedLandscapeResolutions = new ResolutionManager.Res[]
    {
        new ResolutionManager.Res(2560, 1440),          // 16:9
        new ResolutionManager.Res(1920, 1080),          // 16:9

        new ResolutionManager.Res(1600, 900),           // 16:9
        new ResolutionManager.Res(1366, 768),           // 16:9
        new ResolutionManager.Res(1280, 720),           // 16:9
    };

    public EditorResolutionController(LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, IScreen screen, UnityEngine.ILogger logger) {
        _swallowNativeAPI = swallowNativeAPI;
        _screen = screen;
        _logger = logger;
    }

    public int selectedResolution {
        // Defaults to index 1 (1920x1080), the same value GetDefaultResolutionByDisplay returns.
        get { return PlayerPrefs.GetInt(KeyResolutionSelected, 1); }
        set { PlayerPrefs.SetInt(KeyResolutionSelected, Mathf.Clamp(value, 0, supportedResolutions.Length - 1)); }
    }

    public bool isWindowed {
        get { return false; }
        set { /* Do Nothing */ }
    }

    public bool isPortrait {
        get { return !IsLandscapeAspectRatio(); }
        set { /* Do Nothing */ }
    }

    bool IsLandscapeAspectRatio() {
        const float landscapeDivisor = 1f;
        // A width/height ratio of at least 1 counts as landscape: 1280x720 gives about 1.78
        // (landscape), 720x1280 about 0.56 (portrait), and a square screen counts as landscape.
        var aspectRatio = (float) _screen.width / _screen.height;
        return aspectRatio >= landscapeDivisor;
    }

    public ResolutionManager.Res[] supportedResolutions {
        // Always the landscape list, even when isPortrait reports true.
        get { return _supportedLandscapeResolutions; }
    }

    public void Setup() {

    }

    public void SetResolution(int selection, bool windowed, bool portrait = false, bool requireConfirmation = true, LANNOLIX.Commands.IParamCommand<int> onRevert = null) {
        // Only the index is persisted; the windowed and portrait setters ignore their values and
        // the screen is never resized.
        selectedResolution = Mathf.Clamp(selection, 0, supportedResolutions.Length - 1);
        isWindowed = windowed;
        isPortrait = portrait;

        _logger?.Log("Cannot Set Resolution on this platform.");
    }

    public void AddDebugCommands(DebugLayover debugLayover) {
        if (!debugLayover) {
            return;
        }
    }

    public ResolutionManager.Res GetCurrentResolution() {
        return supportedResolutions[selectedResolution];
    }

    public void GetResolution(out int selection, out bool windowed) {
        selection = selectedResolution;
        windowed = isWindowed;
    }

    public int GetDefaultResolutionByDisplay(int width, int height) {
        return 1;
    }
}
