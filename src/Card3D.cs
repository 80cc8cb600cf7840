using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Telemetry;
using DataAccess = CardDatabase.DataAccess;
using MatchLogic;
using RainierClientSDK;

/**
 *  Main shared mono behavior for the 3D prefab used to represent cards used in rainier.
 *  The meat of implementation here is in the ownership system, which governs how cards
 *  are animated between different sets of positions.
 */
[RequireComponent(typeof(CardPositioner), typeof(CardInteractions))]
public class Card3D : PlayerCardOwner, IComparable<Card3D>
{
    [SerializeField] private CardPositioner _positioner;
    [SerializeField] private CardInteractions _interactions;
    [SerializeField] private Card3DViewController _view;
    [SerializeField] private Card3DHealth _health;

    private Transform attachedKnockoutParticles;

    public PlayerID playerID;
    private bool isInOperation = false;

    public static readonly float cardWidth = 6.3f;
    public static readonly float cardHeight = 8.8f;
    public static readonly float cardDepth = 0.06f;

    public void SetHasPossibleActions(bool hasActions)
    {
        hasPossibleActions = hasActions;
    }

    // True if the card currently is selectable for opponent-actions. Set by selectionoverlay
    public bool hasPossibleActions { get; private set; }
    private List<Card3D> attachedCards = new List<Card3D>();
    public CardPositioner positioner { get { return _positioner; } }
    public CardInfo cardInfo { get; private set; }
    public CardInteractions interactions { get { return _interactions; } }
    public Card3DViewController view { get { return _view; } }
    public Card3DHealth health { get { return _health; } }
    private bool isDamage = false;
    private bool isComboParent = false;

    /// <summary>
    /// Determines whether the card has been specifically designated or told to behave as a damage counter card
    /// (As opposed to being a card that's representing a damage counter but would otherwise be behaving 
    /// like a normal card). For that version, check situation-specific criteria using IsDamage
    /// OR check card.health.IsDamage if you need to know if a card has any damage at all
    /// (This card is considered a damage card but health may not be damaged for cases like the status conditions viewer)
    /// </summary>
    public bool IsDamage { get { return isDamage; } }
    public bool IsComboParent { get { return isComboParent; } }

    // Three possible current owning PlayerCardOwners
    public ICardOwner owner { get; private set; }
    public ICardOwner previousOwner { get; private set; }
    public PlayerCardOwner lastKnownPersistentOwner { get; private set; }

    public BoardPos CurrentOwnerBoardPos { get; private set; }

    // Information about the name used in the index
    public CardIndex cardIndex { get; private set; }

    public DataAccess.CardDataRow cardDataRow { get; private set; }
    public string cardBaseEvolutionName { get; private set; }
    public int cardBaseEvolutionId { get; private set; }
    public float drawnAtTimestamp { get; private set; }
    public bool visuallyRevealed { get; private set; }

    public bool cardFocused { get; private set; }
    public bool knockoutPending { get; private set; }
    public int attackFocused { get; private set; } = -1;
    public int abilityFocused { get; private set; } = -1;
    public int retreatFocused { get; private set; } = -1;
    public BoardPos focusTarget { get; private set; }
    public bool dropFocused { get; private set; }
    public bool blockDrag { get; private set; }

    public int NumAttachedCards
    {
        get { return attachedCards.Count; }
    }

    public bool shouldBypassNextChangedOwnership { get; private set; }

    public bool isInitialized
    {
        // Damage-counter cards count as initialized even though they have no entity id.
        get { return entityID != null || IsDamage; }
    }

    // Debugging function to convert a target to a string for card history debugging
    public static string Debug_GetHistoryTargetInfo<T>(T target)
    {
        string str = "\'";
        if (target != null)
        {
            //Show the name of non-mono'd types, as well as the Unity GameObject's name if they are mono'd
            str += target.GetType().Name + " " + ((target as UnityEngine.Object)?.name ?? "nonMono");
        }
        else
        {
            return "null";
        }
        return str + "\'";
    }

    // Debugging function to add messages about a card's history to the debugger
    public void Debug_RegisterHistory(string eventDescription)
    {
    }

    public bool IsInOperation()
    {
        return isInOperation;
    }
    public void SetInOperation(bool isInOperation)
    {
        this.isInOperation = isInOperation;
    }

    private MatchLogic.CardAddress cachedCardAddress;

    public MatchLogic.CardAddress CardAddress
    {
        get
        {
            // The address is built lazily from the entityID at first read. Release clears it, but
            // a later change to entityID does not rebuild it.
            if (cachedCardAddress == null)
            {
                cachedCardAddress = new MatchLogic.CardAddress() { entityID = entityID };
            }
            return cachedCardAddress;
        }
        set
        {
            cachedCardAddress = value;
        }
    }

    public EnergyType _energyType
    {
        get
        {
            // This is only the first typing, and it throws if cardInfo is null or has no typing.
            return cardInfo.cardTyping.First();
        }
    }

    public IEnumerable<EnergyType> SortedEnergyTypes
    {
        get
        {
            return EnergySorting.SortByPublishedOrder(cardInfo.cardTyping);
        }
    }

    /// <summary>
    /// Card source ID of the card, or an empty string if the card is private.
    /// </summary>
    public string cardSourceID
    {
        get
        {
            if (cardInfo != null)
            {
                return cardInfo.cardSourceID;
            }
            return "";
        }
    }

    /// <summary>
    /// This card3D's UUID on the backend model it represents.
    /// </summary>
    public string entityID { get; private set; }

    // Only works for Daldedor cards
    public bool IsMovedByOwnerProvidedMover
    {
        get
        {
            PlayerCardOwner playerOwner = owner as PlayerCardOwner;
            if (playerOwner != null)
            {
                return playerOwner.IsOwnedCardInBaseMover(this);
            }
            return false;
        }
    }

    // Only works for Daldedor cards
    public bool IsIdleInBaseMover
    {
        get
        {
            PlayerCardOwner playerOwner = owner as PlayerCardOwner;
            if (playerOwner != null)
            {
                return playerOwner.IsCardIdleInBaseMover(this);
            }
            return false;
        }
    }

