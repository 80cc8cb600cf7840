using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;

/// <summary>
/// Drop target for the hand during a card selection. Cards of the selection are grouped into one
/// slot grouping per card archetype, and a card can be dropped here only when it is currently held
/// by a selection destination.
/// </summary>
public class HandDropRegion : MonoBehaviour, ICardDropTarget {

    [SerializeField]
    private bool darkenUnselectable = true;

    private List<HandArchetypeSlotGroupings> createdCardSlotGroupings = new List<HandArchetypeSlotGroupings>();
    /// <summary>
    /// Maps an archetype ID to the entity IDs of the selection's cards with that archetype. Each
    /// list keeps the order of allOptions.
    /// </summary>
    private Dictionary<int, List<string>> stacks = new Dictionary<int, List<string>>();
    /// <summary>
    /// Only selection groups whose first valid option carries unique data get an entry here. Each
    /// entry maps a card's entity ID to its unique data.
    /// </summary>
    private Dictionary<SelectionGroup, Dictionary<string, string>> uniqueDataMap = new Dictionary<SelectionGroup, Dictionary<string, string>>();
    /// <summary>
    /// Setup never clears this set, so entries from an earlier selection stay in it.
    /// </summary>
    private HashSet<string> originalCards = new HashSet<string>();
    private CanAcceptDropCheck externalDropCheck;
    private HandController hand;
    private bool exclusiveGroupings;
    private List<SelectionGroup> groupedValidOptions;
    /// <summary>
    /// This is set only in Setup and isn't read in this class.
    /// </summary>
    private int lastCardCount;

    /// <summary>
    /// Delegate which allows adding additional criteria to drop checking with external classes
    /// </summary>
    public delegate bool CanAcceptDropCheck(Card3D card);

    /// <summary>
    /// Fills in all of the region's internal variables with the proper data
    /// </summary>
    /// <param name="hand"></param>
    /// <param name="entitySelection"></param>
    public void Setup(HandController hand, EntitySelection entitySelection) {
        //listen for changes to the hand
        hand.OnCardAdded += CardGained;
        // Cleanup removes these handlers. Calling Setup twice without a Cleanup in between would
        // subscribe them twice, and each hand change would then be handled twice.
        hand.OnCardRemoved += CardRemoved;
        this.hand = hand;

        //set the card stacks by unique archetypes in the selection
        stacks.Clear();
        createdCardSlotGroupings.Clear();
        foreach (CardAddress cardAddress in entitySelection.allOptions){
            string cardEntityId = cardAddress.entityID;
            // There's no null check on the lookup below. A card whose source ID isn't in the
            // database would throw here.
            originalCards.Add(cardEntityId);
            RainierClientSDK.CardInfo info = RainierClientSDK.CardInfo.Get(cardEntityId);
            int cardInstanceArchetype = CardDatabaseManager.instance.TryGetCardFromDatabase(info.cardSourceID).ArchetypeID;
            if (stacks.ContainsKey(cardInstanceArchetype)) {
                stacks[cardInstanceArchetype].Add(cardEntityId);
            }
            else {
                stacks.Add(cardInstanceArchetype, new List<string>() { cardEntityId });
            }
        }
        lastCardCount = entitySelection.allOptions.Count;

        groupedValidOptions = entitySelection.selectionGroups;
        // The cast assumes the settings are MatchLogic.EntitySelectionSettings. If they're another
        // type, the cast gives null and reading exclusiveGroupings throws.
        exclusiveGroupings = (entitySelection.variableSelectionSettings as MatchLogic.EntitySelectionSettings).exclusiveGroupings;

        // Set up unique data map for each selection group with valid options
        foreach (var group in groupedValidOptions) {
            // Whether a group has unique data is decided by its first option only. Dictionary.Add
            // throws if two options share an entity ID, or if the same group object shows up
            // twice.
            if (group.validOptions.Count > 0 && !string.IsNullOrEmpty(group.validOptions[0].uniqueData)) {
                var individualCards = new Dictionary<string, string>();
                foreach (var option in group.validOptions) {
                    individualCards.Add(option.entityID, option.uniqueData);
                }
                uniqueDataMap.Add(group, individualCards);
            }
        }

        // The refresh helper has to be set up before the groupings are built, because the validity
        // check below calls CanCardBeAddedToGroup on it.
        CardSelectionRefreshHelper.Setup(darkenUnselectable, exclusiveGroupings,
            stacks.Keys.ToArray(), entitySelection.allOptions, groupedValidOptions, stacks, uniqueDataMap);

        //setup all of the slot groupings that will be used by this region
        int[] cardSourceIdList = stacks.Keys.ToArray();
        int setupIndex = 0;
        // setupIndex walks cardSourceIdList in step with the enumeration of stacks. Both come from
        // the same dictionary with no changes in between, so each index matches keyVal.Key.
        foreach (KeyValuePair<int, List<string>> keyVal in stacks) {
            bool someGroupIsValid = groupedValidOptions.Any((SelectionGroup group) => {
                // Validity for the whole archetype is judged from its first card only.
                return CardSelectionRefreshHelper.CanCardBeAddedToGroup(stacks[cardSourceIdList[setupIndex]][0], group);
            });
            HandArchetypeSlotGroupings newGroup = new HandArchetypeSlotGroupings();
            // Every list in stacks has at least one card, because a list is created only together
            // with its first entry. That makes index 0 above always present.
            newGroup.Setup(stacks[cardSourceIdList[setupIndex]], someGroupIsValid, hand.LayoutController.ProhibitStacking,
                cardSourceIdList[setupIndex]);
            createdCardSlotGroupings.Add(newGroup);
            setupIndex++;
        }
    }

