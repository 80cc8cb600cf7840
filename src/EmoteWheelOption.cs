// The game's own UI: one emote icon on an emote wheel; clicking it selects the emote.
using UnityEngine;
using UnityEngine.UI;

public class EmoteWheelOption : MonoBehaviour
{
    [SerializeField] private RawImage icon;
    [SerializeField] private Button button;

    private IEmoteSelectionListener listener;
    private string emoteKey;

    public void Setup(IEmoteSelectionListener selectionListener, Texture iconTexture, string playbackKey)
    {
        listener = selectionListener;
        emoteKey = playbackKey;
        if (icon) icon.texture = iconTexture;
        if (button)
        {
            button.onClick.RemoveListener(Select);
            button.onClick.AddListener(Select);
        }
    }

    public void Select()
    {
        listener?.EmoteSelected(emoteKey);
    }

    /// <summary>
    /// Cancels the wheel's rotation so the icon stays upright.
    /// </summary>
    public void SetRotationToInverseOfParent()
    {
        if (transform.parent) transform.localRotation = Quaternion.Inverse(transform.parent.localRotation);
    }
}
