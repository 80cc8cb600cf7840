/*
 * A queue step that plays an audio hook, either at once or after sfxDelay seconds. It calls
 * Complete right after playing or scheduling, so the queue moves on without waiting for a delayed
 * sound.
 */
using System;
using UnityEngine;

[Serializable]
public class CardQueueSfxTrigger : CardTransformAnimation
{
    [SerializeField] private AudioControlHook triggeredSfx;
    [SerializeField] private float sfxDelay;

    public CardQueueSfxTrigger()
    {
    }

    public CardQueueSfxTrigger(AudioControlHook sound, float delay = 0f)
    {
        triggeredSfx = sound;
        sfxDelay = delay;
    }

    public CardQueueSfxTrigger(CardQueueSfxTrigger copy)
    {
        this.triggeredSfx = copy.triggeredSfx;
        this.sfxDelay = copy.sfxDelay;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        if (sfxDelay <= 0f)
        {
            triggeredSfx.Play("");
        }
        else
        {
            // The delayed play is scheduled through the AnywhereCoroutine helper. The positioner
            // is passed into the command, but the callback uses only the sound.
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.YieldForSeconds(sfxDelay, true)
                .ThenExecute(LANNOLIX.Commands.Command.Obtain(triggeredSfx, positioner, (delayedSfx,cardPos) =>
                {
                    delayedSfx.Play("");
                }));
        }

        Complete();
    }
}
