using UnityEngine;

/// <summary>
/// Interfaces with the Animator to represent the match clock state
/// </summary>
public class MatchClockAnimationTrigger : MonoBehaviour 
{

    [SerializeField]
    private Animator animationPlayer;

    public void ResetClock()
    {
        // The phase goes back to 0 and the clock is marked running before the Reset trigger fires.
        SetAlertPhase(0);
        ClockActivityChanged(true);
        animationPlayer.SetTrigger("Reset");
    }

    public void SetAlertPhase(int alertPhase)
    {
        animationPlayer.SetInteger("AlertPhase", alertPhase);
    }

    public void ClockActivityChanged(bool isClockRunning)
    {
        // The animator flag is the inverse of the running state.
        animationPlayer.SetBool("IsOpponentTurn", !isClockRunning);
    }
}
