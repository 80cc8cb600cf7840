/*
 * Plays a click sound whenever the attached Button fires onClick, and keeps one listener
 * registered as the button reference changes. The hook is chosen at play time: a non-empty event
 * path goes through the global sfx hook, otherwise an assigned hook is used, falling back to the
 * global button click hook.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Plays a sound fx when Button is clicked.
/// </summary>
public class ButtonClickSfx : MonoBehaviour, IRefreshableListener
{
    [Header("Reference(s)")]
    [SerializeField][Tooltip("Optional in case Button is on separate object.")]
    Button button;

    [Header("Override Sound Fx by Name")]
    [SerializeField][Tooltip("FMOD Event Path.")]
    private string clickOverride;

    AudioControlHook audioControlHook;
    public AudioControlHook AudioControlHook
    {
        get { return audioControlHook; }
        // Assigning a hook clears the path override, so Play uses that hook's own event instead of
        // rerouting to the global sfx hook.
        set {
            clickOverride = null;
            audioControlHook = value;
        }
    }

    public Button Button
    {
        get { return button; }
        set
        {
            // Removes the listener from the old button before swapping, so a reassigned or cleared
            // reference leaves no stale listener behind.
            if (button != null)
            {
                button.onClick.RemoveListener(OnButtonClick);
            }
            button = value;
            if (button != null)
            {
                button.onClick.AddListener(OnButtonClick);
            }
        }
    }

#region Unity Messages
    void Awake()
    {
        Button = button != null ? button : GetComponent<Button>();
    }

    void OnDestroy()
    {
        Button = null;
    }
#endregion //Unity Messages

    public void RefreshListener()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(OnButtonClick);
            button.onClick.AddListener(OnButtonClick);
        }
    }

    public void Play()
    {
        // The override path is passed to AudioControlHook.Play, which swaps the shared sfx hook's
        // event and stops and releases its current instance.
        if(!string.IsNullOrEmpty(clickOverride))
        {
            audioControlHook = GlobalAudioCollection.instance ? GlobalAudioCollection.instance.sfx : null;
        }
        else if(audioControlHook == null && GlobalAudioCollection.instance)
        {
            audioControlHook = GlobalAudioCollection.instance.buttonClickSfx;
        }

        if(audioControlHook != null)
        {
            audioControlHook.Play(clickOverride);
        }
    }

    void OnButtonClick()
    {
        Play();
    }
}
