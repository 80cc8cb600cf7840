using LANNOLIX.Telemetry;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Queued event: polled until the active scene is no longer "initialize", then it fires once and
/// leaves the queue.
/// </summary>
public class AppLaunchTimeEvent : TelemetryEvent, IQueuedTelemetryEvent
{
    private bool startedLoggingIn = false;
    private float loginStartTime = 0f;
    private bool finishedLoggingIn = false;
    private float timeInLogin = 0f;
    private string versionForPreferences;

    public AppLaunchTimeEvent(string version)
    {
        EventPriorityLevel = Verbosity.Monetization;
        versionForPreferences = version;
    }

    public override string Name { get { return "app-launch-time"; } }

    public bool ShouldIFireNow()
    {
        Scene scene = SceneManager.GetActiveScene();
        if (scene.name == "initialize")
        {
            //Track this time against login.
            if (LoginManager.instance != null)
            {
                //Our login may be triggered after our initial check.
                if (!startedLoggingIn && LoginManager.instance.loginWebView.enabled)
                {
                    startedLoggingIn = true;
                    loginStartTime = Time.time;
                }

                if (!finishedLoggingIn)
                {
                    //We're still in the login scene, wait until our login is finished.
                    if (LoginManager.instance.loggedIn || LoginManager.instance.skip)
                    {
                        //This is the point we complete login, or login was skipped.
                        finishedLoggingIn = true;
                        // If login was skipped before the web view was ever enabled,
                        // loginStartTime is still 0, so all time so far counts as login time.
                        timeInLogin = Time.time - loginStartTime;
                    }
                }
            }
            return false;
        }

        //We're now on the main menu.
        bool isFirstLaunchOnThisChangelist = PlayerPrefs.GetInt(versionForPreferences, 0) == 0;
        // The PlayerPrefs key is the version string, so the flag is true only on the first
        // main-menu arrival for that version.
        if (isFirstLaunchOnThisChangelist)
        {
            PlayerPrefs.SetInt(versionForPreferences, 1);
        }

        Data["total_time_to_main_menu_seconds"] = Time.time; //This is time from the start of splash, to the load of the main menu.
        Data["time_in_login_screen_seconds"] = timeInLogin; //This is how long the user was waiting at the login screen.
        // For example, reaching the main menu at 30 s after 12 s in login gives 18 s.
        Data["time_spent_loading_seconds"] = Time.time - timeInLogin; //How long from the time the login process was complete, to now.
        Data["is_first_launch_on_this_changelist"] = isFirstLaunchOnThisChangelist;

        return true;
    }

    public bool ShouldIStayInQueueAfterFiring()
    {
        return false;
    }
}
