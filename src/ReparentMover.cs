/*
 * Reparents each arriving card under cardParent once the base start logic has run. The instant
 * path does the same, so both routes end with the same parent.
 */
using DG.Tweening;
using UnityEngine;

public class ReparentMover : CardMover
{
    [SerializeField]
    [Header("Leave null for parent to hierarchy root.")]
    Transform cardParent;
    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);
        positioner.QueueAnimation(new CardReparentAnimation(cardParent, true),this);
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);
        pos.QueueAnimation(new CardReparentAnimation(cardParent, true), this);
    }
}
