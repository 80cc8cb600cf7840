/*
 * Sets the overlay's input blocking on or off per blockState when the state is entered, advancing
 * at once when hasExitCondition is true and otherwise staying put for another behaviour to move
 * on.
 */
using UnityEngine;


public class FTUEUIBlocker : RainierStateMachineBehaviour
{
    [SerializeField]
    private FTUEUIBlocker.BlockState blockState;
    public bool hasExitCondition = true;

    protected override void EnterState()
    {
        if (this.blockState == FTUEUIBlocker.BlockState.Block)
            ManagerSingleton<OverlayManager>.instance.BlockInput(true);
        else
            ManagerSingleton<OverlayManager>.instance.BlockInput(false);
        if (!this.hasExitCondition)
            return;
        this.NextState();
    }

    public enum BlockState
    {
        Block,
        Unblock,
    }
}
