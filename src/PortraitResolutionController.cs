/*
 * Picks a mobile render size from a list derived from the screen's height/width ratio and stores
 * only the selected index. The list is built lazily on first use, Setup chooses a default from the
 * display width, and SetResolution updates the letterboxing ratio before resizing the screen.
 */
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
    Mobile Resolution Selection Controller
 */
public class PortraitResolutionController : IResolutionController {
    private const string KeyResolutionSelected = "ResolutionManager.selected";

    private readonly LANNOLIX.Letterboxing.SwallowNativeAPI _swallowNativeAPI;
    private readonly LANNOLIX.Coroutines.IUnmanagedCoroutineRunner _anywhereCoroutine;
    private readonly IScreen _screen;
    private readonly IDisplay _display;
    private int _defaultResolution = 0;
    private ResolutionManager.Res[] _supportedPortraitResolutions;

    public PortraitResolutionController(LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, LANNOLIX.Coroutines.IUnmanagedCoroutineRunner anywhereCoroutine, IScreen screen, IDisplay display) {
        _swallowNativeAPI = swallowNativeAPI;
        _anywhereCoroutine = anywhereCoroutine;
        _screen = screen;
        _display = display;
    }

    public int selectedResolution {
        get { return PlayerPrefs.GetInt(KeyResolutionSelected, _defaultResolution); }
        set { PlayerPrefs.SetInt(KeyResolutionSelected, Mathf.Clamp(value, 0, supportedResolutions.Length - 1)); }
    }
    public bool isWindowed {
        get { return false; }
        set { /* Do Nothing */ }
    }
    public bool isPortrait {
        get { return true; }
        set { /* Do Nothing */ }
    }

    public ResolutionManager.Res[] supportedResolutions {
        get {
            // Built on first access and kept afterwards, so later screen size changes do not
            // rebuild it.
            if (_supportedPortraitResolutions == null || _supportedPortraitResolutions.Length == 0) {
                // Height over width, e.g. a 1080x2340 screen gives about 2.17.
                var aspectRatio = (float) _screen.height/(float) _screen.width;
                _supportedPortraitResolutions = new ResolutionManager.Res[]
                {
                    new ResolutionManager.Res(1600, aspectRatio),        // AR
                    new ResolutionManager.Res(1440, aspectRatio),        // AR

                    new ResolutionManager.Res(1280, aspectRatio),        // AR
                    new ResolutionManager.Res(1080, aspectRatio),        // AR
                    new ResolutionManager.Res(960 , aspectRatio),        // AR

                    new ResolutionManager.Res(720 , aspectRatio),        // AR
                    new ResolutionManager.Res(640 , aspectRatio),        // AR

                    new ResolutionManager.Res(480 , aspectRatio),        // AR
                };
            }
            return _supportedPortraitResolutions;
        }
    }

    public void Setup() {
        // Computing the default reads supportedResolutions, which builds the list from the current
        // screen size before the stored index is used.
        _defaultResolution = GetDefaultResolutionByDisplay(_display.systemWidth, _display.systemHeight);
        SetResolution(selectedResolution, isWindowed, isPortrait, true);
    }

    public void SetResolution(int selection, bool windowed, bool portrait = false, bool requireConfirmation = true, LANNOLIX.Commands.IParamCommand<int> onRevert = null) {
        // The windowed, portrait, confirmation and revert arguments are ignored; only the clamped
        // index is stored.
        selectedResolution = Mathf.Clamp(selection, 0, supportedResolutions.Length - 1);
        var res = GetCurrentResolution();
        // The ratio is hdWidth divided by the chosen width, so a width half of hdWidth gives 2.
        LANNOLIX.Letterboxing.ResolutionSettings.ratio = (float)LANNOLIX.Letterboxing.ResolutionSettings.hdWidth / (float)res.width;
        _screen.SetResolution(res.width, res.height, true);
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
        // Returns the first entry narrower than the display: width 1080 skips 1600, 1440, 1280 and
        // 1080 itself and returns index 4 (960); 480 or less returns the last index, 7.
        for (var i = 0; i < supportedResolutions.Length; ++i) {
            if (width > supportedResolutions[i].width) {
                return i;
            }
        }
        return supportedResolutions.Length - 1;
    }

    void RefreshResolutionPrintout(DebugLayover _debugLayover) {
        _anywhereCoroutine?.StartCoroutine(RefreshDirectoryMessage(_debugLayover));
    }

    IEnumerator RefreshDirectoryMessage(DebugLayover _debugLayover) {
        yield return null;
        if (_debugLayover && _debugLayover.EasyDebug) {
            _debugLayover.EasyDebug.RefreshActiveMessages();
        }
    }
}
