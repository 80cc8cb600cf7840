/*
 * Persists one hover option in PlayerPrefs under "prefsHoverToggle": Awake shows the stored value
 * (default on) on the toggle while its persistent listeners are muted, and ToggleHoverToggleButton
 * saves the toggle's state as 1 or 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MatchToggleSettings : MonoBehaviour
{
    public Toggle hoverToggle;

    private const string hoverOption = "prefsHoverToggle";

    private void Awake()
    {
        // Muting keeps the isOn change below from invoking Inspector-wired onValueChanged
        // handlers; Unmute afterwards sets them all to RuntimeOnly.
        Mute(hoverToggle.onValueChanged);
        var hoverBool = PlayerPrefs.GetInt(hoverOption, 1) == 1;
        hoverToggle.isOn = hoverBool;
        PlayerPrefs.Save();
        Unmute(hoverToggle.onValueChanged);
    }

    //----------------------------------------------------------------------
    //HOVER TOGGLE LOGIC
    //----------------------------------------------------------------------

    public void ToggleHoverToggleButton()
    {
        var hoverBool = hoverToggle.isOn;
        PlayerPrefs.SetInt(hoverOption, hoverBool ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void Mute(UnityEventBase ev)
    {
        int count = ev.GetPersistentEventCount();
        for (int i = 0; i < count; ++i)
        {
            ev.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
    }

    public void Unmute(UnityEventBase ev)
    {
        int count = ev.GetPersistentEventCount();
        for (int i = 0; i < count; ++i)
        {
            ev.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }
}
