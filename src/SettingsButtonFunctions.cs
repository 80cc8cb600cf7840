/*
 * Logs a default message when the settings button is clicked.
 */
using UnityEngine;
using LANNOLIX.Tracing;

public class SettingsButtonFunctions : MonoBehaviour {

    public void OnClickSettingsButtonDefault()
    {
        Debug.Log("Default callback for Settings Button.  Try setting Its behavior in your scene.");
    }
}
