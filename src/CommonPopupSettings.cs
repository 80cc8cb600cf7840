/// <summary>
/// Picks the popup width by screen shape: 980 when GameManager reports a landscape aspect ratio,
/// and 600 otherwise.
/// </summary>
public static class CommonPopupSettings
{
    public static float PopupWidth
    {
        get
        {
            return GameManager.IsLandscapeAspectRatio()
                ? LandscapePopupWidth
                : PortraitPopupWidth;
        }
    }

    static readonly float LandscapePopupWidth = 980f;
    static readonly float PortraitPopupWidth = 600f;
}
