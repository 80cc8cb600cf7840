/*
 * Plays a sound whenever a Toggle's value changes. The Toggle property's setter moves the
 * value-changed listener from the old toggle to the new one, so Awake and OnDestroy subscribe and
 * unsubscribe through it. Each direction can be muted, and the sound comes from an override event
 * path, an assigned hook, or the global tab-switch sound, in that order.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSfx : MonoBehaviour, IRefreshableListener
{
    #region properties

    [Header("Reference(s)"), SerializeField, Tooltip("Optional in case Button is on separate object.")]
    private Toggle toggle;

    [Header("Mute Based on Toggle State"), SerializeField]
    private bool muteToggleOn;
    [SerializeField]
    private bool muteToggleOff;

    [Header("Override Sound Fx by Name"), SerializeField, Tooltip("FMOD Event Path.")]
    private string toggleOnOverride;
    [SerializeField, Tooltip("FMOD Event Path.")]
    private string toggleOffOverride;

    private AudioControlHook audioControlHook_toggleOn;
    private AudioControlHook audioControlHook_toggleOff;

    /// <summary>
    /// True only when both directions are muted.
    /// </summary>
    public bool IsMuted { get { return MuteToggleOn && MuteToggleOff; } }
    public bool MuteToggleOn { get { return muteToggleOn; } set { muteToggleOn = value; } }
    public bool MuteToggleOff { get { return muteToggleOff; } set { muteToggleOff = value; } }

    public AudioControlHook AudioControlHook_ToggleOn
    {
        get { return audioControlHook_toggleOn; }
        set
        {
            // Assigning a hook clears the override path so the hook is actually used.
            toggleOnOverride = null;
            audioControlHook_toggleOn = value;
        }
    }

    public AudioControlHook AudioControlHook_ToggleOff
    {
        get { return audioControlHook_toggleOff; }
        set
        {
            toggleOffOverride = null;
            audioControlHook_toggleOff = value;
        }
    }

    public Toggle Toggle
    {
        get { return toggle; }
        set
        {
            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            }

            toggle = value;

            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
            }
        }
    }

    #endregion properties

    #region methods

    #region MonoBehaviour overrides

    private void Awake()
    {
        // Falls back to a Toggle on this object when none is assigned.
        Toggle = (this.toggle != null) ? this.toggle : GetComponent<Toggle>();
    }

    private void OnDestroy()
    {
        Toggle = null;
    }

    #endregion MonoBehaviour overrides

    public void RefreshListener()
    {
        if (toggle != null)
        {
            // Removing before adding keeps repeated calls from subscribing the listener twice.
            toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
    }

    public void PlayToggleSfx(bool isToggleOn)
    {
        if ((isToggleOn && MuteToggleOn) || (!isToggleOn && MuteToggleOff))
        {
            return;
        }

        // With an override path, the global sfx hook plays that path in place of any assigned
        // hook; with neither, the tab-switch sound is used. If the chosen global hook is null,
        // nothing plays.
        var toggleHook = isToggleOn ? AudioControlHook_ToggleOn : AudioControlHook_ToggleOff;
        var overrideToggleSfx = isToggleOn ? toggleOnOverride : toggleOffOverride;

        // if override is in use, ignore AudioControlHook
        if (!string.IsNullOrEmpty(overrideToggleSfx))
        {
            toggleHook = GlobalAudioCollection.instance.sfx;
        }
        else if (toggleHook == null)
        {
            // default will use tab switching sfx
            toggleHook = GlobalAudioCollection.instance.tabSwitchTransition;
        }

        if (toggleHook != null)
        {
            toggleHook.Play(overrideToggleSfx);
        }
    }

    private void OnToggleValueChanged(bool toggledOn)
    {
        PlayToggleSfx(toggledOn);
    }
    #endregion methods
}
