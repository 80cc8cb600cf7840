/*
 * Manages one stack of cards within a card selection source, first fetching the cards for a set of
 * addresses and then acting as their mover while they sit in the slot. Setup makes the first
 * fetched card the reference card, and its archetype, address and owner decide which later cards
 * belong here and where they return. Setup then sets validity and selectability, which drive
 * darkening and the drag highlight. MoverStart and MoverEnd keep slotCards in step with cards
 * arriving and leaving, and each card's depth comes from its list index. Cleanup hands every
 * remaining card back to the reference card's previous owner and holds a match operation lock
 * until each return has played out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using DG.Tweening;
using UnityEngine;

public class CardSelectionSourceSlot : CardRectTransformMover, ICardSelectionSourceSlot, IEndpointRotationOffsetProvider, IEndpointPositionOffsetProvider
{
    /// <summary>
    /// Z distance between stacked cards: the card at list index i is offset by depthOffset * i, so
    /// with 0.5 the fourth card (index 3) sits 1.5 units along z.
    /// </summary>
    [SerializeField] private float depthOffset = 0.5f;
    [SerializeField] private GameObject countObject;
    [SerializeField] private TMPro.TextMeshProUGUI countText;
    /// <summary>
    /// Cards currently held, in the order they were added; a card's index here sets its depth
    /// offset, and the last entry is the one given the drag highlight.
    /// </summary>
    private List<Card3D> slotCards = new List<Card3D>();

    /// <summary>
    /// Remembers the darken flag from the last UpdateSelectability call so RefreshSelectability can
    /// reapply the same state.
    /// </summary>
    private bool _darkenSelectable = true;
    /// <summary>
    /// Count last shown on the badge; UpdateCount compares against it to pick the Increase or
    /// Decrease trigger.
    /// </summary>
    private int currCount = 0;

    [Header("Designer Variables")]
    [SerializeField] private Animator countAnim;
    
    public bool IsValid { get; private set; }
    public bool IsSelectable { get; private set; }

    private Card3D _referenceCard = null;
    public Card3D ReferenceCard => _referenceCard;
    /// <summary>
    /// Owner of the reference card at Setup time; Cleanup gives every leftover card back to it.
    /// </summary>
    private BaseCardOwner previousOwner = null;
    private CardAddress _referenceCardAddress = null;
    public CardAddress ReferenceCardAddress => _referenceCardAddress;
    /// <summary>
    /// Archetype of the reference card, or 0 when it has no data row; IsSlotForCardArchetypeString
    /// compares against this.
    /// </summary>
    private int _slotArchetype = 0;
    public int SlotArchetype => _slotArchetype;

    private bool used = false;
    public bool IsUsed => used;
    public int NumCards => slotCards.Count;

    public Card3D TopCardInSlot => slotCards.FirstOrDefault();
    public IEnumerable<Card3D> GetCardsInSlot => slotCards;

    /*
        If there is a selectable group for the selection that contains this group, 
        make sure each card is in a valid group.
    */
    public void Setup(
        CardSelectionSource sourceOwner, 
        List<CardAddress> cardAddresses, 
        List<SelectionGroup> validGroups)
    {
        // Captures the current scale as initScale before any cards are placed.
        initScale = MyRect.localScale;

        _referenceCard = null;
        _referenceCardAddress = null;
        _slotArchetype = 0;
        // Marks the slot as in use until MarkAsUnused clears the flag.
        used = true;

        UpdateCount();

        foreach(var cardAddress in cardAddresses)
        {
            var card = MonoSingleton<MatchManager>.instance.GetCard(
                cardAddress.entityID
                , cardAddress.pos
                , cardAddress.index
                , true
                , false
            );
            card.CardAddress = cardAddress;
            slotCards.Add(card);
            // Only the first address yields the reference card; later cards join the stack without
            // changing it.
            if(_referenceCard == null)
            {
                _referenceCard = card;
                _referenceCardAddress = cardAddress;
                _slotArchetype = card.cardDataRow?.ArchetypeID ?? 0;
                previousOwner = card.owner as BaseCardOwner;
            }
        }

        // The slot is valid when the reference card can join at least one of the valid groups, and
        // an empty validGroups list gives false. ReferenceCard is read for each group, so the loop
        // above must have set it whenever validGroups has entries.
        IsValid = validGroups.Any(group => CardSelectionRefreshHelper.CanCardBeAddedToGroup(ReferenceCard.entityID, group));
        // Passing true darkens every card when the slot is invalid.
        UpdateSelectability(IsValid, true);
        // Queues every card to its stacked position.
        Refresh();
    }

    public void SetOwnershipForSlotCards(CardSelectionSource sourceOwner)
    {
        foreach( var slotedCard in slotCards )
        {
            slotedCard.SetOwnership(sourceOwner);
        }
    }

    public void MarkAsUnused()
    {
        used = false;
    }

    void UpdateCount()
    {
        // The badge shows only for two or more cards. The trigger and text change only when the
        // count differs from currCount: going from 2 to 3 fires Increase and writes 3.
        int count = slotCards.Count;
        countObject.SetActive(count > 1);
        if (count == currCount)
        {
            return;
        }
        if (count < currCount)
        {
            countAnim.SetTrigger("Decrease");
        }
        else if (count > currCount)
        {
            countAnim.SetTrigger("Increase");
        }

        countText.SetText(count.ToString());
        currCount = count;
    }

    /// <summary>
    /// Prize and private cards match only the reference card's exact address, while other cards
    /// match by archetype. A null card, or a card with no data row, never matches.
    /// </summary>
    public bool IsSlotForCard(Card3D card)
    {
        if(card == null)
        {
            return false;
        }
        else if(card.IsPrize || card.IsPrivate)
        {
            return card.CardAddress.Equals(ReferenceCard.CardAddress);
        }
        else if(card.cardDataRow == null)
        {
            return false;
        }
        
        return IsSlotForCardArchetypeString(card.cardDataRow.ArchetypeID);
    }
    
    /// <summary>
    /// Returns false until a reference card with a data row exists, so an archetype of 0 cannot
    /// match an empty slot.
    /// </summary>
    public bool IsSlotForCardArchetypeString(int archetypeID)
    {
        if(ReferenceCard == null)
        {
            return false;
        }
        else if(ReferenceCard.cardDataRow == null)
        {
            return false;
        }
        return _slotArchetype == archetypeID;
    }

    public void UpdateValidity(bool isValid)
    {
        IsValid = isValid;
    }


    public void EnableTopCardDragArrow()
    {
        // The last card in slotCards gets the forced draggable highlight and every earlier card is
        // cleared; with three cards, index 2 is highlighted and indices 0 and 1 are turned off.
        var arrowCount = slotCards.Count;
        if (arrowCount == 0)
        {
            return;
        }
        
        var topSlot = arrowCount - 1;
        slotCards[topSlot].view.SetForcedDraggableHighlight(true);
        slotCards[topSlot].view.ClearHighlights(HighlightView.HighlightState.OFF);
        slotCards[topSlot].view.AddDraggableHighlight();
        for(int i = 0; i < topSlot; i++)
        {
            slotCards[i].view.SetForcedDraggableHighlight(false);
            slotCards[i].view.SetHighlight(HighlightView.HighlightState.OFF);
        }
    }

    public void DisableSlotDragArrows()
    {
        for (int i = 0; i < slotCards.Count; i++)
        {
            slotCards[i].view.SetForcedDraggableHighlight(false);
            slotCards[i].view.SetHighlight(HighlightView.HighlightState.OFF);
        }
    }
    
    /// <summary>
    /// Stores both flags, then adjusts brightness only when darkenUnselectable is true and leaves
    /// it untouched otherwise; drag highlights are updated in every case.
    /// </summary>
    public void UpdateSelectability(bool isSelectable, bool darkenUnselectable)
    {
        IsSelectable = isSelectable;
        _darkenSelectable = darkenUnselectable;
        
        //if the group isn't selectable, darken 
        if(darkenUnselectable)
        {
            foreach(var card in slotCards)
            {
                if(isSelectable)
                {
                    card.view.ResetCardBrightness();
                }
                else
                {
                    card.view.DarkenCard(MonoSingleton<MatchManager>.instance.paths.unselectableBrightness);
                }
            }
        }

        if(isSelectable)
        {
            EnableTopCardDragArrow();
        }
        else
        {
            DisableSlotDragArrows();
        }
    }

    public bool ContainsCard(string entityID)
    {
        // Matches on cardInfo.entityID, not on the card's address.
        return slotCards.Find(positioner => positioner.cardInfo.entityID.Equals(entityID)) != null;
    }

    public void RefreshSelectability()
    {
        UpdateSelectability(IsSelectable, _darkenSelectable);
    }

    /// <summary>
    /// Adds the arriving card once, derives its depth from its list index, and queues the move that
    /// fits how the card got here.
    /// </summary>
    protected override void MoverStart(CardPositioner positioner)
    {
        base.MoverStart(positioner);
        if(!slotCards.Contains(positioner.card))
        {
            slotCards.Add(positioner.card);
        }
        
        var index = slotCards.FindIndex(card => positioner.card == card);
        // A card coming back from inspection uses the return-from-big-card preset with the scale
        // last recorded by SetCardScale.
        if(positioner.LastMoverType == MoverType.CardInspection)
        {
            CardPresetAnimations.ReturnFromBigCard(positioner, this, MyRect, cardScale, 12);
        }
        else if(positioner.LastMover.IsRootMoverForRealOwner)
        {
            FillRectOptions fillRectOptions = new FillRectOptions();
            fillRectOptions.startingLayer = 12;
            fillRectOptions.endingLayer = 12;
            fillRectOptions.durationInSeconds = 0;
            fillRectOptions.offset = new Vector3(0, 0, depthOffset * index);
            fillRectOptions.adjustEndpointWithOffsetProvidedByMover = true;
            fillRectOptions.adjustEndpointWithRotationProvidedByMover = true;
            fillRectOptions.onCompleteAction += SetCardScale;

            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, fillRectOptions, "CSSS (A) start", true);
        }
        else
        {
            FillRectOptions fillRectOptions = new FillRectOptions();
            fillRectOptions.startingLayer = 12;
            fillRectOptions.endingLayer = 12;
            fillRectOptions.durationInSeconds = .2f;
            fillRectOptions.easeType = Ease.OutCubic;
            fillRectOptions.offset = new Vector3(0, 0, depthOffset * index);
            fillRectOptions.adjustEndpointWithOffsetProvidedByMover = true;
            fillRectOptions.adjustEndpointWithRotationProvidedByMover = true;
            fillRectOptions.onCompleteAction += SetCardScale;
        
            CardPresetAnimations.QueueMoveToRect(positioner, MyRect, this, fillRectOptions, "CSSS (B) start", true);
        }

        // Prize cards queue a trigger behind the move, so the prize index is toggled once the card
        // arrives.
        if (positioner.card.IsPrize)
        {
            positioner.QueueAnimation(new CardAnimEventTrigger(TogglePrizeSlotIndex, true), this);
        }

        UpdateCount();
    }

    /// <summary>
    /// Records the card's world scale at the end of each placement as cardScale, which the
    /// inspection-return path in MoverStart later uses.
    /// </summary>
    private void SetCardScale(CardTransformAnimation anim, CardPositioner positioner)
    {
        this.cardScale = positioner.card.transform.lossyScale;
    }

    public override void MoverEnd(CardPositioner positioner)
    {
        base.MoverEnd(positioner);
        // The badge count updates at once. The prize index is hidden only when the card object
        // still exists, because a destroyed Unity object tests as false.
        slotCards.Remove(positioner.card);
        UpdateCount();

        if (positioner.card)
        {
            positioner.card.view.HidePrizeIndex();
        }
    }

    /// <summary>
    /// Applied because the placement options enable mover-provided offsets: a private card is
    /// pulled 0.1 toward negative z.
    /// </summary>
    public Vector3 GetCardPositionOffset(CardPositioner positioner)
    {
        return (positioner.card.IsPrivate) ? new Vector3(0, 0, -.1f) : Vector3.zero;
    }
    /// <summary>
    /// A private card is turned 180 degrees about Y, and other cards keep their rotation.
    /// </summary>
    public Quaternion GetCardRotationOffset(CardPositioner positioner)
    {

        return (positioner.card.IsPrivate) ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
    }

    public override void Refresh()
    {
        // Re-queues each card to depthOffset * index over 0.1 seconds, so calling this after a
        // removal closes up the stack by index.
        for (int i = 0; i < slotCards.Count; i++)
        {
            FillRectOptions fillRectOptions = new FillRectOptions();
            fillRectOptions.durationInSeconds = 0.1f;
            fillRectOptions.offset = new Vector3(0, 0, depthOffset * i);
            fillRectOptions.adjustEndpointWithOffsetProvidedByMover = true;
            fillRectOptions.adjustEndpointWithRotationProvidedByMover = true;
            fillRectOptions.onCompleteAction += SetCardScale;

            CardPresetAnimations.QueueMoveToRect(slotCards[i].positioner, MyRect, this, fillRectOptions
                , string.Format("CSSS refresh {0}", i));
        }
    }

    /// <summary>
    /// Restores the stacked positions whenever the slot is re-enabled.
    /// </summary>
    protected void OnEnable()
    {
        Refresh();
    }

    public void Cleanup()
    {
        // Brightness and highlights are reset before the cards leave.
        DisableSlotDragArrows();
        foreach(var slotCard in slotCards)
        {
            slotCard.view.ResetCardBrightness();
        }

        // Return cards if there are any left over
        foreach(Card3D card3d in new List<Card3D>(slotCards))
        {
            // One lock is added per card, and CardFinishedReturningToOwner removes one when that
            // card's queued trigger fires, so the lock stays held until every returning card has
            // reached its trigger.
            MonoSingleton<MatchManager>.instance.OpLock.AddLock(null);
            card3d.SetOwnership(previousOwner);
            card3d.positioner.QueueAnimation(new CardAnimEventTrigger(CardFinishedReturningToOwner, true), null);
        }
        // The slot empties right away, without waiting for the return triggers.
        slotCards.Clear();
    }

    private void CardFinishedReturningToOwner(CardPositioner cardPositioner)
    {
        MonoSingleton<MatchManager>.instance.OpLock.RemoveLock(null);
    }

    /// <summary>
    /// Returns a new list, so callers can change it without altering slotCards.
    /// </summary>
    public List<Card3D> GetChildren()
    {
        List<Card3D> children = new List<Card3D>();
        foreach(var card in slotCards)
        {
            children.Add(card);
        }
        return children;
    }
    
    protected override CardAnimTimed GetInstantAnimToFinalLocation(CardPositioner pos)
    {
        // A card not in slotCards gets index -1, which gives an offset of -depthOffset (z -0.5
        // with the default).
        var index = slotCards.FindIndex(p => p == pos.card);
        
        FillRectOptions fillRectOptions = new FillRectOptions();
        fillRectOptions.startingLayer = 12;
        fillRectOptions.endingLayer = 12;
        fillRectOptions.durationInSeconds = 0;
        fillRectOptions.offset = new Vector3(0, 0, depthOffset * index);
        fillRectOptions.onCompleteAction += SetCardScale;
        
        return CardPresetAnimations.GetRectAnimation(pos, MyRect, fillRectOptions);
    }
}
