/*
 * Implements IScreen by passing each member directly to Unity's static Screen class, so code
 * written against IScreen reads and changes the real display through this thin wrapper.
 */
using UnityEngine;

public class UnityScreen : IScreen
{
    public int width => Screen.width;
    public int height => Screen.height;

    public Rect safeArea => Screen.safeArea;
    
    public FullScreenMode fullScreenMode
    {
        get => Screen.fullScreenMode;
        set => Screen.fullScreenMode = value;
    }

    public void SetResolution(int newWidth, int newHeight, FullScreenMode fullscreenMode)
    {
        Screen.SetResolution(newWidth, newHeight, fullscreenMode);
    }

    public void SetResolution(int newWidth, int newHeight, bool fullscreen)
    {
        Screen.SetResolution(newWidth, newHeight, fullscreen);
    }
}
