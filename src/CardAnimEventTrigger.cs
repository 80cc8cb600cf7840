/*
 * Card animation step that invokes a callback with the positioner and then completes in the same
 * call. Cancel does not call base.Cancel and fires the callback only if triggerOnCancel was set at
 * construction.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CardAnimEventTrigger : CardTransformAnimation
{
    public delegate void CardAnimEvent(CardPositioner card);
    
    private bool triggerOnCancel;
    public CardAnimEvent onEventTriggered;

    public CardAnimEventTrigger(CardAnimEvent eventTriggeredCallback, bool triggerOnCancel = false)
    {
        this.triggerOnCancel = triggerOnCancel;
        onEventTriggered = eventTriggeredCallback;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        // The callback is invoked without a null check, and it runs before Complete.
        onEventTriggered(positioner);

        Complete();
    }

    public override void Cancel(CardPositioner positioner)
    {
        if (triggerOnCancel)
            onEventTriggered(positioner);
    }
}
