/*
 * Card animation step that waits a fixed number of seconds by running an empty DOTween tween and
 * completing when the tween ends. Stop kills the tween so its completion cannot fire later.
 */
using DG.Tweening;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class CardAnimDelay : CardTransformAnimation
{
    public float durationInSeconds = 1;
    Tweener tween;

    public CardAnimDelay()
    {
        // This constructor overrides the field initializer, so a default-constructed instance
        // waits zero seconds.
        durationInSeconds = 0f;
    }

    public CardAnimDelay(CardAnimDelay copy) : base(copy)
    {
        durationInSeconds = copy.durationInSeconds;
    }

    public CardAnimDelay(float durationInSeconds) { 
	   this.durationInSeconds = durationInSeconds;
    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);
        this.tween = DOTween.To(x => { }, 0, 1, durationInSeconds);
        tween.onComplete = Complete;
    }

    public override void Stop()
    {
        base.Stop();
        // without this the delay will effect later animations regardless
        TweenExtensions.Kill(tween); 
    }
}
