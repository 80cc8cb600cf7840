/*
 * A button holding an icon and an emote key that reports the key to its listener on OnClick. Setup
 * must run first, because OnClick calls the listener without a null check.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmoteOptionButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] protected RawImage icon;
    /// <summary>
    /// Set only through Setup; other code can read it.
    /// </summary>
    public string emoteKey
    {
        get;
        private set;
    }
    private IEmoteSelectionListener emoteList;

    public virtual void Setup(IEmoteSelectionListener emoteList, Texture iconTex, string key)
    {
        this.emoteList = emoteList;
        this.icon.texture = iconTex;
        this.emoteKey = key;
    }

    public void OnClick()
    {
        this.emoteList.EmoteSelected(this.emoteKey);
    }
}
