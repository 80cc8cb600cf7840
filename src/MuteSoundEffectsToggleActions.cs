/*
 * Mirrors the audio manager's sound effect mute flag on a Toggle where on means effects play:
 * Awake shows the inverted flag, and MuteSoundEffects writes the inverted toggle state back.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets a persistant checkable sound effect mute state
/// </summary>
[RequireComponent(typeof(Toggle))]
public class MuteSoundEffectsToggleActions : MonoBehaviour
{
    private Toggle toggle;
    private bool _isSetup;

    void Awake()
    {
        // While false, MuteSoundEffects ignores the call raised by Awake setting isOn.
        _isSetup = false;
        toggle = GetComponent<Toggle>();
        var v = toggle.isOn;
        bool isMuted = ManagerSingleton<RainierAudio>.instance.manager.GetSFXMute();
        toggle.isOn = !isMuted;
       
        _isSetup = true;
    }

    public void MuteSoundEffects()
    {
        if (_isSetup)
        {
            bool isUnmuted = toggle.isOn;
            ManagerSingleton<RainierAudio>.instance.manager.SetSFXMute(!isUnmuted);
        }
    }
}
