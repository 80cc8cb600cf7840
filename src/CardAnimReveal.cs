using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using UnityEngine;

/// <summary>
/// Animation for a card that can be revealed. Contains a start position for the movement of the card, as well as an optional offset
/// to apply to cards that are revealed later.
/// </summary>
[Serializable]
public class CardAnimReveal : CardAnimClip
{
    public Vector3 startPos = Vector3.zero;
    public Vector3 endPosOffset = Vector3.zero;
    public float posOffsetDuration = 0;
    private static int currentNumberOfReveals = 0;
    private static int totalNumberOfReveals = 0;
    private float maxCardsToStack = 7;

    public CardAnimReveal(AnimationClip clip) : base(clip)
    {

    }

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        // Move the card for duration of animation
        // Multiply by totalNumberOfReveals so that each card revealed later gets a larger offset.
        // The Y offset is limited by the max number of cards we can stack.
        Vector3 offsetAsPerCard = endPosOffset * totalNumberOfReveals;
        // Min caps the Y offset at endPosOffset.y * maxCardsToStack; for example with y =
        // 0.1 and 9 prior reveals, 0.9 is lowered to 0.7.
        offsetAsPerCard.y = Mathf.Min(offsetAsPerCard.y, endPosOffset.y * maxCardsToStack);
        
        if (posOffsetDuration > 0 && endPosOffset != Vector3.zero)
        {
            // The first reveal has totalNumberOfReveals 0, so it gets no X/Z offset.
            var moveCommand = YieldCommand.Obtain<Vector3>(offsetAsPerCard, MovePosition);
            AnywhereCoroutine.Instance.Run(moveCommand, true);
        }
        // Counters are static, so they are shared by every reveal in play.
        currentNumberOfReveals++;
        // The total keeps counting up, so it drops back only when all reveals clear.
        totalNumberOfReveals++;
    }

    protected override void Clear()
    {
        base.Clear();

        // Each Clear pairs with one Play; the counters go back to zero once no reveal is active.
        currentNumberOfReveals--;

        // Once there are no more cards in the reveal process, reset the counters
        if (currentNumberOfReveals <= 0)
        {
            currentNumberOfReveals = 0;
            totalNumberOfReveals = 0;
        }
    }

    /// <summary>
    /// Moves the animation holder from the start position to the end position over posOffsetDuration.
    /// Uses Anywhere Coroutine to run this method so we start/stop asynchronously.
    /// </summary>
    private System.Collections.IEnumerator MovePosition(Vector3 endPos)
    {
        // Time.smoothDeltaTime steps the fraction, so i / posOffsetDuration stays below 1 inside
        // the loop.
        for (float i = 0; i < posOffsetDuration; i += Time.smoothDeltaTime)
        {
            // Stops quietly if the holder was destroyed while the coroutine ran.
            if(animHolder == null)
            {
                yield break;
            }

            animHolder.transform.position = Vector3.Lerp(startPos, endPos, i / posOffsetDuration);
            yield return new WaitForEndOfFrame();
        }
        // Sets the exact end position, since the loop ends before the fraction reaches 1.
        animHolder.transform.position = endPos;
    }
}
