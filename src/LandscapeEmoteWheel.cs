// The game's own UI: the landscape emote wheel, whose option slots are laid out in place and filled from the emote config.
using System.Collections.Generic;
using UnityEngine;

public class LandscapeEmoteWheel : MonoBehaviour, IEmoteSelectionListener
{
    [SerializeField] private EmoteConfig emoteData;
    [SerializeField] private List<EmoteWheelOption> options = new List<EmoteWheelOption>();
    [SerializeField] private AnimatedSetActive visibilityController;

    /// <summary>
    /// Fills the slots with the emotes in order; slots beyond the emotes are hidden.
    /// </summary>
    public void SetupWheel()
    {
        for (int i = 0; i < options.Count; i++)
        {
            bool hasEmote = i < emoteData.availableEmotes.Count;
            options[i].gameObject.SetActive(hasEmote);
            if (hasEmote)
            {
                options[i].Setup(this, emoteData[i].iconTexture, emoteData[i].playbackKey);
            }
        }
    }

    public void SetVisibility(bool isVisible)
    {
        visibilityController.SetActiveState(isVisible);
    }

    public void EmoteSelected(string emoteKey)
    {
        ManagerSingleton<AvatarManager>.instance.PlayEmote(emoteKey, true);
        SetVisibility(false);
    }
}
