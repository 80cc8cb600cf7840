/*
 * Mirrors the audio manager's music mute flag on a Toggle where on means music plays: Awake shows
 * the inverted flag, and MuteMusic writes the inverted toggle state back.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets a persistant checkable background music mute state
/// </summary>
[RequireComponent(typeof(Toggle))]
public class MuteMusicToggleActions : MonoBehaviour
{
    private Toggle toggle;
    private bool _isSetup;

    void Awake()
    {
        // While false, MuteMusic ignores the call raised by Awake setting isOn.
        _isSetup = false;
        toggle = GetComponent<Toggle>();
        var v = toggle.isOn;
        bool isMuted = ManagerSingleton<RainierAudio>.instance.manager.GetMusicMute();
        toggle.isOn = !isMuted;
        _isSetup = true;
    }

    public void MuteMusic()
    {
        if (_isSetup)
        {
            bool isUnmuted = toggle.isOn;
            ManagerSingleton<RainierAudio>.instance.manager.SetMusicMute(!isUnmuted);
        }
    }
}
