/*
 * Card animation whose Play and Stop only forward to the base class.
 */
using System;
using UnityEngine;

[Serializable]
public class CardAnimStacked : CardTransformAnimation
{
    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);
    }

    public override void Stop()
    {
        base.Stop();
    }
}
