/*
 * Gives opponent active cards an extra endpoint rotation of 180 degrees about y and z during
 * setup, and none at other times.
 */
using UnityEngine;
using DG.Tweening;

public class OpponentActiveCardMover : ActiveCardMover, IEndpointRotationOffsetProvider
{
    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {
        if (MonoSingleton<MatchManager>.instance.currentState != MatchManager.MatchState.Setup)
        {
            return Quaternion.identity;
        }
        else
        {
            return Quaternion.Euler(0, 180, 180);
        }
    }
}
