using UnityEngine.Events;

/// <summary>
/// Being a struct, a copy made before changing the fields keeps its old values.
/// </summary>
public struct BottomButtonSetup
{
    //Whether or not to show
    //Button Label (convenience mainly, you can have one in the attached panel if you want, too)
    //Close the panel or not
    //Additional delegate for events
    public bool Show;
    public string LabelLocID;
    public bool Close;
    public UnityEngine.UI.Button.ButtonClickedEvent OnClick;
    public DynamicButtonStyleSave StyleOverride;

    /// <summary>
    /// By default the button is labelled "global_close" and closes the panel, with no extra click
    /// handler or style override.
    /// </summary>
    public BottomButtonSetup(bool show, string labelLocID = "global_close", bool close = true, UnityEngine.UI.Button.ButtonClickedEvent onclick = null, DynamicButtonStyleSave buttonStyleOverride = null)
    {
        Show = show;
        LabelLocID = labelLocID;
        Close = close;
        OnClick = onclick;
        StyleOverride = buttonStyleOverride;
    }
}
