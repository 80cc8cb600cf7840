/*
 * Sidebar indicator for one player's board status effects, chosen by the serialized player ID. It
 * shows a buff marker while the player has any positive effects and a debuff marker while they
 * have any negative ones. Its button opens the status effects overlay for that same player.
 */
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;

public class BIO_BoardStatusIndicator : BIO_SidebarElement
{
    #region Properties
    public Transform StatusButtonTransform
    {
        get
        {
            return statusButton.transform;
        }
    }
    #endregion

    #region Fields
    [SerializeField]
    private PlayerID whichPlayer = PlayerID.UNKNOWN;
    [SerializeField]
    private AnimatedSetActive buffIndicator = null;
    [SerializeField]
    private AnimatedSetActive debuffIndicator = null;
    [SerializeField]
    private Button statusButton = null;
    #endregion

    #region Methods
    /// <summary>
    /// Needs no setup, but the sidebar calls Initialize on every element before a match.
    /// </summary>
    public override void Initialize()
    {
    }

    public void UpdateBoardStatus()
    {
        PlayerInfo player = NetworkMatchController.GetPlayerInfo(whichPlayer);

        // Each marker only tracks whether its list is non-empty, not how many effects it holds.
        buffIndicator.SetActiveState(player.posStatusEffects.Count > 0);
        debuffIndicator.SetActiveState(player.negsStatusEffects.Count > 0);
    }

    public void OpenBoardStatusForPlayer()
    {
        MatchManager.instance.StatusEffectsOverlay.Open(whichPlayer);
    }

    public void ToggleButton(bool state)
    {
        statusButton.interactable = state;
    }
    #endregion
}
