/*
 * Card animation step that stays running until a supplied check returns true, polled through the
 * shared coroutine helper, and then completes. The check is annotated as nullable and is passed on
 * unchanged.
 */
using System;

using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using JetBrains.Annotations;

public class CardAnimAwait : CardTransformAnimation
{
    [CanBeNull] private Func<bool> _awaitCheck;
    
    public CardAnimAwait([CanBeNull] Func<bool> awaitCheck)
    {
        _awaitCheck = awaitCheck;
    }
    
    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        AnywhereCoroutine.Instance.YieldUntilTrue(_awaitCheck).ThenExecute(
            Command.Obtain<CardAnimAwait>(this, (anim) => { anim.Complete(); }));
    }
}
