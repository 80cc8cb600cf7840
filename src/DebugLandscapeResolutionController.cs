/*
 * Keeps the desktop resolution choice, windowed flag and portrait flag in PlayerPrefs, and applies
 * them to the screen through the injected IScreen. The resolution list switches between a
 * landscape set and a desktop portrait set depending on the stored portrait flag. Setup works out
 * a display-based default and then re-applies the stored settings. SetResolution writes the new
 * values first, reads them back to size the screen, restarts the project when the orientation
 * flips, and can start a confirmation dialog that receives the previous values.
 */
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
    Desktop & WebGL Controller supporting multiple resolutions & window mode
 */
public class DebugLandscapeResolutionController : IResolutionController {
    /// <summary>
    /// The selected and windowed keys are the same strings LandscapeResolutionController uses, so
    /// the two controllers read and write the same stored values.
    /// </summary>
    private const string KeyResolutionSelected = "ResolutionManager.selected";
    private const string KeyResolutionWindowed = "ResolutionManager.windowed";
    private const string KeyResolutionPortrait = "ResolutionManager.portrait";

    private readonly LANNOLIX.Letterboxing.SwallowNativeAPI _swallowNativeAPI;
    private readonly LANNOLIX.Coroutines.IUnmanagedCoroutineRunner _anywhereCoroutine;
    private readonly GameManager _gameManager;
    private readonly ResolutionManager _resolutionManager;
    private readonly IScreen _screen;
    private readonly IDisplay _display;
    private readonly UnityEngine.ILogger _logger;
    /// <summary>
    /// Fallback index that selectedResolution returns while nothing is stored; it stays 0 until
    /// Setup computes it from the display.
    /// </summary>
    private int _defaultResolution = 0;

    private ResolutionManager.Res[] _supportedLandscapeResolutions = new ResolutionManager.Res[]
    {
        new ResolutionManager.Res(2560, 1440),          // 16:9
        new ResolutionManager.Res(1920, 1080),          // 16:9

        new ResolutionManager.Res(1600, 900),           // 16:9
        new ResolutionManager.Res(1366, 768),           // 16:9
        new ResolutionManager.Res(1280, 720),           // 16:9
    };

    /// <summary>
    /// Entries are grouped by ratio rather than sorted by size, so GetDefaultResolutionByDisplay
    /// returns the first qualifying entry in this order, not the largest.
    /// </summary>
    private ResolutionManager.Res[] _supportedPortraitResolutionsForDesktop = new ResolutionManager.Res[]
    {
        new ResolutionManager.Res(900, 1600),      // 9/16
        new ResolutionManager.Res(720, 1280),      // 9/16
        new ResolutionManager.Res(540, 960),       // 9/16

        new ResolutionManager.Res(720, 1440),      // 1/2
        new ResolutionManager.Res(540, 1080),      // 1/2
        new ResolutionManager.Res(1080, 1440),     // 3/4

        new ResolutionManager.Res(960, 1280),      // 3/4
        new ResolutionManager.Res(720, 960),       // 3/4
    };

    public DebugLandscapeResolutionController(LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, LANNOLIX.Coroutines.IUnmanagedCoroutineRunner anywhereCoroutine, GameManager gameManger, ResolutionManager resolutionManager, IScreen screen, IDisplay display, UnityEngine.ILogger logger) {
        _swallowNativeAPI = swallowNativeAPI;
        _anywhereCoroutine = anywhereCoroutine;
        _gameManager = gameManger;
        _resolutionManager = resolutionManager;
        _screen = screen;
        _display = display;
        _logger = logger;
    }

    public int selectedResolution {
        get { return PlayerPrefs.GetInt(KeyResolutionSelected, _defaultResolution); }
        // The clamp uses whichever list the current isPortrait selects, so the portrait flag has
        // to be stored before the index is written.
        set { PlayerPrefs.SetInt(KeyResolutionSelected, Mathf.Clamp(value, 0, supportedResolutions.Length - 1)); }
    }

    public bool isWindowed {
        get {
            // Portrait mode always reports windowed, whatever value is stored under the windowed
            // key.
            if (isPortrait) {
                return true;
            }
            // With no stored value, the default follows the screen's current mode.
            var badDefault = _screen.fullScreenMode == FullScreenMode.Windowed ? 1 : 0;
            return PlayerPrefs.GetInt(KeyResolutionWindowed, badDefault) != 0;
        }
        set {
            var writeWindowed = value ? 1 : 0;
            PlayerPrefs.SetInt(KeyResolutionWindowed, writeWindowed);
        }
    }

    public bool isPortrait {
        get { return PlayerPrefs.GetInt(KeyResolutionPortrait, 0) == 1; }
        set {
            var writePortrait = value ? 1 : 0;
            PlayerPrefs.SetInt(KeyResolutionPortrait, writePortrait);
        }
    }

    public ResolutionManager.Res[] supportedResolutions {
        get {
            if (isPortrait) {
                return _supportedPortraitResolutionsForDesktop;
            }
            return _supportedLandscapeResolutions;
        }
    }

    public void Setup() {
        // The default must be computed before selectedResolution is read, because the getter falls
        // back to it. The stored index is passed back in, so oldResolution equals selection and no
        // confirmation dialog starts here.
        _defaultResolution = GetDefaultResolutionByDisplay(_display.systemWidth, _display.systemHeight);
        SetResolution(selectedResolution, isWindowed, isPortrait, true);
    }

    public void SetResolution(int selection, bool windowed, bool portrait = false, bool requireConfirmation = true, LANNOLIX.Commands.IParamCommand<int> onRevert = null) {
        var oldResolution = selectedResolution;
        // This is the stored windowed value, so a revert goes back to the previous windowed
        // state.
        var oldWindowable = isWindowed;
        var oldPortrait = isPortrait;

        // Clamps against the list for the requested orientation, e.g. index 7 stays 7 for portrait
        // (8 entries) but becomes 4 for landscape (5 entries).
        var selectedIndex = Mathf.Clamp(selection, 0, (portrait ? _supportedPortraitResolutionsForDesktop : _supportedLandscapeResolutions).Length - 1);
        var originalPortrait = isPortrait;
        // Portrait is written before the index so the selectedResolution setter clamps against the
        // new list.
        isPortrait = portrait;
        selectedResolution = selectedIndex;
        isWindowed = windowed;

        var res = GetCurrentResolution();
        FullScreenMode mode = isWindowed ? FullScreenMode.Windowed : FullScreenMode.ExclusiveFullScreen;
        _logger?.Log($"Set Resolution {res} {mode}");

        // The restart happens only when the orientation actually changes and a game manager is
        // present, and it runs before the screen is resized.
        if (originalPortrait != isPortrait && _gameManager) {
            _gameManager.RestartProject();
        }

        _screen.SetResolution(res.width, res.height, mode);

        // The dialog needs a coroutine runner and a resolution manager, and it starts only when
        // confirmation is requested and the requested selection, before clamping, differs from the
        // previously stored index.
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
        // Uses width in portrait and height in landscape, and returns the first entry whose main
        // dimension for the orientation is strictly smaller; if none is, it returns the last
        // index.
        var dimension = isPortrait? width : height;
        for (var i = 0; i < supportedResolutions.Length; ++i) {
            if (dimension > supportedResolutions[i].GetMainDimensionForOrientation(isPortrait)) {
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