    /// <summary>
    /// Initializes a card with data from the SDK. Use this for setting data on cards you're going to want annimations for
    /// as you'll get the waiting-for-server-owner behavior to enable animating card-just-drawn from the client/server.
    /// </summary>
    ///<param name="playerID">the player this card belongs to</param> 
    /// <param name="entityId">The CM GUID for the card. This does not match up with matchaction IDs</param>
    /// <param name="cardInfo">The SDK card data</param>
    public void SetData(PlayerID playerID, string entityId, RainierClientSDK.CardInfo cardInfo)
    {
        this.playerID = playerID;
        this.entityID = entityId;
        this.cardInfo = cardInfo;
        if (cardInfo != null)
        {
            this.name = "Card3D_" + cardInfo.cardName;
            cardIndex = new CardIndex(cardInfo.cardSourceID);
            cardDataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardInfo.cardSourceID);
            if (cardInfo.isDaldedor)
            {
                AssignEvolutionInfoForSorting(cardDataRow);
            }
            health.Init(this);
            this.view.TransitionToBigCard(cardInfo, true);
            this.drawnAtTimestamp = Time.time;
        }
    }

    /// <summary>
    /// Attaches a transform created by <see cref="FXManager.SpawnKnockoutFX"/> to the card and preserves the ability
    /// to despawn the effect.
    /// </summary>
    public void AttachKnockoutEffectParticles(Transform spawnedEffect)
    {
        if (!spawnedEffect) return;

        this.attachedKnockoutParticles = spawnedEffect;
        _CoreUtils.ParentAndClear(transform, spawnedEffect);
    }

    /// <summary>
    /// If the card has spawned knockout effect particles (with <see cref="AttachKnockoutEffectParticles"/>)
    /// despawn them safely.
    /// </summary>
    public void RemoveCurrentKnockoutEffect()
    {
        if (!attachedKnockoutParticles) return;

        ManagerSingleton<FXManager>.instance.DespawnKnockoutFX(attachedKnockoutParticles);
        attachedKnockoutParticles = null;
    }

    /// <summary>
    /// Initializes a card that was already created, where the card's attributes
    /// might have been changed and need to be updated.
    /// </summary>
    /// <param name="entityId">The entityId of the card to be updated</param>
    public void UpdateData(string entityId, bool initBig)
    {
        entityID = entityId;
        cardInfo = RainierClientSDK.CardInfo.Get(entityID);
        if (cardInfo != null)
        {
            this.name = "Card3D_" + cardInfo.cardName;
            cardIndex = new CardIndex(cardInfo.cardSourceID);
            cardDataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardInfo.cardSourceID);
            if (cardInfo.isDaldedor)
            {
                AssignEvolutionInfoForSorting(cardDataRow);
            }
            health.Init(this);
            // optionally copy to the big card
            if (initBig)
            {
                this.view.Initialize(cardInfo, true);
                this.view.TransitionToBigCard(cardInfo, true);
            }
            else
            {
                this.view.TransitionToBigCard(cardInfo, true);
                this.view.TransitionToSmallCard(cardInfo, true);
            }
            // The draw time is kept if one is already set, and only an unset zero is replaced.
            if (Math.Abs(drawnAtTimestamp) < float.Epsilon)
            {
                drawnAtTimestamp = Time.time;
            }
        }
    }

    /// <summary>
    /// Converts this card to a damage counter counter, which behaves really different
    /// This should run before the card is placed on the board.
    /// </summary>
    /// <param name="numDamage">the number of damage this card will represent</param>
    public void SetToDamageMode(int numDamage)
    {
        view?.SetToDamageMode();
        health?.ClearDamage();
        health?.ModifyDamageTotal(numDamage, false);
        health?.SpawnHiddenDamageBadge();
        // The badge is shown only for a non-zero count. The damage mode flag is set at the end,
        // after the view and health are switched over.
        if (numDamage > 0)
        {
            DamageBadge damageBadge = view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE) as DamageBadge;
            if (damageBadge)
            {
                damageBadge.ApplyPendingText();
                damageBadge.Show();
                damageBadge.HighlightView.AddHighlight(HighlightView.HighlightState.DRAGGABLE_UP);
            }
        }
        isDamage = true;
    }

    /// <summary>
    /// Toggles the special rendering on the parent end in a combo-evolution.
    /// </summary>
    /// <remarks>
    /// This includes spawning a fake copy of the card that is rendered simultaneously,
    /// tweaking its visual style and custom 3D-shader effects, updating the
    /// material references used for distant displays (deck preview, pile viewer),
    /// and enqueuing handling for other badges already rendered on the card.
    ///
    /// The opposite-end card, which is the child mover to this one, handles
    /// suppressing its rendering and badges.
    /// 
    /// Cross-check while editing:
    /// <see cref="ComboEvolutionChildCardMover.BeginEvolutionFrom"/>
    /// </remarks>
    /// <param name="isComboParent">True if the card is being made to render as the highest evolution.</param>
    public void SetToComboParentMode(bool isComboParent)
    {
        this.isComboParent = isComboParent;

        if (isComboParent)
        {
            SpawnFakeFragmentCopy();
        }
        else
        {
            DespawnFakeFragmentCopy();
        }

        view.ForcePersistentRenderAlternateIllustration(isComboParent);
    }

    /// <summary>
    /// Allows a client to set a category that overrides a structured property on this instance.
    /// This is necessary because we can't change a card if we ever get a server update with the missing data.
    /// 
    /// Current uses: Combo evolution
    ///  Pretend a combo parent is, for instance, an energy or trainer so that the child card can be dropped
    /// onto it.
    /// 
    /// Note: we might one day want individual field overrides for locked behavior since this type
    /// of lock will cause significant expensive cache refreshes.
    /// </summary>
    public void SetCardCategoryOverride(CardCategory category)
    {
        this.cardCategoryOverride = category;
    }

    /// <summary>
    /// Removes the card category override that follows the rules of the data.
    /// </summary>
    public void ResetCardCategoryOverride()
    {
        this.cardCategoryOverride = CardCategory.None;
    }

    public CardCategory cardCategoryOverride = CardCategory.None;

    private void SpawnFakeFragmentCopy()
    {
        if (!fakeFragment)
        {
            fakeFragment = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();
        }

        // The copy is parked far off-board before it gets data, so it never flashes on screen at
        // the origin.
        fakeFragment.transform.position = new Vector3(-10_000, -10_000, -10_000);

        fakeFragment.SetData(playerID, entityID, this.cardInfo);
        var mover = this.GetMover(fakeFragment);
        fakeFragment.positioner.SetMover(mover);
        fakeFragment.positioner.StopAllAnimations();
        fakeFragment.view.TransitionToHidden();

        // The copy is inserted at index 0 so it comes first among this card's owned cards.
        // attachedCards also feeds GetOwnedCards and AreAttachmentsBusy.
        attachedCards.Insert(0, fakeFragment);
    }

    private void DespawnFakeFragmentCopy()
    {
        if (!fakeFragment) return;

        // The copy comes out of attachedCards before it is despawned, so the list never holds a
        // pooled card.
        attachedCards.Remove(fakeFragment);
        ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(fakeFragment);
        fakeFragment = null;
    }

    #region Ownership logic

    /// <summary>
    /// Set the ownership of this card.
    /// </summary>
    /// <param name="newOwner">The owner you want to give this card to.</param>
    /// <param name="gainedFromDrop">Whether or not this ownership change was from the result of a drag and drop interaction. Setting this true
    /// tells the newOwner that it's receiving a card through player interactions as opposed to the game engine</param>
    /// <param name="onlyAnimate">Whether or not to just mover without doing anything else, like attachment logic.</param>
    /// <param name="insertionIndex"></param>
    public void SetOwnership(ICardOwner newOwner, bool gainedFromDrop = false, bool reveal = false, bool onlyAnimate = false, bool fromServerOperation = false, int insertionIndex = -1)
    {
        // Update the cached board position for quicker board-position lookup without searching.
        if (newOwner is PlayerCardOwner && !(newOwner is Card3D))
        {
            BoardPos ownerBoardPos = ((PlayerCardOwner)newOwner).boardPos;
            SetCachedBoardPos(ownerBoardPos);
            UpdateCachedBoardPosForAttachedCards(ownerBoardPos);
        }

        if (newOwner == owner)
        {
            return;
        }

        // Focus is cleared before the owner changes. UnfocusCard only starts a coroutine, so the
        // focus indexes reset later, after the move.
        UnfocusCard();

        // A null owner still unfocuses the card but leaves owner unchanged. Release is the place
        // that clears owner.
        if (newOwner == null)
        {
            return;
        }

        OwnerData data = new OwnerData()
        {
            card = this,
            onlyAnimate = onlyAnimate,
            fromServerOperation = fromServerOperation,
            insertionIndex = insertionIndex
        };

        Card3D receivingCard = newOwner as Card3D;

        if (owner != null)
        {
            data.playerPos = newOwner.playerPos;
            owner.OnLoseOwnership(data, gainedFromDrop, reveal);
        }
        // evolve, if dropped on top of a daldedor of the right name
        if (data.card.IsDamage == false && gainedFromDrop && data.card.Category == CardCategory.Daldedor
            && receivingCard != null && receivingCard.isDaldedor && !data.fromServerOperation)
        {
            shouldBypassNextChangedOwnership = false;
            if (gainedFromDrop && !data.fromServerOperation)
            {
                MatchUserOperations.EvolveCard(this.entityID, receivingCard.entityID);
                MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.evolveCard);
                // The previous position is read before the evolve sequence runs, so the telemetry
                // uses the zone the card was dropped from.
                var ppos = owner.playerPos;
                StartCoroutine(EvolveOperation.PlayClientSideEvolveSequence(receivingCard, this));
                SendDaldedorEvolvedFromHandTelemetry(ppos, receivingCard);
                return;
            }
        }

        previousOwner = owner;
        owner = newOwner;
        if (owner.IsPersistentOwner)
        {
            PlayerCardOwner pOwner = owner as PlayerCardOwner;
            if (pOwner != null)
            {
                lastKnownPersistentOwner = pOwner;
            }
        }

        // OnLoseOwnership was given the new owner's position, while OnGainOwnership gets the old
        // owner's position, or 0 if there was none. Receivers read this as where the card came
        // from.
        data.playerPos = previousOwner == null ? 0 : previousOwner.playerPos;
        owner.OnGainOwnership(data, gainedFromDrop);
        // The card is sent to its new owner's mover before AfterGainOwnershipMoverAssignment runs,
        // so that hook sees the mover already set.
        ReturnToOwner();

        if (owner != null)
        {
            owner.AfterGainOwnershipMoverAssignment(data);
        }
    }

    private void SendDaldedorEvolvedFromHandTelemetry(PlayerPos previousPos, Card3D newOwnerCard)
    {
        if (playerID == PlayerID.LOCAL && previousPos == PlayerPos.HAND)
        {
            var telemetryEvent = new CardPlayedFromHandEvent(cardInfo.cardName, cardSourceID,
                MonoSingleton<MatchManager>.instance.currentMatch.matchID,
                newOwnerCard.cardInfo.cardName, newOwnerCard.cardSourceID);
            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(telemetryEvent);
        }
    }

    /// <summary>
    /// Moves card to the default mover for its current owner. For example, if the owner is a
    /// deck, it will move it onto the deck stack.
    /// Usually you'll want to call SetOwnership to set a new owner and return to it.
    /// This function can come in handy when we simply want to temporarily return an object
    /// to its owner.
    /// </summary>
    ///
    public void ReturnToOwner()
    {
        if (owner != null)
        {
            positioner?.ClearHistory();
            CardMover mover = owner.GetMover(this);
            if (mover == null)
            {
                return;
            }
            positioner?.SetMover(mover);
        }
    }

    ///<summary>
    ///Determine whether or not the current card owner and positioning is in sync.
    ///i.e. called IsInOwnerSlot because located in the correct position inside it's located owner
    /// </summary>
    public bool IsInOwnerSlot()
    {
        return owner.GetMover(this) == positioner.CurrentMover;
    }

    public bool CanAttach(Card3D attachCard)
    {
        // While the tutorial blocks input, only the drop-focused card accepts attachments.
        if (FTUEMatchManager.Instance.blockInputs && !dropFocused)
        {
            return false;
        }

        if (attachCard.isDamage)
        {
            // A damage counter can attach only when something is listening for card attachment.
            // Other cards need this card's id in their attachable list.
            return cardAttachedListener != null;
        }
        return attachCard.cardInfo.attachableEntities.Contains(cardInfo.entityID);
    }
    #endregion


    /// <summary>
    /// Checks to see if any attached cards are busy. For now, just checks attached energy
    /// and to see if it is in an operation.
    /// </summary>
    /// <returns></returns>
    public bool AreAttachmentsBusy()
    {
        // The card counts as busy while any child is animating, is in an operation, or is not yet
        // held by an energy, tool or Daldedor attachment mover. A child still moving toward this
        // card therefore counts as busy.
        return GetOwnedCards().Any((childCard) => childCard.positioner.isAnimating || childCard.IsInOperation() ||
        (!(childCard.positioner.CurrentMover is Card3DAttachmentController) && !(childCard.positioner.CurrentMover is Card3DDaldedorAttachmentController)));
    }


    /// <summary>
    /// Sets the current pos for this card. This is generally only necessary for Daldedor cards.
    /// </summary>
    /// <param name="newPos"></param>
    public void SetCachedBoardPos(BoardPos newPos)
    {
        if (newPos == BoardPos.Null)
        {
            return;
        }

        CurrentOwnerBoardPos = newPos;
    }

    /// <summary>
    /// Updates the cached board position of the attached cards to the specified one.
    /// </summary>
    /// <param name="newPos"></param>
    public void UpdateCachedBoardPosForAttachedCards(BoardPos newPos)
    {
        foreach (Card3D childCard in attachedCards)
        {
            childCard.SetCachedBoardPos(newPos);
        }
    }

    #region Implementation of PlayerCardOwner's virtual functions

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);

        // Damage-counter cards are never kept in attachedCards. They do not count in
        // NumAttachedCards and are not returned by GetOwnedCards.
        if (!data.card.isDamage)
        {
            attachedCards.Add(data.card);
        }
    }

    protected override void ModifyGainedCard3D(Card3D card)
    {
        base.ModifyGainedCard3D(card);

        PlayerCardOwner playerOwner = owner as PlayerCardOwner;
        if (playerOwner != null)
        {
            card.SetCachedBoardPos(playerOwner.boardPos);
        }
    }

    protected override bool ShouldSendNetworkOperationOnReceiveDrop(OwnerData data)
    {
        // An operation is sent only for a local player's drop that did not come from the server.
        // This stops a server-driven gain from echoing back as a new attach.
        return !IsDropReceiveBehaviorOverridden() /*Don't send operation if we want to override gain behavior*/
            && playerID == PlayerID.LOCAL && data.fromServerOperation == false;
    }

    protected override void SendNetworkOperationForGain(OwnerData data)
    {
        MatchUserOperations.AttachCard(data.card.entityID, this.entityID);
        SendCardAttachedFromHandTelemetry(data);
    }

    private void SendCardAttachedFromHandTelemetry(OwnerData data)
    {
        // Attach telemetry is sent only for a non-Daldedor card moved from hand onto a Daldedor on
        // the bench or active spot. data.playerPos here is the previous position set in
        // SetOwnership.
        if ((owner.playerPos == PlayerPos.BENCH || owner.playerPos == PlayerPos.ACTIVE)
            && !data.card.isDaldedor && data.playerPos == PlayerPos.HAND)
        {
            var telemetryEvent = new CardPlayedFromHandEvent(data.card.cardInfo.cardName, data.card.cardSourceID,
                                MonoSingleton<MatchManager>.instance.currentMatch.matchID,
                                cardInfo.cardName, cardSourceID);
            ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(telemetryEvent);
        }
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        attachedCards.Remove(data.card);
    }

    protected override void SendRemovedCardToCustomPassthroughMover(Card3D card)
    {
        if (card.IsToolOrEnergy())
        {
            if (card.positioner.CurrentMover is Card3DAttachmentController)
            {
                view.attachments.QueueDetachSequence(card);
            }
        }
    }

    bool doAttachmentsRequireRefresh = false;
    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        base.ProcessCardRemovalResult(data, droppingCard);
        // Several tool or energy removals in one frame are merged into one layout refresh on the
        // next frame. The flag blocks further schedules until that frame runs.
        if (data.card.IsToolOrEnergy() && !doAttachmentsRequireRefresh)
        {
            doAttachmentsRequireRefresh = true;
            AnywhereCoroutine.Instance.YieldForFrame(true).ThenExecute(Command.Obtain(/*This card*/this, (Card3D self) =>
            {
                if (self.doAttachmentsRequireRefresh)
                {
                    self.ForceRefreshAttachmentLayouts();
                }
                self.doAttachmentsRequireRefresh = false;
            }));
        }
    }

    public void ForceRefreshAttachmentLayouts()
    {
        view.attachments._energyAttachmentController.RefreshAttachments(null, true);
        view.attachments._toolAttachmentController.RefreshAttachments(null, true);
    }

    public bool IsToolOrEnergy()
    {
        // If isDaldedor throws, the type of the current mover decides instead.
        try
        {
            return !isDaldedor;
        }
        catch (Exception)
        {
            return positioner.CurrentMover.Type == MoverType.AttachedCardEnergy ||
                   positioner.CurrentMover.Type == MoverType.AttachedCardTool;
        }
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        return attachedCards;
    }

    public override CardMover GetMover(Card3D card3D)
    {
        return view?.attachments?.GetMover(card3D);
    }
    #endregion

    public void SetHighlight(HighlightView.HighlightState newState)
    {
        view.SetHighlight(newState);
    }

    public void FTUERevertHighlight()
    {
        view.FTUERevertHighlight();
    }

    #region Alias functions

    public bool isDaldedor
    {
        get
        {
            // A category override, as used for a combo parent, takes precedence over card data in
            // all three type checks.
            if (cardCategoryOverride != CardCategory.None)
            {
                return cardCategoryOverride == CardCategory.Daldedor;
            }

            if (cardInfo == null)
            {
                return false; //We don't know anything about the card, so most likely it can't be a daldedor.
            }

            return cardInfo.isDaldedor;
        }
    }

    public bool isEnergy
    {
        get
        {
            if (cardCategoryOverride != CardCategory.None)
            {
                return cardCategoryOverride == CardCategory.Energy;
            }

            if (cardInfo == null)
            {
                return false; //We don't know anything about the card, so most likely it can't be energy.
            }

            return cardInfo.isEnergy;
        }
    }

    public bool isTrainer
    {
        get
        {
            if (cardCategoryOverride != CardCategory.None)
            {
                return cardCategoryOverride == CardCategory.Trainer;
            }

            if (cardInfo == null)
            {
                return false; //We don't know anything about the card, so most likely it can't be a trainer.
            }

            return cardInfo.isTrainer;
        }
    }

    public bool isStadium
    {
        get
        {
            return IsPublic && cardInfo.cardFormat == CardFormat.StadiumTrainer;
        }
    }

    public bool isItem
    {
        get
        {
            return IsPublic && cardInfo.cardFormat == CardFormat.ItemTrainer;
        }
    }

    public bool isTool
    {
        get
        {
            return IsPublic && cardInfo.cardFormat == CardFormat.ToolTrainer;
        }
    }

    public bool isSupporter
    {
        get
        {
            return IsPublic && cardInfo.cardFormat == CardFormat.SupporterTrainer;
        }
    }

    /// <summary>
    /// For most cards, returns isTrainer.
    /// Daldedor with actions that work out of play are also usable as trainers.
    /// </summary>
    public bool isUsableAsTrainer
    {
        get
        {
            return IsPublic && (isTrainer || (isDaldedor && cardInfo.activeUsableActions.Any(action => action is CardAction cAction && cAction.worksOutOfPlay)));
        }
    }

    /// <summary>
    /// The top-level categorization of the card as exclusive as possible
    /// </summary>
    public CardCategory Category
    {
        get
        {
            if (isEnergy)
            {
                return CardCategory.Energy;
            }
            if (isDaldedor)
            {
                return CardCategory.Daldedor;
            }
            if (isTrainer)
            {
                return CardCategory.Trainer;
            }
            // A card with no known category returns NumCategories, which stands for none of the
            // three.
            return CardCategory.NumCategories;
        }
    }

    public bool IsPublic
    {
        get
        {
            return cardInfo != null;
        }
    }

    public bool IsPrivate
    {
        get
        {
            return cardInfo == null;
        }
    }

    public bool IsPrize
    {
        get
        {
            return CurrentOwnerBoardPos == BoardPos.PRIZE || CurrentOwnerBoardPos == BoardPos.SECRET;
        }
    }
    #endregion

    #region setters
    public override bool IsPersistentOwner
    {
        get
        {
            return true;
        }
    }
    #endregion

    public void OnDestroy()
    {
        if (GameManager.ApplicationQuitting)
        {
            return;
        }
    }

    #region Reveal Functions

    public void Reveal(bool resetOwner = false)
    {
        if (owner != null)
        {
            if (resetOwner)
            {
                WaitingForServerOwner waitingOwner = owner as WaitingForServerOwner;
                if (waitingOwner != null)
                {
                    waitingOwner.RevealAndReset(this);
                    return;
                }
            }
            owner.Reveal(this);
        }
    }

    #endregion

    public void SetVisuallyRevealed(bool isRevealed)
    {
        visuallyRevealed = isRevealed;
    }

    /// <summary>
    /// Marks whether the card is pending a knockout.
    /// </summary>
    /// <param name="isKnockedOut">True if the card will be knocked out.</param>
    public void SetKoFlag(bool isKnockedOut)
    {
        knockoutPending = isKnockedOut;
    }

    /// <summary>
    /// Puts every field back to its default for pooling. The fake copy and the knockout effects are
    /// despawned so nothing pooled stays attached.
    /// </summary>
    public void Release()
    {
        health?.ClearDamage();
        health?.HideMaxHealth();
        view?.DeInitialize();
        SetInOperation(false);
        isDamage = false;
        isComboParent = false;
        ResetCardCategoryOverride();
        owner = null;
        previousOwner = null;
        lastKnownPersistentOwner = null;
        cardInfo = null;
        if (interactions)
        {
            interactions.Cleanup();
        }
        positioner?.ReleasePositioner();
        cardFocused = false;
        dropFocused = false;
        attackFocused = -1;
        abilityFocused = -1;
        retreatFocused = -1;
        cardDataRow = null;
        cardBaseEvolutionId = 0;
        cardBaseEvolutionName = "";
        attachedCards.Clear();
        CurrentOwnerBoardPos = BoardPos.Null;
        cardIndex = null;
        visuallyRevealed = false;
        drawnAtTimestamp = 0;
        blockDrag = false;
        entityID = null;
        cachedCardAddress = null;
        knockoutPending = false;
        if (attachedKnockoutParticles)
        {
            ManagerSingleton<FXManager>.instance.DespawnKnockoutFX(attachedKnockoutParticles);
            attachedKnockoutParticles = null;
        }
        if (fakeFragment)
        {
            DespawnFakeFragmentCopy();
        }
    }

    public void Privatize(BoardPos toPos)
    {
        // A card that is already private, or has no id, is left alone, so a second call never
        // unregisters it twice.
        if (String.IsNullOrEmpty(entityID) || entityID.Equals("PRIVATE"))
        {
            return;
        }
        MonoSingleton<MatchManager>.instance.UnregisterCard(this);
        health.ClearDamage();
        view.DeInitialize(false);
        SetInOperation(false);
        isDamage = false;
        cardInfo = null;
        // The "PRIVATE" id is what makes the check above skip repeat calls.
        entityID = "PRIVATE";
        if (interactions)
        {
            interactions.canInteract = true;
        }
        cardFocused = false;
        dropFocused = false;
        attackFocused = -1;
        abilityFocused = -1;
        retreatFocused = -1;
        cardDataRow = null;
        cardBaseEvolutionId = 0;
        cardBaseEvolutionName = "";
        view.ClearHighlights(HighlightView.HighlightState.OFF);
        view.ToggleRenderer(false);
        SetVisuallyRevealed(false);
        MonoSingleton<MatchManager>.instance.RegisterPrivateCard(toPos, this);
    }

    /// <summary> Re-evaluates the selection highlights of the card.
    /// </summary>
    /// <returns> True if and only if the card can be selected. </returns>
    public bool ReEvaluateSelectionHighlights()
    {
        view?.ReEvaluateSelectionHighlights();
        return hasPossibleActions;
    }

    ///<summary> Call when it's time to evaluate what icons are applicable or how damage numbers should be updated.
    ///</summary>
    public void ReEvaluateBuffStates()
    {
        view.ReEvaluateBuffStates(cardInfo);
    }

    /// <summary>
    /// Use action with playing a confirmation modal if necessary.
    /// Checks if there are playable energies in the local player's hand
    /// If they exist, the modal will always appear and requires a (Yes) response to continue
    /// Otherwise, the attack will be performed as normal
    /// </summary>
    /// <param name="action"></param>
    public bool TryUseAction(MatchAction action)
    {
        if (action == null)
        {
            return false;
        }

        CardInfo info = RainierClientSDK.CardInfo.Get(entityID);

        // Actions go through only for the local player's cards or a stadium. Any other card
        // returns false without sending anything.
        if (info.isMyCard || info.cardFormat == CardFormat.StadiumTrainer)
        {
            if (action.actionType == ActionType.Attack)
            {
                HandController hand = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand;
                // The prompt shows only when the player has not turned it off and the local hand
                // holds playable energy. In that case false is returned and the action runs only
                // after the player confirms.
                if (!MessageDismissalPreferences.IsDismissed(MessageDismissalPreferences.confirm_Attack_CanPlaceEnergy)
                    && hand && hand.HasPlayableEnergy())
                {
                    PromptUserToConfirmAttack(action.actionName, action, info);
                    return false;
                }
            }

            UseAction(action.actionName, action, info);
            return true;
        }
        return false;
    }

    private void PromptUserToConfirmAttack(string actionName, MatchAction action, CardInfo info)
    {
        MonoSingleton<MatchManager>.instance.Confirm.ConfirmMatchAction(() =>
        {
            UseAction(actionName, action, info);
        }, ReturnAndRefreshHighlight, "confirm_attack_header",
        "attachable_energy_confirm_attack_body", "Global_Yes", "Global_No", MessageDismissalPreferences.confirm_Attack_CanPlaceEnergy);
    }

    /// <summary>
    /// On decline, the card is sent back to its owner, and its highlights are re-evaluated only
    /// when that queued move finishes.
    /// </summary>
    private void ReturnAndRefreshHighlight()
    {
        ReturnToOwner();
        this.positioner.QueueAnimation(
            new CardAnimEventTrigger(
                new CardAnimEventTrigger.CardAnimEvent(RefreshHighlight)));
    }

    private void RefreshHighlight(CardPositioner pos)
    {
        pos.card.ReEvaluateSelectionHighlights();
    }

    private void UseAction(string actionName, MatchAction action, CardInfo info)
    {
        MatchUserOperations.UseCard(entityID, action.actionGuid);
        SendActionUsageTelemetry(actionName, action, info);
    }

    private static void SendActionUsageTelemetry(string actionName, MatchAction action, CardInfo info)
    {
        // Both telemetry branches name the first Card3D under the opponent's active spot as the
        // defending Daldedor.
        CardInfo opponentCard = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.OPPONENT).active
            .GetComponentInChildren<Card3D>().cardInfo;
        var match = MonoSingleton<MatchManager>.instance.currentMatch;
        Dictionary<string, object> attrs = new Dictionary<string, object>();
        switch (action.actionType)
        {
            case ActionType.Attack:
                attrs["player_1_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(match.myPlayerInfo.details.playerName);
                attrs["player_2_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(match.opPlayerInfo.details.playerName);
                attrs["player_1_id"] = match.myPlayerInfo.details.playerId;
                attrs["player_2_id"] = match.opPlayerInfo.details.playerId;
                attrs["match_id"] = match.matchID;
                attrs["gameplay_type"] = NetworkMatchController.gameplayType;
                attrs["game_mode"] = NetworkMatchController.gameplayType == GameplayType.LimitlessCup ?
                    NetworkMatchController.lobbyCode : NetworkMatchController.gameMode.ToString();
                attrs["attack_name"] = actionName;
                attrs["attack_id"] = action.actionGuid;
                attrs["is_gx_attack"] = ((CardAction)action).actionProperties.Contains(ActionProperties.GX);
                attrs["active_daldedor_name"] = info.cardName;
                attrs["active_daldedor_id"] = info.cardSourceID;
                attrs["owner_id"] = match.myPlayerInfo.details.playerId;
                attrs["defending_daldedor_name"] = opponentCard.cardName;
                attrs["defending_daldedor_id"] = opponentCard.cardSourceID;
                attrs["deck_name"] = ManagerSingleton<TelemetryManagerWrapper>.instance.DataCache.TryGetValue("deck_name", out object deckName) ? deckName : "no_deck_name_cached";
                var attackUsedEvent = new CustomEvent("attack-used", Verbosity.REGULAR, attrs);
                ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(attackUsedEvent);
                break;
            case ActionType.Ability:
                attrs["player_1_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(match.myPlayerInfo.details.playerName);
                attrs["player_2_name"] = TelemetryManager.RemoveRedundantGuidFromPlayerName(match.opPlayerInfo.details.playerName);
                attrs["player_1_id"] = match.myPlayerInfo.details.playerId;
                attrs["player_2_id"] = match.opPlayerInfo.details.playerId;
                attrs["match_id"] = match.matchID;
                attrs["gameplay_type"] = NetworkMatchController.gameplayType;
                attrs["game_mode"] = NetworkMatchController.gameplayType == GameplayType.LimitlessCup ?
                    NetworkMatchController.lobbyCode : NetworkMatchController.gameMode.ToString();
                attrs["ability_name"] = actionName;
                attrs["ability_id"] = action.actionGuid;
                attrs["using_daldedor_name"] = info.cardName;
                attrs["using_daldedor_id"] = info.cardSourceID;
                attrs["owner_id"] = match.myPlayerInfo.details.playerId;
                attrs["defending_daldedor_name"] = opponentCard.cardName;
                attrs["defending_daldedor_id"] = opponentCard.cardSourceID;
                attrs["deck_name"] = ManagerSingleton<TelemetryManagerWrapper>.instance.DataCache.TryGetValue("deck_name", out object deckName2) ? deckName2 : "no_deck_name_cached";
                var activatedAbilityEvent = new CustomEvent("ability-used", Verbosity.REGULAR, attrs);
                ManagerSingleton<TelemetryManagerWrapper>.instance.manager.Send(activatedAbilityEvent);
                break;
        }
    }

    public bool IsCardAttached(string childEntityID)
    {
        foreach (Card3D childCard in attachedCards)
        {
            if (String.Compare(childCard.entityID, childEntityID) == 0)
            {
                return true;
            }
        }

        return false;
    }

    // Reapplies the drop highlight if the card is awaiting a drop
    public void RefreshDropHighlight()
    {
        if (AwaitingDrop)
        {
            SetHighlight(HighlightView.HighlightState.DROPPABLE);
        }
    }

    /// <summary>
    /// Transfers the state of an removed/replaced card onto this one,
    /// as well as all the attachments
    /// </summary>
    /// <param name="replacedCard"></param>
    /// <param name="replacedAttachments"></param>
    public void TransferStateOfReplacedCard(Card3D replacedCard, List<Card3D> replacedAttachments)
    {
        // Retain damage, statuses, etc, bc it's probably correct (no evidence for otherwise)
        if (replacedCard.health.GetCurrentTensDamage() != 0)
        {
            health.ModifyDamageTotal(replacedCard.health.GetCurrentTensDamage(), false);
        }
        view.statusEffects.TransferStatusEffects(replacedCard.view.statusEffects);

        replacedCard.view.badges.RemoveAllBadges();
        replacedCard.health.ClearDamage();
        ReEvaluateBuffStates();

        //Add attachments
        foreach (Card3D attachment in replacedAttachments)
        {
            // Each attachment goes through the full SetOwnership path, then has its animation
            // stopped. The snap below places them without a tween.
            attachment.SetOwnership(this);
            attachment.positioner.StopAllAnimations();
        }
        SnapAllAttachmentsIntoPlace();
    }


    public void SnapAllAttachmentsIntoPlace()
    {
        this.view.attachments._energyAttachmentController.RefreshAttachments(null, true);
        this.view.attachments._toolAttachmentController.RefreshAttachments(null, true);
        this.view.attachments._daldedorAttachmentController.Refresh();
    }

    public override void StopWaitingForDrop()
    {
        base.StopWaitingForDrop();
        ReEvaluateSelectionHighlights();
    }

    public void OverrideOwnerTapBehavior(IBoardSelectionListener listener, bool showHighlight = true)
    {
        var playerOwner = owner as PlayerCardOwner;
        if (playerOwner != null)
        {
            playerOwner.RegisterCardForSelection(listener, this, showHighlight);
        }
    }

    public void ClearOwnerTapBehaviorOverride(PlayerCardOwner originalOwner = null)
    {
        // Use originalOwner for transition animations on evolve so we can clear the overridden listener
        var playerOwner = originalOwner ? originalOwner : owner as PlayerCardOwner;
        if (playerOwner != null)
        {
            playerOwner.UnregisterCardForSelection(this);
        }
    }

    public int CompareTo(Card3D other)
    {
        return CardSorting.CompareSort(this, other);
    }

    public void UpdateEffects()
    {
        if (cardInfo == null) { return; }
        foreach (MatchLogic.AppliedStatusEffect d in cardInfo.allStatusEffects)
        {
            view.statusEffects.SetStatusEffect(d.statusEffect.statusEffectType, d.statusEffect.GetEffectEnumValue(), true);
        }
    }

    /// <summary>
    /// Converts a card to public, by registering it and setting up it's cardInfo.
    /// </summary>
    /// <param name="entID"></param>
    /// <param name="privatePos"></param>
    public void MakeCardPublic(string entID, BoardPos privatePos, bool initBig = true, RainierClientSDK.CardInfo info = null)
    {
        entityID = entID;
        // A passed info is used before a fresh SDK lookup. If neither gives data, only entityID
        // changes and the card stays private and unregistered.
        cardInfo = info ?? RainierClientSDK.CardInfo.Get(entityID);
        if (cardInfo != null)
        {
            playerID = Board.GetPlayerI(privatePos);
            MonoSingleton<MatchManager>.instance.UnregisterPrivateCard(this, privatePos);
            this.name = "Card3D_" + cardInfo.cardName;
            cardIndex = new CardIndex(cardInfo.cardSourceID);
            cardDataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardInfo.cardSourceID);
            if (cardInfo.isDaldedor)
            {
                AssignEvolutionInfoForSorting(cardDataRow);
            }
            // Only the first reveal sets the draw time, so re-publishing never resets draw order.
            // A value of 0, which Release leaves, counts as never drawn.
            if (Math.Abs(drawnAtTimestamp) < float.Epsilon)
            {
                drawnAtTimestamp = Time.time;
            }
            health.Init(this);
            TransitionToCardView(initBig ? CardViewMode.BIG : CardViewMode.SMALL);
            MonoSingleton<MatchManager>.instance.RegisterCard(entID, this);
        }
    }

    public void TransitionToCardView(CardViewMode viewMode)
    {
        switch (viewMode)
        {
            case CardViewMode.BIG:
                view.Initialize(cardInfo, true);
                view.TransitionToBigCard(cardInfo, true);
                break;
            case CardViewMode.SMALL:
                // The small view is reached through the big view, as in UpdateData.
                view.TransitionToBigCard(cardInfo, true);
                view.TransitionToSmallCard(cardInfo, true);
                break;
        }
    }

    #region Focus Functions

    /// <summary>
    /// BaseEvolution is split at the last underscore into a name and a numeric id. For example
    /// "Name_12" gives the name "Name" and the id 12. With no underscore or no data row, the card's
    /// own name is used with id -1. An id that cannot be parsed logs an error and gives 0.
    /// </summary>
    private void AssignEvolutionInfoForSorting(DataAccess.CardDataRow cardData)
    {
        string evoString = cardData?.BaseEvolution ?? "";

        int underscoreIndex = -1;
        if (!string.IsNullOrEmpty(evoString))
        {
            underscoreIndex = evoString.LastIndexOf('_');
        }

        if (underscoreIndex < 0 || cardData is null)
        {
            cardBaseEvolutionName = cardData?.LocalizedCardName ?? cardInfo.cardName;
            cardBaseEvolutionId = -1;
            return;
        }

        cardBaseEvolutionName = evoString.Substring(0, underscoreIndex);
        int parseIndexStart = underscoreIndex + 1;
        string evoIndex = evoString.Substring(parseIndexStart, evoString.Length - parseIndexStart);
        if (int.TryParse(evoIndex, out int id))
        {
            cardBaseEvolutionId = id;
            return;
        }

        Debug.LogError($"Couldn't parse evolution number from card {cardData.EnglishCardName}, baseEvo string: {cardData.BaseEvolution}");
        cardBaseEvolutionId = 0;
    }

    /// <summary>
    /// Sets the drop focus state of the card; when enabled, the card becomes drop focused
    /// once it has reached its owner and stopped animating.
    /// </summary>
    /// <param name="state">If set to <c>true</c> state.</param>
    public void DropCardState(bool state)
    {
        if (state)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitToFocusDrop());
        }
        else
        {
            dropFocused = false;
        }
    }
    /// <summary>
    /// Coroutine mirror of WaitToFocus that only sets dropFocused. It waits for the owner
    /// registered for cardInfo.currentPos, then for animation to finish. With no cardInfo, or while
    /// a menu is open, the owner wait is skipped and only the animation wait applies.
    /// </summary>
    private IEnumerator WaitToFocusDrop()
    {
        // Wait to get to drop state
        if (cardInfo != null && !MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen())
        {
            ICardOwner expectedOwner = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(cardInfo.currentPos);
            // Loops every frame until ownership matches the position the model reports, so a card
            // still travelling to its owner is never marked drop focused early. The loop has no
            // timeout.
            while (owner != expectedOwner)
            {
                yield return null;
            }
        }

        // Wait until we get to the dest
        while (positioner.isAnimating)
        {
            yield return null;
        }
        dropFocused = true;
    }


    /// <summary>
    /// Focuses the card once it has reached its owner and stopped animating.
    /// </summary>
    /// <param name="targetPos">The board position the card is focused for.</param>
    public void FocusCard(BoardPos targetPos = BoardPos.Null)
    {
        focusTarget = targetPos;
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitToFocus());
    }

    /// <summary>
    /// Waits for the card to settle before focusing it. The owner wait only runs when the card is
    /// public and no menu is open, and the animation wait always runs. The collider is re-enabled
    /// only after both waits finish.
    /// </summary>
    private IEnumerator WaitToFocus()
    {
        // Wait to get to focused state
        if (cardInfo != null && !MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen())
        {
            ICardOwner expectedOwner = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(cardInfo.currentPos);
            while (owner != expectedOwner)
            {
                yield return null;
            }
        }

        // Wait until we get to the dest
        while (positioner.isAnimating)
        {
            yield return null;
        }
        view.ToggleCollider(true);
        cardFocused = true;
        FTUERevertHighlight();
    }

    public void UnfocusCard()
    {
        if (cardFocused)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(WaitToUnfocus());
        }
    }

    /// <summary>
    /// The flags are cleared at once so focus checks fail straight away, while the remaining focus
    /// indexes and focusTarget are reset only after the card leaves the pending owner and stops
    /// animating.
    /// </summary>
    private IEnumerator WaitToUnfocus()
    {
        cardFocused = false;
        dropFocused = false;
        FTUEMatchManager.Instance.DisablePointers();
        // Wait to get to out of focused state
        if (focusTarget != BoardPos.PENDING)
        {
            while (owner is PendingCardController)
            {
                yield return null;
            }
        }

        // Wait until the card is no longer animating
        while (positioner.isAnimating)
        {
            yield return null;
        }

        EntitySelectionOverlay overlay = MonoSingleton<SelectionOverlayOpener>.instance.GetSelectionOverlay(VariableSelectionSettings.SelectionMethod.prevActions);
        // Wait for the overlay to open
        while (focusTarget != BoardPos.PENDING && owner is PendingCardController && !overlay.isOpen)
        {
            yield return null;
        }

        blockDrag = false;
        attackFocused = -1;
        abilityFocused = -1;
        retreatFocused = -1;
        focusTarget = BoardPos.Null;
        FTUEMatchManager.Instance.UnfocusCard(this);
    }


    /// <summary>
    /// Sets all of the card action boolean states to false,
    /// then ensures that the choice is queued for context as true.
    /// </summary>
    /// <param name="choice">Choice.</param>
    public void FocusAttack(int choice)
    {
        attackFocused = choice;
        // -2 marks the other actions as deliberately not chosen, and is kept apart from -1, which
        // means focus is unset.
        abilityFocused = -2;
        retreatFocused = -2;
    }

    public void FocusAbility(int choice = 0)
    {
        abilityFocused = choice;
        attackFocused = -2;
        retreatFocused = -2;
    }

    public void FocusRetreat()
    {
        retreatFocused = 0;
        attackFocused = -2;
        abilityFocused = -2;
    }

    public void FocusNone()
    {
        retreatFocused = -2;
        attackFocused = -2;
        abilityFocused = -2;
    }

    public void FocusBlockDrag(bool state)
    {
        blockDrag = state;
    }

    #endregion

    public void PointArrowAtHealth(int state)
    {
        if (health != null)
        {
            health.PointArrowAtElement(state);
        }
    }

    private Card3D fakeFragment;

    public void OverrideShaderRenderQueue(int renderQueueOverride)
    {
        if (view)
        {
            view.OverrideShaderRenderQueue(renderQueueOverride);
        }
    }

    public void ResetRenderQueue()
    {
        if (view)
        {
            view.ResetRenderQueue();
        }
    }
    public void EnqueueSfxTrigger(AudioControlHook playedSFX)
    {
        if (playedSFX == null) return;

        positioner.QueueAnimation(new CardQueueSfxTrigger(playedSFX, 0.0f));
    }
}
