/*
 * Collects the cards taking part in a shuffle and stacks them by list index. Once they have all
 * finished processing, it plays a shuffle sound, spawns a deck particle effect and hides the cards
 * by scaling them to zero. After timed delays it restores their scale and, unless a move was
 * announced to follow the shuffle, returns every card to its owner. PrepareForUpcomingShuffle sets
 * the flags this final step reads, and shuffleInProgress stays true until the delayed command
 * completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Commands.Audio.CastableCommand;
using LANNOLIX.Coroutines;
using UnityEngine;

public class ShuffleMover : MultiCardDelayMover, IEndpointPositionOffsetProvider
{
    public bool IsShuffleInProgress => shuffleInProgress;
    public void PrepareForUpcomingShuffle(bool shuffleBeforeMovement, PlayerID shuffler)
    {
        // This function is used to notify the mover that there are incoming card movements
        // and a shuffle operation first needs to be completed before they can be moved
        shuffleInProgress = true;
        // The flag is read only when the delayed command runs, and it decides whether cards are
        // handed back to their owners.
        expectMoveOperationAfterShuffle = shuffleBeforeMovement;
        whoIsShuffling = shuffler;
    }

    [SerializeField]
    private Vector3 stackOffset = Vector3.zero;
    [SerializeField]
    private float delayAfterShuffleStart_s = 1.0f;
    [SerializeField]
    private Vector3 shuffleEffectOffset = Vector3.zero;
    [SerializeField]
    private float delayToRevertScale_s = 1.0f;

    private PlayerID whoIsShuffling = PlayerID.UNKNOWN;
    private bool shuffleInProgress = false;
    private bool expectMoveOperationAfterShuffle = false;
    /// <summary>
    /// Arrival order sets each card's stack index. The delayed command clears the list after the
    /// shuffle; nothing here removes cards one at a time.
    /// </summary>
    private List<CardPositioner> movedCards = new List<CardPositioner>();

    protected override void MoverStart(CardPositioner positioner)
    {
        movedCards.Add(positioner);
        QueueInitialDelay(positioner, true);
        base.MoverStart(positioner);
        // The default sequence is used both when no sequence table is assigned and when it lacks
        // the previous mover's type.
        if (previousMoverSequences == null || !previousMoverSequences.HasSequence(positioner.LastMoverType))
        {
            QueueDefaultSequence(positioner, 0.6f);
        }
    }

    protected override void OnAllCardsFinishedProcessing()
    {
        base.OnAllCardsFinishedProcessing();

        MatchAudioCollection.instance?.Play(UnityEngine.Random.Range(1,2)%2 == 0 ? MatchAudioCollection.instance?.shuffleAudio1 : MatchAudioCollection.instance?.shuffleAudio2);

        PlayerID referencedPlayer = whoIsShuffling;
        CardParticleGraphicLoader particle = FXManager.instance.SpawnDeckEffect();
        // The particle loads the card-back graphic of whichever side is shuffling.
        particle.StartLoad(referencedPlayer == PlayerID.PLAYER ? NetworkMatchController.playerCardBackName : NetworkMatchController.opponentCardBackName, null, null, true);
        // Parenting to the first card makes the rotation and shuffleEffectOffset relative to that
        // card. Detaching afterwards keeps the particle in place and stops it from shrinking to
        // zero along with the cards.
        particle.transform.SetParent(movedCards[0].transform);
        particle.transform.localRotation = Quaternion.Euler(90.0f, 0f, 0f);
        particle.transform.localPosition = shuffleEffectOffset;
        particle.transform.localScale = Vector3.one;
        particle.transform.SetParent(null);

        // The first card's scale is remembered and later restored to every card in the list.
        Vector3 prevScale = movedCards.Count > 0 ? movedCards[0].localScale : Vector3.one;
        foreach (CardPositioner positioner in movedCards)
        {
            positioner.transform.localScale = Vector3.zero;
        }

        // The restore must run before the cards are returned. For example, delays of 1.0 and 1.0
        // reset the revert delay to 0.98.
        if (delayToRevertScale_s >= delayAfterShuffleStart_s)
        {
            Debug.LogError($"You need to have scale revert delay (set to {delayToRevertScale_s}) be shorter than delay after shuffle start (set to {delayAfterShuffleStart_s}), as cards are returned to owner in the latter. Forcing scales to match to avoid invisible cards.");
            delayToRevertScale_s = delayAfterShuffleStart_s - 0.02f;
        }

        // Scaled-down cards are restored here on their own, so that none of them are left hidden
        // if they are not all returned together at the end of the sequence.
        AnywhereCoroutine.Instance.YieldForSeconds(delayToRevertScale_s, true).ThenExecute(Command.Obtain(movedCards, prevScale, (List<CardPositioner> scaledDownCards, Vector3 prevScale) => 
        {
            foreach (CardPositioner positioner in scaledDownCards)
            {
                positioner.localScale = prevScale;
            }
        }));

        AnywhereCoroutine.Instance.YieldForSeconds(delayAfterShuffleStart_s, true).ThenExecute(
            Command.Obtain(movedCards,expectMoveOperationAfterShuffle, this, 
                (List<CardPositioner> positionerList, bool movesAfterShuffle, ShuffleMover self) =>
                {
                    if (!movesAfterShuffle)
                    {
                        // shuffle -> back to deck should be from front-most to back-most
                        positionerList.Reverse();
                        foreach (CardPositioner positioner in positionerList)
                        {
                            positioner.card.ReturnToOwner();
                        }
                    }
                    self.shuffleInProgress = false;
                    // Clearing the list lets the next shuffle start with an empty stack.
                    positionerList.Clear();
                }));
    }

    private void QueueDefaultSequence(CardPositioner positioner, float duration)
    {
        var anim = new CardAnimTimed()
        {
            adjustEndpointWithOffsetProvidedByMover = true,
            animatePos = true,
            animateRot = true,
            AnimReferenceName = "DefaultShuffleSequence",
            durationInSeconds = duration,
            space = Space.Self,
            targetTransform =
            {
                rotation = Quaternion.Euler(0f, 180.0f, 0f),
            },
        };

        // The card is reparented, then rotated 180 degrees about Y in local space while moving to
        // its stack offset.
        positioner.QueueAnimation(new CardReparentAnimation(true), this);
        positioner.QueueAnimation(anim, this);
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        // A card that is not in the list gets index -1, which yields -stackOffset.
        int index = movedCards.FindIndex(p => p == positioner);
        return stackOffset * index;
    }

    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        // The instant path reuses the default sequence with zero duration.
        QueueDefaultSequence(pos, 0.0f);
    }
}
