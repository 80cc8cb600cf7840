/*
 * Mirrors the size, safe area, full-screen mode and resolution setters of UnityEngine.Screen
 * behind an interface.
 */
using UnityEngine;

public interface IScreen
{
    public int width { get; }
    public int height { get; }
    public Rect safeArea { get; }

    public FullScreenMode fullScreenMode { get; set; }
    public void SetResolution(int width, int height, FullScreenMode fullscreenMode);
    /// <summary>
    /// The bool overload matches the second Screen.SetResolution signature.
    /// </summary>
    public void SetResolution(int width, int height, bool fullscreen);

}
