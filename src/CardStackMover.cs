/*
 * Stacks cards under this transform with a zero-time move on arrival, each placed at offsetVector
 * times its sibling index and rotated to cardOrientationEuler.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to move cards onto a stack, such as a player discard
/// </summary>
public class CardStackMover : CardMover
{
    [SerializeField]
    private Vector3 offsetVector = new Vector3(0f, 0f, -0.2f);

    [SerializeField]
    private Vector3 cardOrientationEuler = new Vector3(0, 0, 0);

    List<CardPositioner> cpos;

    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);
        QueueInstantAnimToFinalPosition(positioner);
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(GetParentingAnim(), this);
        // With the default offset, the card at sibling index 3 sits at (0, 0, -0.6).
        pos.QueueAnimation(new CardAnimTimed(0, Space.Self, offsetVector * pos.transform.GetSiblingIndex(), Quaternion.Euler(cardOrientationEuler)), this);
    }
}
