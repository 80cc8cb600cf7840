/*
 * Holds the hand cards of one archetype as a single selectable slot. It keeps entity IDs alongside
 * the Card3D objects fetched from the match manager's hand position, and the first card added
 * becomes the reference card and top card. Setup fills both lists and applies the slot's validity
 * as its first selectability, and AddCard and RemoveCard keep the lists in step afterwards.
 * Selectability drives brightness and drag highlights: when selectable, only the first card, or
 * every card if stacking is prohibited, gets a draggable highlight; otherwise every card's drag is
 * blocked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Hand class which separates all card in hand by archetype.
/// Collapses all like-cards onto each other, in their own separate lane.
/// </summary>
public class HandArchetypeSlotGroupings : ICardSelectionSourceSlot
{
    public Card3D TopCardInSlot => childCards.FirstOrDefault();
    public Card3D ReferenceCard { get; private set; }
    public List<string> entityIDs;

    public bool IsSelectable { get; private set; }
    public bool IsValid { get; private set; }
    public bool ProhibitStacking { get; private set; }
    public int SlotArchetype { get; private set; }
    public IEnumerable<Card3D> GetCardsInSlot => childCards;

    private bool _darkenSelectable = true;
    private List<Card3D> childCards = new List<Card3D>();

    /// <summary>
    /// Setup appends to childCards without clearing it and adopts the passed list as entityIDs, so
    /// later AddCard and RemoveCard calls change the caller's list as well.
    /// </summary>
    public void Setup(List<string> entity_ids, bool isValid, bool prohibitStacking, int archetypeID)
    {
        ReferenceCard = null;

        IsValid = isValid;
        ProhibitStacking = prohibitStacking;
        SlotArchetype = archetypeID;
        entityIDs = entity_ids;

        //create card stuff
        foreach (var entity_id in entity_ids)
        {
            Card3D newCard = MatchManager.instance.GetCard(entity_id, MatchLogic.BoardPos.HAND);
            childCards.Add(newCard);

            if (ReferenceCard == null)
            {
                ReferenceCard = newCard;
            }
        }

        UpdateSelectability(IsValid, true);
    }

    /// <summary>
    /// Clears highlights and unblocks drag on every card but leaves both lists unchanged.
    /// </summary>
    public void Cleanup()
    {
        int count = childCards.Count;
        for (int i = 0; i < count; i++)
        {
            Card3D card = childCards[i];
            card.view.SetForcedDraggableHighlight(false);
            card.view.SetHighlight(HighlightView.HighlightState.OFF);
            card.FocusBlockDrag(false);
        }
    }

    public void AddCard(string entityID)
    {
        // Nothing is added until Setup has provided entityIDs; an ID already present is added
        // again.
        if (entityIDs != null)
        {
            entityIDs.Add(entityID);
            Card3D card = MatchManager.instance.GetCard(entityID, MatchLogic.BoardPos.HAND);
            childCards.Add(card);

            if (ReferenceCard == null)
            {
                ReferenceCard = card;
            }
        }
    }

    public void RemoveCard(string entityID)
    {
        // Only the first matching ID and card are removed, and ReferenceCard is cleared only once
        // no IDs remain.
        if (entityIDs != null && entityIDs.Contains(entityID))
        {
            entityIDs.Remove(entityID);
            Card3D card = MatchManager.instance.GetCard(entityID, MatchLogic.BoardPos.HAND);
            childCards.Remove(card);

            if (entityIDs.Count == 0)
            {
                ReferenceCard = null;
            }
        }
    }

    public void UpdateSelectability(bool isSelectable, bool darkenUnselectable)
    {
        IsSelectable = isSelectable;

        _darkenSelectable = darkenUnselectable;
        // Brightness changes only when darkenUnselectable is true, so passing false leaves any
        // earlier darkening in place.
        if (darkenUnselectable)
        {
            foreach (Card3D card in childCards)
            {
                if (isSelectable)
                {
                    card.view.ResetCardBrightness();
                }
                else
                {
                    card.view.DarkenCard(MatchManager.instance.paths.unselectableBrightness);
                }
            }
        }

        if (isSelectable)
        {
            EnableDragArrows();
        }
        else
        {
            DisableDragArrows();
        }
    }

    public void EnableDragArrows()
    {
        if (childCards.Count == 0)
        {
            return;
        }
        for (int i = 0; i < childCards.Count; ++i)
        {
            Card3D currentCard = childCards[i];
            currentCard.FocusBlockDrag(false);

            // With stacking allowed, only index 0, which is TopCardInSlot, gets the highlight, yet
            // every card still has its drag unblocked above.
            if (ProhibitStacking || i <= 0)
            {
                Card3DViewController cardView = null;
                if (currentCard != null && currentCard.view != null)
                {
                    cardView = currentCard.view;
                    cardView.SetForcedDraggableHighlight(true);
                    cardView.ClearHighlights(HighlightView.HighlightState.OFF);
                    cardView.AddDraggableHighlight();
                }
            }
        }
    }

    public void DisableDragArrows()
    {
        int count = childCards.Count;
        for (int i = 0; i < count; ++i)
        {
            childCards[i].view.SetForcedDraggableHighlight(false);
            childCards[i].view.SetHighlight(HighlightView.HighlightState.OFF);
            childCards[i].FocusBlockDrag(true);
        }
    }

    public bool IsGroupingForCardArchetypeString(int archetypeID)
    {
        // Compares only against the archetype ID passed to Setup.
        return SlotArchetype == archetypeID;
    }
}
