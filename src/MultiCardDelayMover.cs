/*
 * Staggers a group of card movements. Each QueueInitialDelay call queues the accumulated delay,
 * then adds a step that shrinks by the reduction each time but never drops below the minimum.
 * OnAllCardsFinishedProcessing restores the serialized settings for the next group, and
 * OverrideDelaySettingsForUpcomingMovementGroup swaps in other values for the current one.
 */
using UnityEngine;

public class MultiCardDelayMover : CardMover
{
    [SerializeField]
    float initialDelay = 0.1f;

    [SerializeField]
    float delayReduction = 0.01f;

    [SerializeField]
    float minDelay = 0.01f;

    private float currentAccumulatedDelay = 0;

    /// <summary>
    /// Until the first group finishes, this step starts at 0.1 whatever initialDelay is set to.
    /// </summary>
    private float subsequentDelay = 0.1f;

    bool overrideSettings = false;
    float overrideDelayReduction = 0.01f;
    float overrideMinDelay = 0.01f;

    protected void QueueInitialDelay(CardPositioner positioner, bool stopAndParentToNull)
    {
        // Worked through with step 0.1, reduction 0.01 and minimum 0.01: the first card waits 0,
        // the second 0.1 and the third 0.19, while the step shrinks by 0.01 per card. After ten
        // cards the step stays at 0.01.
        float delayToQueue = currentAccumulatedDelay;
        currentAccumulatedDelay += subsequentDelay;
        subsequentDelay -= overrideSettings ? overrideDelayReduction : delayReduction;
        if (subsequentDelay < (overrideSettings ? overrideMinDelay : minDelay))
        {
            subsequentDelay = overrideSettings ? overrideMinDelay : minDelay;
        }

        if (stopAndParentToNull)
        {
            positioner.StopAllAnimations();
            positioner.QueueAnimation(new CardReparentAnimation(null, true), this);
        }
        

        if (delayToQueue > 0)
        {
            positioner.QueueAnimation(new CardAnimDelay(delayToQueue), this);
        }
        else
        {
            // A zero delay still waits one frame.
            positioner.QueueAnimation(new CardAnimFrameDelay(1), this);
        }

    }

    /// <summary>
    /// Restarts the accumulator and uses the given step, reduction and minimum until
    /// OnAllCardsFinishedProcessing clears the override.
    /// </summary>
    public void OverrideDelaySettingsForUpcomingMovementGroup(float newInitDelay, float newDelayReduction, float newMinDelay)
    {
        overrideSettings = true;
        currentAccumulatedDelay = 0;
        subsequentDelay = newInitDelay;
        overrideDelayReduction = newDelayReduction;
        overrideMinDelay = newMinDelay;
    }

    protected override void OnAllCardsFinishedProcessing()
    {
        base.OnAllCardsFinishedProcessing();
        currentAccumulatedDelay = 0;
        subsequentDelay = initialDelay;

        overrideSettings = false;

    }
}
