/*
 * Applies a resolution stored in PlayerPrefs at start, defaulting to 1280x720 windowed; only a
 * stored ForcedFullScreen value of 1 selects exclusive fullscreen.
 */
using UnityEngine;

public class OSXSetResolution : MonoBehaviour
{

	// Use this for initialization
	void Start ()
    {
        int height = PlayerPrefs.GetInt("ForcedResolutionHeight", 720);
        int width = PlayerPrefs.GetInt("ForcedResolutionWidth", 1280);
        int fullScreen = PlayerPrefs.GetInt("ForcedFullScreen", 0);
        Screen.SetResolution(width, height, fullScreen == 1 ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed);
    }
}
