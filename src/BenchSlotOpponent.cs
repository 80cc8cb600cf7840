using DG.Tweening;
using UnityEngine;

public class BenchSlotOpponent : BenchSlot, IEndpointRotationOffsetProvider
{
    // Local card pose is based on current match state - all constituent components
    // are certain and not loadout dependent, so we can predictably hardcode this value for this mover.
    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        // During setup the opponent's cards are turned over so they lie face down; otherwise no
        // extra rotation.
        return MonoSingleton<MatchManager>.instance.currentState == MatchManager.MatchState.Setup ? Quaternion.Euler(0f, 180f, 180f) : Quaternion.identity;
    }
}
