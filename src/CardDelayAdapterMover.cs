/*
 * Queues the inherited initial delay ahead of everything the base start queues.
 */
using DG.Tweening;
using UnityEngine;

public class CardDelayAdapterMover : MultiCardDelayMover
{
    protected override void MoverStart(CardPositioner positioner)
    {
        QueueInitialDelay(positioner, false);
        base.MoverStart(positioner);
    }
}
