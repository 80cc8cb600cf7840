using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An <see cref="RadialLayoutGroup{T}"/> for emotes, 
/// </summary>
public class EmoteWheel : RadialLayoutGroup<EmoteWheelOption>, IEmoteSelectionListener
{
    /// <summary>
    /// The emote data for the game. The emotes available to the player
    /// </summary>
    [SerializeField]
    private EmoteConfig emoteData;

    /// <summary>
    /// The visibility controller for this wheel.
    /// </summary>
    [SerializeField]
    private AnimatedSetActive visibilityController;

    public void InitializeEmotes()
    {
        // The number of elements equals the number of configured emotes.
        SpawnElements(emoteData.availableEmotes.Count);
    }

    public void SetVisibility(bool isVisible)
    {
        if (isVisible)
        {
            // The rotation is reset only when showing, so a wheel that is being hidden keeps its
            // current angle.
            ResetRotation();
        }
        visibilityController.SetActiveState(isVisible);
    }

    // Override to set new data values here
    protected override void SetupElements(List<EmoteWheelOption> elements)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            // Elements are matched to emotes by list index, so there must not be more elements
            // than availableEmotes.
            elements[i].Setup(this, emoteData[i].iconTexture, emoteData[i].playbackKey);
        }
    }

    /// <summary>
    /// Ensures that emote element icons never rotate when the wheel does
    /// </summary>
    /// <param name="newRotation">The new rotation the wheel is currently at</param>
    protected override void OnWheelRotationChanged(float newRotation)
    {
        foreach (EmoteWheelOption emoteIcon in spawnedItems)
        {
            // Every icon cancels out its parent's rotation so that it stays upright.
            emoteIcon.SetRotationToInverseOfParent();
        }
    }

    public void EmoteSelected(string emoteKey)
    {
        ManagerSingleton<AvatarManager>.instance.PlayEmote(emoteKey, true);
        // The wheel is hidden after the emote has been requested.
        SetVisibility(false);
    }
}
