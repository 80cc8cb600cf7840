/*
 * Switches a pair of UI groups and a name label between logged-in and logged-out views, following
 * LoginManager, and wires buttons to its logout flow. Start applies the current state once, then
 * subscribes LoggedIn to OnLoggedIn so a later login updates the view.
 */
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;

public class LogOutHelper : MonoBehaviour
{
    [SerializeField] private Button[] LoggedInOutButtons;
    [SerializeField] private GameObject LoggedInGroup;
    [SerializeField] private GameObject LoggedOutGroup;
    [SerializeField] private LocText PlayerNameText;

    private void Start()
    {
        if (ManagerSingleton<LoginManager>.instance.loggedIn)
        {
            LoggedIn();
        }
        else
        {
            LoggedOut();
        }

        ManagerSingleton<LoginManager>.instance.OnLoggedIn.AddListener(LoggedIn);

        for (int i = 0; i < LoggedInOutButtons.Length; i++)
        {
            // Null entries are skipped. Each button asks for the confirmation dialog (true) and
            // passes CloseOverlay, which LoginManager keeps and runs before logging out.
            if (LoggedInOutButtons[i] != null)
                LoggedInOutButtons[i].onClick.AddListener(() => ManagerSingleton<LoginManager>.instance.LogOutLogIn(true, ManagerSingleton<OverlayManager>.instance.CloseOverlay));
        }
    }

    private void LoggedIn()
    {
        if (PlayerNameText != null)
        {
            // loginData is assigned before OnLoggedIn fires, so the name is available both from
            // that event and from Start.
            PlayerNameText.SetTextDirect(ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name);
        }

        if (LoggedOutGroup != null)
        {
            LoggedOutGroup.SetActive(false);
        }

        if (LoggedInGroup != null)
        {
            LoggedInGroup.SetActive(true);
        }
    }

    private void LoggedOut()
    {
        if (PlayerNameText != null)
        {
            PlayerNameText.ClearText();
        }

        if (LoggedInGroup != null)
        {
            LoggedInGroup.SetActive(false);
        }

        if (LoggedOutGroup != null)
        {
            LoggedOutGroup.SetActive(true);
        }
    }
}
