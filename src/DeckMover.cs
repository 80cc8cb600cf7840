/*
 * Lays cards out as a face-down deck under this transform: each card is offset by cardOffset times
 * its CardOrder and rotated by cardRot. Every arriving card first receives a staggered delay from
 * the base class. A card with no previous mover is reparented and placed instantly. A card whose
 * previous mover type has no sequence is animated back through ReturnCard. A group arriving from a
 * deck lift switches to the lift delay settings until the whole group finishes. Cards still owned
 * by a DeckController are then privatized to this side's deck board position.
 */
using UnityEngine;
using DG.Tweening;
using System.Runtime.CompilerServices;

public class DeckMover : MultiCardDelayMover, IEndpointPositionOffsetProvider
{
    [SerializeField]
    AudioControlHook multiDrawSFX;

    /// <summary>
    /// By default each card sits one card depth higher along y than the one below it.
    /// </summary>
    [SerializeField]
    private Vector3 cardOffset = new Vector3(0, Card3D.cardDepth, 0);
    private Quaternion cardRot = Quaternion.Euler(-90, 0, 0);
    [SerializeField]
    DeckController deck = default;
    [SerializeField]
    Transform topDeckAnchor = default;
    [SerializeField]
    bool IsLocalPlayerDeck = false;

    float deckHeight = default;

    bool movingGroupFromLift = false;
    [SerializeField]
    float liftReturnInitDelay = 0.1f;
    [SerializeField]
    float liftReturnDelayReduction = 0.02f;
    [SerializeField]
    float liftReturnMinDelay = 0.0f;


    public override bool IsRootMoverForRealOwner => true;


    protected override AudioControlHook GetSFX_MoverEnd(CardPositioner pos)
    {
        // Drawing two or more cards at once plays multiDrawSFX instead of the base class sound.
        if (deck.NumRemovedCards <= 1)
        {
            return base.GetSFX_MoverEnd(pos);
        }

        return multiDrawSFX;
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        // Only the first card of a group arriving from DeckLift applies the override. The flag
        // stays set until OnAllCardsFinishedProcessing, so the rest of the group shares the same
        // timing.
        if(positioner.LastMoverType == MoverType.DeckLift && !movingGroupFromLift)
        {
            movingGroupFromLift = true;
            OverrideDelaySettingsForUpcomingMovementGroup(liftReturnInitDelay, liftReturnDelayReduction, liftReturnMinDelay);
        }
        // Passing false leaves the positioner's current animations and parent in place.
        QueueInitialDelay(positioner, false);
        base.MoverStart(positioner);


        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.shuffleAudio2);

        // For a card with no previous mover, the card is parented here and then jumps instantly to
        // cardRot. Its endpoint is shifted by GetCardPositionOffset.
        if (positioner.LastMover == null || positioner.LastMoverType == MoverType.Null)
        {
            CardReparentAnimation reparent = new CardReparentAnimation(this.transform, true);

            CardAnimTimed timed = new CardAnimTimed();
            timed.startingLayer = 10;
            timed.adjustEndpointWithOffsetProvidedByMover = true;
            timed.durationInSeconds = 0;
            timed.targetTransform.rotation = cardRot;

            positioner.QueueAnimation(reparent, this);
            positioner.QueueAnimation(timed, this);
        }
        else if (!HasSequence(positioner.LastMoverType))
        {
            ReturnCard(positioner);
        }
        if (positioner.LastMover != null)
        {
            // Queued after the movement, so privatizing happens once the card arrives. A Deck-type
            // mover uses player zero; any other type uses player one.
            positioner.QueueAnimation(new CardAnimEventTrigger((CardPositioner card) =>
            {
                if (card.card.owner is DeckController)
                {
                    card.card.Privatize( Board.GetBoardPos(PlayerPos.DECK, (Type == MoverType.Deck ? PlayerID.PLAYER_ZERO : PlayerID.PLAYER_ONE)));
                }
            }, false), this);
        }
    }

    protected override void OnAllCardsFinishedProcessing()
    {
        base.OnAllCardsFinishedProcessing();
        movingGroupFromLift = false;
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardsToPrizePile2);
    }

    /// <summary>
    /// If the card's view mode differs from this mover's, it is first unparented, bounced up by
    /// cardHeight in world space, and switched to the mover's view. It is then parented here,
    /// raised by cardHeight on z above its slot, and lowered to z 0 on layer 10. Each timed step
    /// takes 0.2 s.
    /// </summary>
    public void ReturnCard(CardPositioner positioner)
    {
        if (positioner.card.view.cardViewMode != viewMode)
        {
            positioner.QueueAnimation(CardReparentAnimation.ToNull(), this);

            CardAnimTimed bounceAnim = new CardAnimTimed();
            bounceAnim.durationInSeconds = .20f;
            bounceAnim.space = Space.World;
            bounceAnim.isTransformAnOffset = true;
            bounceAnim.targetTransform.position = new Vector3(0, Card3D.cardHeight, 0);
            bounceAnim.easeType = Ease.InQuad;
            positioner.QueueAnimation(bounceAnim, this);

            CardAnimViewTransition view = new CardAnimViewTransition();
            view.viewMode = viewMode;
            positioner.QueueAnimation(view, this);
        }

        positioner.QueueAnimation(GetParentingAnim(), this);

        // Slot height comes from the card's order. For example, CardOrder 3 gives 3 *
        // cardOffset.y.
        float yPos = GetPositionForIndex(positioner.CardOrder).y;

        CardAnimTimed toHeight = new CardAnimTimed();
        toHeight.durationInSeconds = .20f;
        toHeight.easeType = Ease.InQuad;
        toHeight.targetTransform.position = new Vector3(0, yPos, Card3D.cardHeight);
        toHeight.targetTransform.rotation = cardRot;
        positioner.QueueAnimation(toHeight, this);

        CardAnimTimed timedAnim = new CardAnimTimed();
        timedAnim.durationInSeconds = .20f;
        timedAnim.easeType = Ease.InQuad;
        timedAnim.targetTransform.position = new Vector3(0, yPos, 0);
        timedAnim.targetTransform.rotation = cardRot;
        timedAnim.endingLayer = 10;
        positioner.QueueAnimation(timedAnim, this);
    }

    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        return GetPositionForIndex(positioner.CardOrder);
    }

    /// <summary>
    /// Index 0 sits at the origin, and each further index adds one cardOffset.
    /// </summary>
    public Vector3 GetPositionForIndex(int index)
    {
        return this.cardOffset*index;
    }

    /// <summary>
    /// Instant version of the arrival: it parents the card, places it at its slot with cardRot and
    /// unit scale in zero time, and privatizes it at once.
    /// </summary>
    protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
    {
        base.QueueInstantAnimToFinalPosition(pos);

        pos.QueueAnimation(GetParentingAnim(), this);
        pos.QueueAnimation(new CardAnimTimed(0, Space.Self, GetCardPositionOffset(pos), cardRot, Vector3.one), this);

        if (pos.card.owner is DeckController)
        {
            pos.card.Privatize(Board.GetBoardPos(PlayerPos.DECK, (Type == MoverType.Deck ? PlayerID.PLAYER_ZERO : PlayerID.PLAYER_ONE)));
        }
    }

}