    /// <summary>
    /// Cleans up the slot groupings and stops listening to the hand
    /// </summary>
    public void Cleanup() {
        //clear all of our grouping objects
        foreach (HandArchetypeSlotGroupings grouping in createdCardSlotGroupings) {
            grouping.Cleanup();
        }

        //clear out the selection data
        CardSelectionRefreshHelper.Cleanup();
        // Setup must have run first, since hand is assigned there. Otherwise this throws.
        hand.OnCardAdded -= CardGained;
        hand.OnCardRemoved -= CardRemoved;
    }

    /// <summary>
    /// Updates our internal variables based on a new card being found
    /// </summary>
    /// <param name="card"></param>
    private void CardGained(Card3D card) {

        // Private cards are skipped, since they aren't tracked by archetype.
        if (card.IsPrivate) {
            return;
        }

        int cardArchetype = CardDatabaseManager.instance.TryGetCardFromDatabase(card.cardInfo.cardSourceID).ArchetypeID;
        //add the card to the correct grouping with the same Card Archetype
        foreach (HandArchetypeSlotGroupings slotGrouping in createdCardSlotGroupings) {
            // A card whose archetype has no grouping is ignored. Only archetypes present when
            // Setup ran get a slot.
            if (slotGrouping.SlotArchetype == cardArchetype) {
                slotGrouping.AddCard(card.entityID);
                break;
            }
        }
        // Selectability is refreshed only when a card is gained. CardRemoved doesn't refresh, so
        // callers rely on Refresh for that.
        CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotForArchetypeString);
    }

    /// <summary>
    /// Removes a Card from the grouping with the same archetype
    /// </summary>
    /// <param name="card"></param>
    private void CardRemoved(Card3D card) {
        if (card.IsPrivate) {
            return;
        }

        int card_archetype = CardDatabaseManager.instance.TryGetCardFromDatabase(card.cardInfo.cardSourceID).ArchetypeID;
        //remove the card from the correct grouping with the same Card Archetype
        foreach (HandArchetypeSlotGroupings slotGrouping in createdCardSlotGroupings) {
            if (slotGrouping.SlotArchetype == card_archetype) {
                slotGrouping.RemoveCard(card.entityID);
                break;
            }
        }
    }

    public void Refresh() {
        CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotForArchetypeString);
    }

    /// <summary>
    /// The parameter is compared as an archetype ID, despite its name.
    /// </summary>
    public ICardSelectionSourceSlot GetSlotForArchetypeString(int archetypeString) {
        return createdCardSlotGroupings.Find((HandArchetypeSlotGroupings grouping) => {
            return grouping.IsGroupingForCardArchetypeString(archetypeString);
        });
    }

    /// <summary>
    /// When hovering over cards, show hover highlight.
    /// </summary>
    /// <param name="card"></param>
    public void OnHoverEnter(Card3D card) {
        // The highlight only changes for cards that would be accepted, so hovering with a card
        // that isn't droppable leaves it alone.
        if (CanReceiveDrop(card))
            SetHoverHighlightVisibility(true);

    }

    /// <summary>
    /// Hide hover highlight when the hover ends.
    /// </summary>
    /// <param name="card"></param>
    public void OnHoverExit(Card3D card) {
        if (CanReceiveDrop(card))
            SetHoverHighlightVisibility(false);
    }
    [SerializeField]
    private Image hoverHighlight;
    /// <summary>
    /// Turn on our hover
    /// </summary>
    /// <param name="isOn"></param>
    /// 
    public void SetHoverHighlightVisibility(bool isOn) {
        // Fade the hover image.
        hoverHighlight.CrossFadeAlpha(isOn ? 1.0f : 0.0f, 0.2f, false);
    }

    /// <summary>
    /// Initialize our hover if it has been left on
    /// </summary>
    private void OnEnable() {
        // A zero-duration fade makes the highlight hidden right away when the region is enabled.
        hoverHighlight.CrossFadeAlpha(0.0f, 0.0f, false);
    }

    /// <summary>
    /// Attach an additional drop check to allow for custom behavior with less dependencies. The additional check will be handled in CanReceiveDrop.
    /// </summary>
    /// <param name="dropCheck"></param>
    public void AttachExternalDropCheck(CanAcceptDropCheck dropCheck) {
        // This replaces any earlier check; only one external check is kept at a time.
        externalDropCheck = dropCheck;
    }

    /// <summary>
    /// Check if the target can take the drop. Runs the external check, if any, and requires the card to be owned by a selection destination.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool CanReceiveDrop(Card3D card) {
        bool additionalChecksPassed = true;
        if (externalDropCheck != null) {
            additionalChecksPassed = externalDropCheck(card);
        }
        // The card must also currently be held by a selection destination. This means only cards
        // taken out during the selection can come back.
        return additionalChecksPassed && (card.owner is CardSelectionDestination);
    }

    /// <summary>
    /// Handle receiving a drop by returning the card to the hand
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool OnReceiveDrop(Card3D card) {
        // The highlight is hidden first so it turns off even when the drop is refused.
        SetHoverHighlightVisibility(false);
        if (CanReceiveDrop(card)) {
            // Ownership moves to the hand. This raises the hand's add event, which reaches
            // CardGained above.
            card.SetOwnership(hand, true);
            return true;
        }
        return false;
    }

    public float GetDropScaleFactor() {
        return 1;
    }
}
