using UnityEngine;
using LANNOLIX.Localization;

/// <summary>
/// Used to display progress towards the current league
/// </summary>
public class LeagueTowerProgressBarParts : MonoBehaviour
{
    public LocText currentProgressText;                     /// Text object for current progress
    /// <summary>
    /// This bar sits behind the current progress as a ghost of the best reached.
    /// </summary>
    public RectTransform bestProgressRectTransform;         /// The rect transform for the "ghost bar" that displays the player's best progress
    public LocText bestProgressText;                        /// Text object for the best progress value
}
