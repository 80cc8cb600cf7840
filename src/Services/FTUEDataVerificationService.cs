using UnityEngine;

namespace Services
{
    /// <summary>
    /// Checks that the data a tutorial step's screen shows has loaded, and stops the tutorial with
    /// an error overlay when it has not.
    /// </summary>
    public class FTUEDataVerificationService
    {
        public bool DoesFtueScreenHaveValidData(RainierScreenIndicator.ScreenType screenType, ExpansionChallengeManager expansionChallengeManager)
        {
            if (screenType != RainierScreenIndicator.ScreenType.ExpansionChallenge)
            {
                return true;
            }

            return expansionChallengeManager != null
                && expansionChallengeManager.isInitialized
                && expansionChallengeManager.IsProfileDataValid
                && expansionChallengeManager.LoadedChallengeData != null;
        }

        public void HandleFtueError(OverlayManager overlayManager)
        {
            Debug.LogError("FTUE stopped: the data for the tutorial screen is missing.");
            if (overlayManager == null || !overlayManager.errorOverlay)
            {
                return;
            }

            overlayManager.errorOverlay.SetErrorLocText("service_unexpected_server_error");
            overlayManager.errorOverlay.SetUserActionLocText("global_tryagainlater");
            overlayManager.OpenOverlay(overlayManager.errorOverlay);
        }
    }
}
