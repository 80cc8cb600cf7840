/*
 * Adapts a landscape emote wheel to the adapter, forwarding setup to its SetupWheel and passing
 * visibility changes through unchanged.
 */
using UnityEngine;

public class EmoteWheelAdapter_Landscape : EmoteWheelAdapter
{
    [SerializeField]
    private LandscapeEmoteWheel emoteWheel;

    public override void InitializeEmotes()
    {
        emoteWheel.SetupWheel();
    }

    public override void SetVisibility(bool isVisible)
    {
        emoteWheel.SetVisibility(isVisible);
    }
}
