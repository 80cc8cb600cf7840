/*
 * Resolution contract that holds a selection index, windowed and portrait flags, and a read-only
 * array of supported resolutions, with calls to set up, set, read, and choose a default by display
 * size.
 */
using LANNOLIX.Commands;
using UnityEngine;

public interface IResolutionController
{
    public int selectedResolution { get; set; }
    public bool isWindowed { get; set; }
    public bool isPortrait { get; set; }
    public ResolutionManager.Res[] supportedResolutions { get; }
    public void Setup();

    /// <summary>
    /// Portrait defaults to false and confirmation to true, so a two-argument call asks for
    /// confirmation; onRevert is an optional command taking an int.
    /// </summary>
    public void SetResolution(int selection, bool windowed, bool portrait = false,
        bool requireConfirmation = true, IParamCommand<int> onRevert = null);

    public void AddDebugCommands(DebugLayover debugLayover);
    public ResolutionManager.Res GetCurrentResolution();
    public void GetResolution(out int selection, out bool windowed);
    public int GetDefaultResolutionByDisplay(int width, int height);
}
