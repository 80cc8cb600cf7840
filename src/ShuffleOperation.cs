using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using UnityEngine;

/// <summary>
/// Shuffles a deck.
/// </summary>
public class ShuffleOperation : MatchOperation
{
    private ShuffleCardsModification mod = null;
    private int numWaitingForDetach = 0;
    private int numDetachFinished = 0;
    /// <summary>
    /// These counters are static, so they are shared by every shuffle in flight; the wait below
    /// assumes only one ShuffleAndWaitForServer runs at a time, and a second call resets them
    /// mid-wait.
    /// </summary>
    private static int numCompleteCallbacksInvoked = 0;
    private static int numCompleteCallbacksExpected = 0;

    public ShuffleOperation(MatchOperationResult operation, ShuffleCardsModification mod)
        : base(operation, mod)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        // A non-empty card list means the server named the exact cards; otherwise the whole board
        // position owning shuffledPos shuffles itself.
        if (mod.entitiesShuffled != null && mod.entitiesShuffled.Count > 0)
        {
            yield return ShuffleSpecificCards(mod.entitiesShuffled);
        }
        else
        {
           var assignment = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(mod.shuffledPos) as IShuffleable;

            // If the position has no IShuffleable owner nothing runs and
            // operationCompletedNormally stays false, so the operation is treated as not finished
            // normally.
            if (assignment != null)
            {
                yield return assignment.Shuffle(mod.excludedPositions, mod.shuffleBeforeMovement, () => { operationCompletedNormally = true; });
            }
        }
    }

    /// <summary>
    /// Cards nested under another card are first detached to TempOwner and their move animations
    /// awaited, so the shuffle mover starts from cards with a plain owner.
    /// </summary>
    IEnumerator ShuffleSpecificCards(List<CardAddress> publicEntityIds)
    {
        List<Card3D> cardsToShuffle = new List<Card3D>();
        List<Card3D> cardsThatNeedToShuffleOutFirst = new List<Card3D>();

        foreach(var c in publicEntityIds)
        {
            var card = MonoSingleton<MatchManager>.instance.GetCard(c.entityID, BoardPos.UNKNOWN);
            cardsToShuffle.Add(card);

            if(card.owner is Card3D) //Card owned by card, likely because it was in a stack when the target spec got logged. We need to detach it
            {
                cardsThatNeedToShuffleOutFirst.Add(card);
            }
        }

        // Set from the count before any trigger is queued, so the wait loop cannot see done equal
        // to expected too early; with zero stacked cards the loop is skipped.
        numWaitingForDetach = cardsThatNeedToShuffleOutFirst.Count;

        foreach(var card in cardsThatNeedToShuffleOutFirst)
        {
            card.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner);
            card.positioner.QueueAnimation(new CardAnimEventTrigger(IncrementNumDetachedComplete));
        }

        while(numDetachFinished < numWaitingForDetach)
        {
            yield return null;
        }

        // Reset so the timeout report shows zeros once detaching is over, rather than stale
        // counts.
        numDetachFinished = 0;
        numWaitingForDetach = 0;


        yield return ShuffleAndWaitForServer(MonoSingleton<MatchManager>.instance.Shuffler, mod.shuffleBeforeMovement, cardsToShuffle, PrivatizeRegisteredCard,
            () => { operationCompletedNormally = true; });
    }

    void PrivatizeRegisteredCard(CardPositioner pos)
    {
        pos.card.Privatize(pos.card.CurrentOwnerBoardPos);
    }

    void IncrementNumDetachedComplete(CardPositioner pos)
    {
        numDetachFinished++;
    }

    /// <summary>
    /// Needs at least one card: cardsToShuffle[0] supplies the player whose shuffle is prepared, so
    /// an empty list throws.
    /// </summary>
    public static IEnumerator ShuffleAndWaitForServer(ShuffleMover shuffler, bool shuffleBeforeMovement, List<Card3D> cardsToShuffle,
        CardAnimEventTrigger.CardAnimEvent updateShuffledCardOnShuffleComplete, System.Action onShuffleComplete = null)
    {
        shuffler.PrepareForUpcomingShuffle(shuffleBeforeMovement, cardsToShuffle[0].playerID);


        //Set the owner of all cards being shuffled
        foreach (Card3D target in cardsToShuffle)
        {
            //Temporarily set the cards' owner to a known 'safe' owner - the TempOwner (WaitingOwner if shuffling pre-movement)
            target.SetOwnership(shuffleBeforeMovement ? MonoSingleton<MatchManager>.instance.TempOwner : MonoSingleton<MatchManager>.instance.WaitingOwner);
        }

        // Ownership is changed first and movers assigned only after this frame, matching the
        // comment's order; swapping them would start movement before the board settles.
        yield return null; //Wait a frame for the rest of the board to set up after operations were executed, (BUT BEFORE WE START MOVING THINGS)

        foreach (Card3D target in cardsToShuffle) //Assign all the cards' positioners to move to the new 'safe' locations
        {
            target.positioner.SetMover(shuffler);
        }

        while (shuffler.IsShuffleInProgress) //Wait for all the cards to stop moving
        {
            yield return null;
        }

        if (updateShuffledCardOnShuffleComplete != null) //Update the shuffled cards when everything is done (changes their owner back to where they actually should be).
        {                                                //This is a consumer-defined behavior because we only want to privatize/redaginate cards the client doesn't know the true (types of) owner of.

            // Expected is set before queuing, one callback per card; e.g. 5 cards means the loop
            // waits until 5 IncrementNumCompletionCallbacksInvoked triggers have fired.
            numCompleteCallbacksExpected = cardsToShuffle.Count;
            numCompleteCallbacksInvoked = 0;

            foreach (var card in cardsToShuffle)
            {
                card.positioner.QueueAnimation(new CardAnimEventTrigger(updateShuffledCardOnShuffleComplete));
                // Queued after the consumer's callback on the same positioner, so the count only
                // rises once that card's update has run.
                card.positioner.QueueAnimation(new CardAnimEventTrigger(IncrementNumCompletionCallbacksInvoked));
            }

            //I'm seeing issues with cards shuffling, getting finked by the shuffle complete event before all of them had updated themselves to their shuffled position.
            //Not sure where the issue lies, but I poured redundant checks into other places before thinking to check the callback event itself.
            //It appears to have existed prior to the uberHand code being present, so we likely just have some rare logic issue causing it.
            //The point is, this counter is to make sure the callback has executed before we take the shuffle operation off the queue.

            while (numCompleteCallbacksInvoked < numCompleteCallbacksExpected)
            {
                yield return null;
            }

            numCompleteCallbacksInvoked = 0;
            numCompleteCallbacksExpected = 0;

        }

        // One more frame after all callbacks before reporting completion to the caller.
        yield return null;
        onShuffleComplete?.Invoke();
    }

    static void IncrementNumCompletionCallbacksInvoked(CardPositioner unused)
    {
        numCompleteCallbacksInvoked++;
    }

    #region FailureDebugging

    /// <summary>
    /// Exceeding 6 seconds triggers the timeout path, which reports the counters below and then
    /// calls CleanupAfterOperationFailure.
    /// </summary>
    protected override float TimeoutDuration_s => 6f; //Shuffle operations shouldn't take longer than this, so timing out is an extremely notable event

    protected override void AppendOperationSpecificTimeoutData(LANNOLIX.NewRelic.IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt);

        evt.Add("ShflDetachExpected", numWaitingForDetach);
        evt.Add("ShflDetachDone", numDetachFinished);

        evt.Add("ShflMovesExpected", numCompleteCallbacksExpected);
        evt.Add("ShflMovesDone", numCompleteCallbacksInvoked);
        // Y here with moves-done below expected tells whether the stall was in the mover or in the
        // per-card callbacks.
        evt.Add("ShflInProgress", MonoSingleton<MatchManager>.instance.Shuffler.IsShuffleInProgress ? "Y" : "N");
        evt.Add("ShflB4Move", (mod.shuffleBeforeMovement) ? "Y" : "N");
    }

    /// <summary>
    /// Finishes the shuffle without animation so the board ends in the shuffled state even when the
    /// animated run stalled.
    /// </summary>
    protected override void CleanupAfterOperationFailure()
    {
        if (mod.entitiesShuffled != null && mod.entitiesShuffled.Count > 0)
        {
            foreach (var card in mod.entitiesShuffled.Select(ca => MonoSingleton<MatchManager>.instance.GetCard(ca.entityID, BoardPos.UNKNOWN)).ToList())
            {
                if (card.owner is Card3D) //Card owned by card, likely because it was in a stack when the target spec got logged. We need to detach it
                {
                    card.SetOwnership(MonoSingleton<MatchManager>.instance.TempOwner); //Set it to temp owner to teleport it back to deck
                    // Stopping animations snaps the card to its new owner's position instead of
                    // leaving it mid-move.
                    card.positioner.StopAllAnimations(); //This sets the card back to the correct position for its owner
                }
            }

            ShuffleAndWaitForServer_Immediate(MonoSingleton<MatchManager>.instance.Shuffler, mod.shuffleBeforeMovement, 
                                              mod.entitiesShuffled.Select(ca => MonoSingleton<MatchManager>.instance.GetCard(ca.entityID, BoardPos.UNKNOWN)).ToList());
        }
        else
        {
            var assignment = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(mod.shuffledPos) as IShuffleable;
            assignment?.ShuffleImmediate(mod.excludedPositions, mod.shuffleBeforeMovement);
        }
    }

    /// <summary>
    /// Same owner assignment as the animated version but forces each card into place and privatizes
    /// it at once, with no frame waits; it also indexes cardsToShuffle[0], so it needs a non-empty
    /// list.
    /// </summary>
    public static void ShuffleAndWaitForServer_Immediate(ShuffleMover shuffler, bool shuffleBeforeMovement, List<Card3D> cardsToShuffle)
    {
        shuffler.PrepareForUpcomingShuffle(shuffleBeforeMovement, cardsToShuffle[0].playerID);

        //Set the owner of all cards being shuffled
        foreach (Card3D target in cardsToShuffle)
        {
            //Temporarily set the cards' owner to a known 'safe' owner - the TempOwner (WaitingOwner if shuffling pre-movement)
            target.SetOwnership(shuffleBeforeMovement ? MonoSingleton<MatchManager>.instance.TempOwner : MonoSingleton<MatchManager>.instance.WaitingOwner);
        }

        foreach (Card3D target in cardsToShuffle) //Assign all the cards' positioners to move to the new 'safe' locations
        {
            target.positioner.SetMover(shuffler);
            shuffler.ForceMovedCardIntoPosition(target.positioner);
            target.Privatize(target.CurrentOwnerBoardPos);
        }
    }

    #endregion
}
