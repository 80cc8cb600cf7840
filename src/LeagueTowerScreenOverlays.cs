using UnityEngine;

/// <summary>
/// This class adds a collection of overlays to the League Tower Scene
/// </summary>
public class LeagueTowerScreenOverlays : MonoBehaviour
{
    [Header("Required Local References")]
    public OverlayScreenGroup leagueRewardOverlay;          /// League Reward Overlay
    public OverlayScreenGroup seasonRewardOverlay;          /// Season Reward Overlay
    public OverlayScreenGroup seasonResetOverlay;           /// Season Reset Overlay
    /// <summary>
    /// This setter holds the details shown by the season reward overlay at season end.
    /// </summary>
    public SeasonEndRewardsSetter seasonEndRewardsSetter;   /// The reward setter with specific information for Season end
}
