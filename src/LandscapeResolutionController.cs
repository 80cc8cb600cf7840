/*
 * Keeps a landscape-only desktop resolution index and windowed flag in PlayerPrefs and applies
 * them through IScreen. Setup picks a default from the display height and then re-applies the
 * stored values. SetResolution stores the new values, resizes the screen, and can start a
 * confirmation dialog that receives the previous index and windowed flag.
 */
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
    Desktop Controller supporting multiple resolutions & window mode
 */
public class LandscapeResolutionController : IResolutionController {
    /// <summary>
    /// The same key strings as DebugLandscapeResolutionController, so both read and write one
    /// shared stored selection and windowed flag.
    /// </summary>
    private const string KeyResolutionSelected = "ResolutionManager.selected";
    private const string KEY_RESOLUTION_WINDOWED = "ResolutionManager.windowed";

    private readonly LANNOLIX.Letterboxing.SwallowNativeAPI _swallowNativeAPI;
    private readonly LANNOLIX.Coroutines.IUnmanagedCoroutineRunner _anywhereCoroutine;
    private readonly ResolutionManager _resolutionManager;
    private readonly IScreen _screen;
    private readonly IDisplay _display;
    private readonly UnityEngine.ILogger _logger;
    private int _defaultResolution = 0;
    private ResolutionManager.Res[] _supportedLandscapeResolutions = new ResolutionManager.Res[]
    {
        new ResolutionManager.Res(2560, 1440),          // 16:9
        new ResolutionManager.Res(1920, 1080),          // 16:9

        new ResolutionManager.Res(1600, 900),           // 16:9
        new ResolutionManager.Res(1366, 768),           // 16:9
        new ResolutionManager.Res(1280, 720),           // 16:9
    };

    public LandscapeResolutionController(LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, LANNOLIX.Coroutines.IUnmanagedCoroutineRunner anywhereCoroutine, ResolutionManager resolutionManager, IScreen screen, IDisplay display, UnityEngine.ILogger logger) {
        _swallowNativeAPI = swallowNativeAPI;
        _anywhereCoroutine = anywhereCoroutine;
        _resolutionManager = resolutionManager;
        _screen = screen;
        _display = display;
        _logger = logger;
    }

    public int selectedResolution {
        get { return PlayerPrefs.GetInt(KeyResolutionSelected, _defaultResolution); }
        set { PlayerPrefs.SetInt(KeyResolutionSelected, Mathf.Clamp(value, 0, supportedResolutions.Length - 1)); }
    }

    public bool isWindowed {
        get {
            // With no stored value, the default follows the screen's current mode.
            var badDefault = _screen.fullScreenMode == FullScreenMode.Windowed ? 1 : 0;
            return PlayerPrefs.GetInt(KEY_RESOLUTION_WINDOWED, badDefault) != 0;
        }
        set {
            var writeWindowed = value ? 1 : 0;
            PlayerPrefs.SetInt(KEY_RESOLUTION_WINDOWED, writeWindowed);
        }
    }

    public bool isPortrait {
        // Always false; the setter ignores writes, so SetResolution's portrait argument has no
        // effect.
        get { return false; }
        set { /* Do Nothing */ }
    }

    public ResolutionManager.Res[] supportedResolutions {
        get { return _supportedLandscapeResolutions; }
    }

    public void Setup() {
        _defaultResolution = GetDefaultResolutionByDisplay(_display.systemWidth, _display.systemHeight);
        // The default is computed first because the selectedResolution getter falls back to it;
        // passing the stored index back makes oldResolution equal selection, so no dialog starts.
        SetResolution(selectedResolution, isWindowed, isPortrait, true);
    }

    public void SetResolution(int selection, bool windowed, bool portrait = false, bool requireConfirmation = true, LANNOLIX.Commands.IParamCommand<int> onRevert = null) {
        var oldResolution = selectedResolution;
        // This is the stored windowed value, so a revert goes back to the
        // previous windowed state.
        var oldWindowable = isWindowed;
        var oldPortrait = isPortrait;

        // Out-of-range input is pinned to 0..4, e.g. 9 becomes 4 and -1 becomes 0.
        var selectedIndex = Mathf.Clamp(selection, 0, supportedResolutions.Length - 1);
        isPortrait = portrait;
        selectedResolution = selectedIndex;
        isWindowed = windowed;

        var res = GetCurrentResolution();
        FullScreenMode mode = isWindowed ? FullScreenMode.Windowed : FullScreenMode.ExclusiveFullScreen;
        _logger?.Log($"Set Resolution {res} {mode}");
        // The size and mode come from the stored values just written, so the screen matches what
        // the getters will report.
        _screen.SetResolution(res.width, res.height, mode);

        // Requires a coroutine runner, a resolution manager and a confirmation request, and
        // compares the unclamped selection with the previously stored index.
        if (_anywhereCoroutine != null && _resolutionManager && requireConfirmation && oldResolution != selection) {
            _anywhereCoroutine.StartCoroutine(_resolutionManager.ConfirmResolutionDialog(oldResolution, oldWindowable, oldPortrait, onRevert));
        }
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
        // Returns the first entry strictly shorter than the display: height 1440 gives index 1
        // (1920x1080), 1080 gives index 2 (1600x900), and 720 or less finds none and returns the
        // last index, 4.
        for (var i = 0; i < supportedResolutions.Length; ++i) {
            if (height > supportedResolutions[i].height) {
                return i;
            }
        }
        return supportedResolutions.Length - 1;
    }

    void RefreshResolutionPrintout(DebugLayover _debugLayover) {
        _anywhereCoroutine?.StartCoroutine(RefreshDirectoryMessage(_debugLayover));
    }

    /// <summary>
    /// Yields one frame before refreshing the active debug messages.
    /// </summary>
    IEnumerator RefreshDirectoryMessage(DebugLayover _debugLayover) {
        yield return null;
        if (_debugLayover && _debugLayover.EasyDebug) {
            _debugLayover.EasyDebug.RefreshActiveMessages();
        }
    }
}
