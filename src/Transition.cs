/// <summary>
/// for extending transitions - my initial implementation started as a very basic fade in - fade out effect for scene transitions.
/// As possibilities opened up to apply it in more places, it became clear that there was a greater need for some uniform behaviours.
/// 
/// Now, each transition layer will have its own scene-relative data (the TransitionScene class) and support the transition's
/// handler(s) in doing their job.
/// 
/// Scene transitions get their TransitionScenes from the TransitionScenes dictionary in the TransitionManager (if not overridden), 
/// and other types can add them where they're spawned.
/// </summary>
#pragma warning disable 1591
public enum TransitionType
{
    None,
    FadeInOut,
    Wipe
}

/// <summary>
/// The phases of a transition in order: Intro, Active, then Outro. None means no transition is
/// running.
/// </summary>
internal enum TransitionState
{
    None,
    Intro,
    Active,
    Outro
}
