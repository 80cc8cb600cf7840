/*
 * Lets callers set up and show or hide an emote wheel.
 */
using UnityEngine;

public abstract class EmoteWheelAdapter : MonoBehaviour
{
    public abstract void InitializeEmotes();

    public abstract void SetVisibility(bool isVisible);
}
