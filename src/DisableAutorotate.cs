using UnityEngine;

/*
AUTOROTATE HOTFIX:
This is a work around for an autorotate issue with MacBooks. this is a buggy system, but since we are not using the auto rotate function I
think it is safe to assume that installing this WORKAROUND while the full rotation system is tested and brought in, that this fix is at
the very least stable enough to hold us over until the true fix comes through. 
*/

public class DisableAutorotate : MonoBehaviour
{
    /// <summary>
    /// Orientation pref 0 is portrait and 1 is landscape left; any other value leaves the
    /// orientation alone.
    /// </summary>
    private void Awake()
    {
        // allow for portrait mode after choosing deck
        if (PlayerPrefs.HasKey("Orientation"))
        {
            int orientationPreference = PlayerPrefs.GetInt("Orientation", 1);
            if (orientationPreference == 0)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
            else if (orientationPreference == 1)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
        }

        // Autorotate is turned off in all directions even when no pref is saved, so the screen
        // stays fixed.
        Screen.autorotateToPortrait = false;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }
}
