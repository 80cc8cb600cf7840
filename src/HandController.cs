/*
 * Base class for a player's hand. Cards arrive and leave through the PlayerCardOwner hooks: each
 * one is recorded in ownedCards, passed to the subclass's AddCard or RemoveCard, registered with
 * interactable and announced through OnCardAdded or OnCardRemoved. Press, drag, release, tap and
 * long-press input is forwarded to interactable, and movers and hover regions come from the
 * HandLayoutController's slots. Before a batch of cards moves, PrepareForInsertion or
 * PrepareForRemoval records the batch size and sets a one-shot flag. The first slot that then asks
 * for its sounds gets a single-card or multi-card sound, and that lookup clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using DG.Tweening;
using JetBrains.Annotations;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Telemetry;
using LANNOLIX.Utility;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(HandLayoutController))]
public abstract class HandController : PlayerCardOwner, IRequiresInsertPreparation, IRequiresRemovalPreparation, ISortedSourceCardProvider
{
    #region Inspector Members

    [Header("Queued Audio Hooks (Optional)")] [SerializeField]
    protected List<CardMover.SfxDelaySettings> prequeueSfx = new();

    /// <summary>
    /// Indexes into prequeueSfx. FilterPreQueueSFX picks the single-card entry for a one-card
    /// insert and the multi-card entry for a larger one; an index at or past the list's count
    /// yields nothing.
    /// </summary>
    [SerializeField] private int sfxIndex_singleCardAdd;
    [SerializeField] private int sfxIndex_multiCardAdd = 1;

    [SerializeField] protected AudioControlHook postqueueSFX, moverEndSFX, multiMoverEndSFX;

    [field: FormerlySerializedAs("enforceHorizontalDragThreshold")]
    [field: SerializeField]
    protected bool enforceHorizontalDragThreshold { get; private set; } = true;


    [SerializeField] protected float dragSensitivity = 1;

    [SerializeField, RequiredDecorator("Need LayoutController to provide hand layout definitions.")]
    private HandLayoutController _layoutController = default;
    #endregion

    #region Subclass-specific API
    public abstract bool IsPickupAllowed();
    public abstract void AddCard(Card3D card);
    public abstract void RemoveCard(Card3D card);
    public abstract IHandFanInteraction interactable { get; }
    #endregion

    #region Inherited API

    public override bool IsPersistentOwner => true;

    #endregion

    #region Events

    public event Action<Card3D> OnCardAdded;
    public event Action<Card3D> OnCardRemoved;
    #endregion

    #region Properties

    public bool preventDragPickup { get; protected set; }
    public int RecentRemovalCount { get; private set; }
    public int RecentInsertionCount { get; private set; }
    public ICardSelectionBridge SelectionBridge { get; private set; }
    public HandLayoutController LayoutController => _layoutController;
    public IEnumerable<HandCardSlot> HandSlots => LayoutController.HandSlots;
    #endregion

    protected List<Card3D> ownedCards = new();

    protected override void Awake()
    {
        base.Awake();
        // Set after base.Awake runs, so every hand starts out allowing drag pickup.
        preventDragPickup = false;
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// True when any owned card is an energy card with at least one attachable entity. Null cards
    /// and cards without cardInfo are skipped, and an empty hand returns false. Only OPPONENT is
    /// ruled out up front, so an UNKNOWN hand is still scanned.
    /// </summary>
    public bool HasPlayableEnergy()
    {
        //You cannot play your opponent's cards
        if (playerID == PlayerID.OPPONENT)
        {
            return false;
        }

        return GetOwnedCards().Any(card => card?.cardInfo != null && card.cardInfo.isEnergy &&
                                      card.cardInfo.attachableEntities.Count > 0);
    }

    public void ConfigureNewHandSlot(HandCardSlot newSlot)
    {
        // Every slot receives the two one-shot selectors below as delegates, so all slots read the
        // same batch flags.
        newSlot.ApplySFXReferences(prequeueSfx, postqueueSFX, FilterPreQueueSFX, GetMoverEndSFX);
    }

    protected override void ModifyGainedCard3D(Card3D card)
    {
        base.ModifyGainedCard3D(card);
        card.view.CleanUpAttachedItems();
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        // AddCard runs before the card joins ownedCards, so a GetOwnedCards call made inside
        // AddCard does not include it yet.
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);
        AddCard(data.card);
        ownedCards.Add(data.card);
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop)
    {
        base.ProcessCardGainedResult(data, gainedFromDrop);
        interactable.OnCardAdded(data.card);
        data.card.view.SetDragStatusProvider(interactable);

        OnCardAdded?.Invoke(data.card);
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        SendCardPlayedFromHandTelemetry(data, droppingCard);
        
        // Undoes the setup done on gain: interactable forgets the card, listeners are told, the
        // card becomes interactable again and its drag status provider is cleared.
        interactable.OnCardRemoved(data.card);
        OnCardRemoved?.Invoke(data.card);
        data.card.interactions.canInteract = true;
        data.card.view.SetDragStatusProvider(null);

        // Only opponent and unknown hands play the flip sound when a card leaves them.
        if (playerID is PlayerID.OPPONENT or PlayerID.UNKNOWN)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.flipCardAudio);
        }
    }

    public override void AfterGainOwnershipMoverAssignment(OwnerData data)
    {
        base.AfterGainOwnershipMoverAssignment(data);

        interactable.OnCardAddedPostMoverAssignment(data.card);
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        ownedCards.Remove(data.card);
        RemoveCard(data.card);
    }

    private static void SendCardPlayedFromHandTelemetry(OwnerData data, bool droppingCard)
    {
        // Only a LOCAL card being dropped can count as played. For example, a non-trainer Daldedor
        // dropped on BENCH sends the event, but any card removed without a drop sends nothing.
        var localFromHand = data.card.playerID == PlayerID.LOCAL && droppingCard;
        var shouldSendTelemetry = false;

        if (localFromHand)
        {
            // These two checks are separate ifs, so a card that is both Daldedor and trainer is
            // decided by the trainer check.
            if (data.card.isDaldedor)
                shouldSendTelemetry = data.playerPos is PlayerPos.ACTIVE or PlayerPos.BENCH;

            if (data.card.isTrainer)
                shouldSendTelemetry = data.playerPos is PlayerPos.PENDING or PlayerPos.STADIUM;
        }

        if (shouldSendTelemetry)
        {
            var cardPlayedEvent = new CardPlayedFromHandEvent(
                data.card.cardInfo.cardName,
                data.card.cardSourceID,
                MonoSingleton<MatchManager>.instance.currentMatch.matchID,
                "Not Attached",
                "Not Attached"
            );

            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(cardPlayedEvent);
        }
    }

    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // The input handlers forward to interactable without calling the base class; only OnEnter
        // and OnExit also run the base first.
        interactable.OnCardPressed(card, touchPosScreen, isAltPress);
    }

    public override void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        interactable.OnCardDragged(card, touchPosScreen, isAltPress);
    }

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress,
        bool prohibitDropHandling = false)
    {
        interactable.OnCardRelease(card, touchPosScreen, isAltPress, prohibitDropHandling);
    }

    /// <summary>
    /// Every tap is reported as delegated, and SendTapToDelegatedHandler passes it on to
    /// interactable.OnCardTapped.
    /// </summary>
    protected override bool IsTapBehaviorDelegated(Card3D tappedCard) => true;
    
    protected override void SendTapToDelegatedHandler(Card3D tappedCard, Vector2 touchPosScreen, bool isAltPress)
    {
        interactable.OnCardTapped(tappedCard, touchPosScreen, isAltPress);
    }

    public override void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        interactable.OnCardLongPress(card, touchPosScreen, isAltPress);
    }

    public override void OnEnter(Card3D card, Vector2 touchPosScreen)
    {
        base.OnEnter(card, touchPosScreen);
        interactable.OnEnter(card, touchPosScreen);
    }

    public override void OnExit(Card3D card, Vector2 touchPosScreen)
    {
        base.OnExit(card, touchPosScreen);
        interactable.OnExit(card, touchPosScreen);
    }

    public override CardMover GetMover(Card3D card3D)
    {
        return LayoutController.GetMoverForCard(card3D);
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        return ownedCards;
    }

    public override void Reveal(Card3D card)
    {
        base.Reveal(card);
        card.positioner.SetMover(MonoSingleton<MatchManager>.instance.RevealMover);
        card.positioner.GoToPreviousMover(false);
    }

    #region Handle Query Specification

    public Func<bool> PrepareForRemoval(List<KeyValuePair<int, string>> removalIndexes)
    {
        // Both Prepare methods store the batch size, set the matching one-shot flag and return a
        // delegate that always returns false.
        RecentRemovalCount = removalIndexes.Count;
        AwaitingFirstRemoval = true;
        return NeverBlocking;
    }

    public Func<bool> PrepareForInsertion(List<KeyValuePair<int, string>> insertIndices)
    {
        RecentInsertionCount = insertIndices.Count;
        AwaitingFirstInsert = true;
        return NeverBlocking;
    }

    private IEnumerable<CardMover.SfxDelaySettings> FilterPreQueueSFX(
        List<CardMover.SfxDelaySettings> allPrequeueSFX)
    {
        // Because this is an iterator, nothing here runs until a caller enumerates the result. The
        // first enumeration after PrepareForInsertion clears the flag, so the other slots in the
        // same batch get an empty sequence.
        if (!AwaitingFirstInsert)
            yield break;
        
        AwaitingFirstInsert = false;

        LogUnexpectedIndexState();

        // With the default indices 0 and 1, a three-card insertion yields prequeueSfx[1], a
        // one-card insertion yields prequeueSfx[0], and a count of zero yields nothing.
        if (RecentInsertionCount > 1 && sfxIndex_multiCardAdd < prequeueSfx.Count)
        {
            yield return prequeueSfx[sfxIndex_multiCardAdd];
        }

        if (RecentInsertionCount == 1 && sfxIndex_singleCardAdd < prequeueSfx.Count)
        {
            yield return prequeueSfx[sfxIndex_singleCardAdd];
        }
    }

    private void LogUnexpectedIndexState()
    {
    }

    private AudioControlHook GetMoverEndSFX()
    {
        // The first call after PrepareForRemoval returns multiMoverEndSFX if more than one card
        // was removed, otherwise moverEndSFX. Later calls return null until the next
        // PrepareForRemoval.
        if (!AwaitingFirstRemoval)
            return null;

        AwaitingFirstRemoval = false;

        if (RecentRemovalCount > 1)
            return multiMoverEndSFX;

        return moverEndSFX;
    }

    private bool AwaitingFirstRemoval;

    private bool AwaitingFirstInsert;

    #endregion

    #region Selection Bridge

    public void AssignSelectionBridge(ICardSelectionBridge bridge)
    {
        SelectionBridge = bridge;
    }

    public void ClearSelectionBridge()
    {
        SelectionBridge = null;
    }

    #endregion


    #region Verification

    public bool ValidateCompletedRemoval(out string issueNotes)
    {
        issueNotes = "";
        return true;
    }

    public bool ValidateCompletedInsertion(out string issueNotes)
    {
        issueNotes = "";
        return true;
    }

    private bool NeverBlocking() => false;
    #endregion
    
    #region Query Processing
    /// <summary>
    /// Returns the first card in the hand that is also among the valid inputs for some arbitrary query.
    /// </summary>
    /// <returns>An EntityID string of a card required by a query.</returns>
    [CanBeNull]
    public string GetFirstCardAmongValidOptions(List<EntityOption> options)
    {
        // Slots are checked in reverse layout order, and options in list order within each slot.
        // For example, with slots A, B and C where the options match A and C, C's option is
        // returned. The result is null if no slot holds any option.
        foreach (var orderedSlot in LayoutController.HandSlots.Reverse())
        {
            var requiredCard = options.FirstOrDefault(option => orderedSlot.DoesSlotContainCardEntityID(option.entityID));

            if (requiredCard is not null)
                return requiredCard.entityID;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Returns the first slot that holds the card, or null if no slot does.
    /// </summary>
    protected override IHoverInspectionRegionProvider GetHoverInspectionRegionForCard(Card3D card) =>
        HandSlots.FirstOrDefault(slot => slot.DoesSlotContainCard(card));
}
