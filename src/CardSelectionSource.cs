/*
 * Shows the cards offered by an entity selection as a scrolling horizontal row of slots, lets the
 * player drag or tap them toward the selection, and accepts cards dropped back. Setup records the
 * options and groups them into one slot per archetype ID from the card database, or one slot per
 * card when any option is a prize card or has a private entity ID. It then builds, sorts and
 * filters the slots. Refresh recomputes selectability through CardSelectionRefreshHelper, which
 * Setup primes with the same keys, addresses, groups and unique-data map. Gaining or losing cards
 * toggles slot visibility, keeps validStackSlots in step and moves the invalid-slot background to
 * the last valid slot. Setup must run before Refresh, the input callbacks or the slot lookups;
 * Cleanup releases the slots and the helper.
 */
using System.Collections.Generic;
using System.Linq;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;
using MatchLogic;
using System;
using CardDatabase.DataAccess;
using System.Text;
using LANNOLIX.Collections;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Audio.API;

public class CardSelectionSource : SelectionCardOwner, ICardDropTarget, ISortedSourceCardProvider
{
    #region Editable Data
    /// <summary>
    /// The hover highlight is set to this alpha and cross-faded to it; the inspector limits it to
    /// 0..1.
    /// </summary>
    [SerializeField, Range(0,1)]
    private float targetAlpha = 0.5f;
    [SerializeField]
    private CardScrollPanelRegion layout;
    [SerializeField]
    private CardSelectionSourceSlot slotPrefab;
    [SerializeField]
    private RectTransform slotParent;
    [SerializeField]
    private ScrollRect scroller;
    [SerializeField]
    private HorizontalLayoutGroup scrollerLayoutGroup;
    /// <summary>
    /// Forwarded to CardSelectionRefreshHelper.Setup; nothing else in this class reads it.
    /// </summary>
    [SerializeField]
    private bool darkenUnselectable = true;
    [SerializeField]
    private Image hoverHighlight;
    [SerializeField]
    private RectTransform invalidSlotBGRect;
    /// <summary>
    /// When set, ShowOnlyValid also hides slots that are used and valid but not selectable; ShowAll
    /// ignores it.
    /// </summary>
    [SerializeField]
    private bool hideUnSelectable;
    #endregion


    #region private vars
    private EntitySelectionOverlay reportingMenu;
    private BaseSelectionModalOption selectionUI;
    /// <summary>
    /// Every slot ever instantiated. The list only grows: a later, smaller Setup deactivates the
    /// extra slots and marks them unused. Sorting keeps its order equal to the sibling order in the
    /// layout.
    /// </summary>
    private List<CardSelectionSourceSlot> createdStackSlots = new List<CardSelectionSourceSlot>();
    /// <summary>
    /// Slots currently shown as valid. ShowOnlyValid rebuilds it, and AddCardToValidStack and
    /// RemoveCardFromValidStack patch it.
    /// </summary>
    private List<CardSelectionSourceSlot> validStackSlots = new List<CardSelectionSourceSlot>();
    /// <summary>
    /// Set only in SetLastValidCardStack when the first slot is valid; UpdateInvalidSlotBG reads
    /// its position.
    /// </summary>
    private RectTransform lastCardSlotRect = null;
    /// <summary>
    /// The last valid slot, or -1 when there is none; UpdateInvalidSlotBG compares it with
    /// StackCount - 1.
    /// </summary>
    private int lastValidCardStackIdx;
    private List<RectTransform> stackInitPos = new List<RectTransform>();
    /// <summary>
    /// Distance from a slot's anchored x to its boundary with the next slot, computed in Setup.
    /// </summary>
    private float cardPosOffset;
    /// <summary>
    /// True after ShowAll. While set, Refresh skips ShowOnlyValid, and UpdateInvalidSlotBG can show
    /// the background.
    /// </summary>
    private bool showAll;
    private BaseCardDrag dragMover;
    private bool exclusiveGroupings;
    private List<SelectionGroup> groupedValidOptions;
    private List<CardAddress> cardSourceAddressList = new List<CardAddress>();
    /// <summary>
    /// Archetype ID to the entity IDs of the options with that archetype; each key becomes one
    /// slot. Stays empty for prize or private selections.
    /// </summary>
    private Dictionary<int, List<string>> stacksByID = new Dictionary<int, List<string>>();
    /// <summary>
    /// Per group, entity ID to unique data. Filled only for groups whose first valid option has
    /// unique data.
    /// </summary>
    private Dictionary<SelectionGroup, Dictionary<string,string>> uniqueDataMap = new Dictionary<SelectionGroup, Dictionary<string,string>>();
    /// <summary>
    /// Cached on the first Setup; its right edge scales the background anchor.
    /// </summary>
    private RectTransform invalidSlotBGParent;
    private bool isPrize;
    private bool isPrivate;
    /// <summary>
    /// Switches slots from archetype stacks to one per address, and switches Refresh lookups from
    /// archetype to address.
    /// </summary>
    private bool isPrizeOrPrivate;

    private int StackCount => createdStackSlots.Count;

    /// <summary>
    /// Maps each ID to the first stored address with that ID, keeping input order. First throws if
    /// an ID has no address, so the IDs must come from the allOptions given to Setup.
    /// </summary>
    private List<CardAddress> GetAddressesWithIDs(List<string> entityIDs)
    {
        List<CardAddress> result = new List<CardAddress>();
        for (int i = 0; i < entityIDs.Count; i++)
        {
            result.Add(cardSourceAddressList.First(x => x.entityID == entityIDs[i]));
        }
        return result;
    }

    #endregion
    #region Unity Event Functions

    void OnEnable()
    {
        // Hidden on every enable; OnHoverEnter raises it.
        hoverHighlight.SetAlpha(0);
    }

    #endregion

    /// <summary>
    /// Gathers the valid option IDs of all groups, dropping duplicates. For example, {A, B} and {B,
    /// C} yield three IDs, in set enumeration order rather than group order.
    /// </summary>
    public static List<string> CompileValidSelectionEntityIDs(List<SelectionGroup> groups)
    {
        HashSet<string> validIDs = new HashSet<string>();
        
        foreach (SelectionGroup group in groups)
        {
            foreach (EntityOption option in group.validOptions)
            {
                validIDs.Add(option.entityID);
            }
        }

        return validIDs.ToList();
    }
    public void Setup(EntitySelectionOverlay menu, BaseCardDrag dragger, BaseSelectionModalOption selectionUI, EntitySelection entitySelection, List<CardAddress> allOptions)
    {
        SetPickupHandler(dragger, BaseCardDrag.AllowedDragDirection.UP, true);

        reportingMenu = menu;
        this.selectionUI = selectionUI;
        groupedValidOptions = entitySelection.selectionGroups;
        // The as-cast yields null if the settings are another type, and the member access then
        // throws.
        exclusiveGroupings = (entitySelection.variableSelectionSettings as EntitySelectionSettings).exclusiveGroupings;
        
        // Clearing these lets Setup run again on the same instance.
        stacksByID.Clear();
        cardSourceAddressList.Clear();
        // A single prize, prize-loser or private option switches every option to its own slot.
        isPrize = allOptions.Any(x => x.pos == BoardPos.PRIZE || x.pos == BoardPos.PRIZE_LOSER);
        isPrivate = allOptions.Any(x => x.entityID.StartsWith("PRIVATE"));
        isPrizeOrPrivate = isPrize || isPrivate;

        foreach(CardAddress cardAddress in allOptions)
        {
            cardSourceAddressList.Add(cardAddress);
            if (!isPrizeOrPrivate)
            {
                // The lookup goes entity ID, then card info, then source ID, then database row. An
                // option with no row gets no slot, but it stays in cardSourceAddressList.
                RainierClientSDK.CardInfo info = RainierClientSDK.CardInfo.Get(cardAddress.entityID);
                CardDataRow card = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(info.cardSourceID);
                if (card != null)
                {
                    int ArchID = card.ArchetypeID;
                    if (stacksByID.ContainsKey(ArchID))
                    {
                        stacksByID[ArchID].Add(cardAddress.entityID);
                    }
                    else
                    {
                        stacksByID.Add(ArchID, new List<string>() { cardAddress.entityID });
                    }
                }

            }
        }
        if (!isPrizeOrPrivate)
        {
            foreach(SelectionGroup group in groupedValidOptions)
            {
                // Only the first option is checked for unique data; if it has some, every option
                // in the group is mapped. Add throws on a duplicate entity ID.
                if(group.validOptions.Count>0 && !String.IsNullOrEmpty(group.validOptions[0].uniqueData))
                {
                    Dictionary<string, string> singleGroup = new Dictionary<string, string>();
                    foreach (EntityOption option in group.validOptions)
                    {
                        singleGroup.Add(option.entityID, option.uniqueData);
                    }
                    uniqueDataMap.Add(group, singleGroup);
                }
            }
        }

        
        // Slots must exist before sorting, and must be sorted before ShowOnlyValid records
        // validStackSlots and the last valid index in display order.
        SetupStacks();
        SortValidSlotsToFront();
        ShowOnlyValid();
        dragMover = dragger;
        layout.SnapToLeft();

        //set invalid slot bg to max
        if (invalidSlotBGParent == null)
        {
            // Because the parent is cached, the extra 30 units of width are added only once per
            // instance.
            invalidSlotBGParent = (RectTransform)invalidSlotBGRect.parent;
            invalidSlotBGParent.SetSizeDeltaX(invalidSlotBGParent.sizeDelta.x + 30);
        }
        // Example: a slot width of 200 and spacing of 20 give 100 + 10 - 15 = 95. This reads slot
        // 0, so at least one slot must exist.
        cardPosOffset = createdStackSlots[0].MyRect.rect.width / 2f + (scrollerLayoutGroup.spacing / 2) - 15;
    }

    private void SetupStacks()
    {
        int[] keys = stacksByID.Keys.ToArray();
        // Prize or private: one slot per address; otherwise one slot per archetype key.
        int keysToUse = isPrizeOrPrivate ? cardSourceAddressList.Count : keys.Length;

        // Instantiates only the shortfall and reuses slots from an earlier Setup.
        while (createdStackSlots.Count < keysToUse)
        {
            createdStackSlots.Add(Instantiate(slotPrefab, slotParent));
        }


        // The helper gets the same keys array as the loop below, so slot i and keys[i] refer to
        // the same archetype.
        CardSelectionRefreshHelper.Setup(darkenUnselectable, exclusiveGroupings, keys, cardSourceAddressList, groupedValidOptions, stacksByID, uniqueDataMap);

        int idPos = 0;
        for (; idPos < keysToUse; idPos++)
        {
            if (isPrizeOrPrivate)
            {
                createdStackSlots[idPos].Setup(this, new List<CardAddress>() { cardSourceAddressList[idPos] }, groupedValidOptions);
            }
            else
            {
                createdStackSlots[idPos].Setup(this, GetAddressesWithIDs(stacksByID[keys[idPos]]), groupedValidOptions);
            }
            
            createdStackSlots[idPos].gameObject.SetActive(true);

        }
        // Extra slots are hidden and marked unused; the sort then moves them to the end, and the
        // lookups skip them.
        for (; idPos < createdStackSlots.Count; idPos++)
        {
            createdStackSlots[idPos].gameObject.SetActive(false);
            createdStackSlots[idPos].MarkAsUnused();
        }


        // Every created slot, used or not, takes ownership of its cards and is registered with the
        // overlay.
        List<CardRectTransformMover> cardStacksForInspectMenu = new List<CardRectTransformMover>();
        foreach (var stack in createdStackSlots)
        {
            stack.SetOwnershipForSlotCards(this);
            cardStacksForInspectMenu.Add(stack);
            stackInitPos.Add(stack.transform as RectTransform);
        }


        reportingMenu.RegisterCardStacksWithOverlay(cardStacksForInspectMenu);
    }


    /// <summary>
    /// The helper resolves slots by address or by archetype, matching how SetupStacks built them;
    /// the order is then refreshed.
    /// </summary>
    public void Refresh()
    {
        if (isPrizeOrPrivate)
        {
            CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotByCardAddress);
        }
        else
        {
            CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotByArchetypeID);
        }
        SortValidSlotsToFront();

        // In show-all mode, visibility stays as ShowAll left it.
        if (!showAll)
        {
            ShowOnlyValid();
        }
    }

    private void SortValidSlotsToFront()
    {
        try
        {
            // Prize and private slots follow the address index, e.g. indexes 3, 0, 1 become 0, 1,
            // 3.
            if (isPrize || isPrivate)
            {
                createdStackSlots.Sort((CardSelectionSourceSlot lhs, CardSelectionSourceSlot rhs) =>
                {
                    return lhs.ReferenceCardAddress.index.CompareTo(rhs.ReferenceCardAddress.index);
                });
            }
            else
            {
                // Used slots before unused, valid before invalid, then the card sort rules.
                createdStackSlots.Sort(CardSort_On_Used_Valid_CardSortRules);
            }
        }
        catch(ArgumentException)
        {
            // If the card-rule sort throws ArgumentException, the slots keep the used/valid
            // grouping without the card ordering.
            createdStackSlots.Sort(CardSort_On_Used_Valid);
        }

        for (int i = 0; i < createdStackSlots.Count; i++)
        {
            // Sibling order drives the HorizontalLayoutGroup, so the visible row follows the
            // sorted list.
            createdStackSlots[i].transform.SetSiblingIndex(i);
        }
    }

    private static string GetSlotContentsErrorLog(List<CardSelectionSourceSlot> slotList)
    {
        int i = 0;
        StringBuilder logStr = new StringBuilder();
        foreach (CardSelectionSourceSlot slot in slotList)
        {
            string cardName = slot.ReferenceCard?.name ?? "no card";
            logStr.AppendLine(string.Format("Slot {0}: used=[{1}] valid=[{2}] card=[{3}]", i, slot.IsUsed, slot.IsValid, cardName));
            ++i;
        }

        return logStr.ToString();
    }

    /// <summary>
    /// A negative result puts lhs first. Two unused slots compare equal. When both are used and
    /// equally valid, CardSorting.CompareSort decides by the reference cards.
    /// </summary>
    private static int CardSort_On_Used_Valid_CardSortRules(CardSelectionSourceSlot lhs, CardSelectionSourceSlot rhs)
    {
        //used to front, unused to back
        if (lhs.IsUsed && !rhs.IsUsed)
        {
            return -1;
        }

        if (!lhs.IsUsed && rhs.IsUsed)
        {
            return 1;
        }

        if (!lhs.IsUsed && !rhs.IsUsed)
        {
            //both unused
            return 0;
        }

        //anything here should be both used, now sort by valid
        if (lhs.IsValid && !rhs.IsValid)
        {
            return -1;
        }

        if (!lhs.IsValid && rhs.IsValid)
        {
            return 1;
        }
        return CardSorting.CompareSort(lhs.ReferenceCard, rhs.ReferenceCard);
    }


    /// <summary>
    /// Same grouping as the card-rule comparer, but ties stay equal.
    /// </summary>
    private static int CardSort_On_Used_Valid(CardSelectionSourceSlot lhs, CardSelectionSourceSlot rhs)
    {
        //used to front, unused to back
        if (lhs.IsUsed && !rhs.IsUsed)
        {
            return -1;
        }

        if (!lhs.IsUsed && rhs.IsUsed)
        {
            return 1;
        }

        if (!lhs.IsUsed && !rhs.IsUsed)
        {
            //both unused
            return 0;
        }

        //anything here should be both used, now sort by valid
        if (lhs.IsValid && !rhs.IsValid)
        {
            return -1;
        }

        if (!lhs.IsValid && rhs.IsValid)
        {
            return 1;
        }
        return 0;
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop = false)
    {
        // GetSlotForCard matches only used slots. A hidden match is shown again and reinserted
        // into validStackSlots.
        CardSelectionSourceSlot slotForCard = GetSlotForCard(data.card);
        if (slotForCard != null && !slotForCard.gameObject.activeSelf)
        {
            slotForCard.gameObject.SetActive(true);
            AddCardToValidStack(slotForCard);
        }

        // The draggable highlight is only updated when the check above found a slot.
        if (slotForCard != null)
            data.card.view.SetForcedDraggableHighlight(slotForCard.IsValid);
        // Rebuilds the layout now so UpdateInvalidSlotBG reads current slot positions.
        LayoutRebuilder.ForceRebuildLayoutImmediate(slotParent);
        if (gainedFromDrop)
        {
            // After a drop, Refresh and the background update wait one frame; Command.Obtain
            // passes this instance to the callback.
            AnywhereCoroutine.Instance.YieldForFrame().ThenExecute(Command.Obtain(this, (selectionSource) =>
            {
                selectionSource.Refresh();
                selectionSource.UpdateInvalidSlotBG(Vector2.zero);
            }));
        }
        else
        {
            UpdateInvalidSlotBG(Vector2.zero);
        }
    }

    protected override void ProcessCardLostResult(OwnerData data, bool droppingCard = false, bool reveal = false)
    {
        CardSelectionSourceSlot slotForCard = GetSlotForCard(data.card);
        // A slot hides only when its last card leaves.
        if (slotForCard != null && slotForCard.NumCards == 0)
        {
            slotForCard.gameObject.SetActive(false);
            RemoveCardFromValidStack(slotForCard);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(slotParent);
        UpdateInvalidSlotBG(Vector2.zero);
    }

    /// <summary>
    /// Unlike GetSlotForCard, this also matches unused slots; it returns null when no slot holds
    /// the card.
    /// </summary>
    public override CardMover GetMover(Card3D card3D)
    {
        foreach (CardSelectionSourceSlot slot in createdStackSlots)
        {
            if (slot.IsSlotForCard(card3D))
            {
                return slot;
            }
        }
        return null;
    }

    public CardSelectionSourceSlot GetSlotForCard(Card3D card)
    {
        return createdStackSlots.Find((slot) => slot.IsSlotForCard(card) && slot.IsUsed);
    }

    /// <summary>
    /// Only used slots match, so leftover slots from a larger setup are never returned.
    /// </summary>
    public ICardSelectionSourceSlot GetSlotByArchetypeID(int archetypeID)
    {
        return createdStackSlots.Find((slot) => slot.IsSlotForCardArchetypeString(archetypeID) && slot.IsUsed);
    }

    public ICardSelectionSourceSlot GetSlotByCardAddress(CardAddress addr)
    {
        return createdStackSlots.Find((slot) => slot.ReferenceCardAddress.Equals(addr) && slot.IsUsed);
    }

    #region Pickup, drag, tap, long press behavior

    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // Presses on an animating card are ignored, so it cannot start a drag mid-move.
        if (card.positioner.isAnimating)
            return;


       pickupHandler.StartNewDrag(card, touchPosScreen);
    }

    public override void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        if (card.positioner.isAnimating)
            return;
        
        pickupHandler.HandleDrag(card, touchPosScreen);
    }
    protected override bool IsPickupAllowed(Card3D card)
    {
        CardSelectionSourceSlot slot = GetSlotForCard(card);
        // Needs a used, valid, selectable slot for the card. While the tutorial blocks input, only
        // a focused card passes.
        return (!FTUEMatchManager.Instance.blockInputs || card.cardFocused) && slot.IsValid && slot.IsSelectable;
    }
    protected override void OnCardPickup(Card3D card)
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardFromHandAudio);
        // Stopping the scroller keeps the row still under a picked-up card; OnCardRelease
        // re-enables it.
        scroller.velocity = Vector2.zero;
        scroller.enabled = false;
        UpdateInvalidSlotBG(Vector2.zero);
    }

    protected override void OnNonPickupDrag(Vector2 frameDragVector, Vector2 totalDragVector)
    {
        // A total horizontal drag beyond 50 units counts as scrolling, which releases the press
        // animation.
        if (totalDragVector.x < -50f || totalDragVector.x > 50f)
        {
            if (pickupHandler.TrackedCard)
            {
                if (pickupHandler.TrackedCard.positioner.CurrentMover is ICardInteractionAnimationTrigger animTrigger)
                {
                    animTrigger.CardUnPressed(pickupHandler.TrackedCard);
                }
            }
        }

        // Velocity is the frame's x drag as a share of screen width, e.g. 108 pixels on a
        // 1080-wide screen gives 0.1.
        layout.SetVel(frameDragVector.x / Screen.width);
    }

    public void ShowAll()
    {
        showAll = true;
        for (int idx = 0; idx < StackCount; idx++)
        {
            // Every slot with cards shows, valid or not; the background then marks where invalid
            // slots begin.
            createdStackSlots[idx].gameObject.SetActive(createdStackSlots[idx].NumCards > 0);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(slotParent);
        UpdateInvalidSlotBG(Vector2.zero);
    }

    public void ShowOnlyValid()
    {
        showAll = false;
        validStackSlots.Clear();
        for (int idx = 0; idx < StackCount; idx++)
        {
            // A slot shows only if it is used, valid and holds cards, and, when hideUnSelectable
            // is set, is selectable.
            createdStackSlots[idx].gameObject.SetActive((!hideUnSelectable || createdStackSlots[idx].IsSelectable) && (createdStackSlots[idx].IsValid && createdStackSlots[idx].IsUsed) && createdStackSlots[idx].NumCards > 0);

            if (createdStackSlots[idx].gameObject.activeSelf)
            {
                validStackSlots.Add(createdStackSlots[idx]);
            }
        }
        SetLastValidCardStack();

        UpdateInvalidSlotBG(Vector2.zero);
    }

    /// <summary>
    /// Inserts the slot at its createdStackSlots index, or appends it when that index is past the
    /// end. For example, index 4 with two valid slots appends at position 2.
    /// </summary>
    void AddCardToValidStack(CardSelectionSourceSlot addedSlot)
    {
        for (int i = 0; i < createdStackSlots.Count; i++)
        {
            if (createdStackSlots[i] == addedSlot)
            {
                if (i > validStackSlots.Count)
                {
                    validStackSlots.Add(addedSlot);
                }
                else
                {
                    validStackSlots.Insert(i, addedSlot);
                }
            }
        }

        SetLastValidCardStack();
    }

    void RemoveCardFromValidStack(CardSelectionSourceSlot removedSlot)
    {
        for (int i = 0; i < validStackSlots.Count; i++)
        {
            if (validStackSlots[i] == removedSlot)
            {
                validStackSlots.RemoveAt(i);
            }
        }
        SetLastValidCardStack();
    }

    /// <summary>
    /// Sets the last slot's index if that slot is valid. Otherwise, if the first slot is valid,
    /// uses the last validStackSlots entry and records its rect; otherwise -1. With no slots, it
    /// does nothing.
    /// </summary>
    void SetLastValidCardStack()
    {
        if (createdStackSlots.Count == 0 || StackCount == 0 || StackCount - 1 == createdStackSlots.Count)
        {
            return;
        }
        else
        {
            if (createdStackSlots[StackCount - 1].IsValid)
            {
                lastValidCardStackIdx = StackCount - 1;
                return;
            }
            else if (createdStackSlots[0].IsValid)
            {
                // Example: five slots sorted valid-first, three of them valid, give index 2 and
                // the third valid slot's rect.
                lastValidCardStackIdx = validStackSlots.Count - 1;
                if (lastValidCardStackIdx >= 0)
                {
                    lastCardSlotRect = validStackSlots[lastValidCardStackIdx].MyRect;
                }
            }
            else
            {
                lastValidCardStackIdx = -1;
                return;
            }
        }
    }

    public void UpdateInvalidSlotBG(Vector2 scrollPos)
    {
        // Outside show-all, or when the last slot is valid, the background anchor goes to x = 1;
        // with no valid slot it goes to 0.
        if (!showAll || lastValidCardStackIdx == StackCount - 1)
        {
            invalidSlotBGRect.SetAnchorMinX(1);
            invalidSlotBGRect.SetSizeDeltaX(0);
        }
        else if (lastValidCardStackIdx < 0)
        {
            invalidSlotBGRect.SetAnchorMinX(0);
            invalidSlotBGRect.SetSizeDeltaX(0);
        }
        else
        {
            // Example: slot x 300, content x -100 and offset 95 give 295; with a parent xMax of
            // 500, InverseLerp gives 295 / 1000 = 0.295.
            float print = lastCardSlotRect.anchoredPosition.x + scroller.content.anchoredPosition.x + cardPosOffset;

            invalidSlotBGRect.SetAnchorMinX(Mathf.InverseLerp(0, invalidSlotBGParent.rect.xMax * 2, print));
            invalidSlotBGRect.SetSizeDeltaX(0);
        }
    }

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        // Re-enables the scrolling that pickup disabled. The drop goes to the pickup handler, or
        // the touch is only cleared when drop handling is prohibited.
        scroller.enabled = true;
        if (!prohibitDropHandling)
        {
            pickupHandler.HandleDrop(card);
        }
        else
        {
            pickupHandler.ClearTouchedCard();
        }
    }

    /// <summary>
    /// In landscape, a normal tap adds the card to the selection when allowed, and an alternate tap
    /// inspects it; elsewhere, every tap inspects. Private cards are never inspected and play the
    /// invalid-selection animation instead.
    /// </summary>
    public override void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        if (card.positioner.isAnimating)
            return;

        // Swaps in the slot's reference card; this is null if no slot holds the tapped card.
        card = GetFrontCardOfStack(card);

        ICardInteractionAnimationTrigger animTrigger = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
        if (animTrigger != null)
        {
            animTrigger.CardUnPressed(card);
        }
        if (MatchAudioCollection.instance)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.cardFromHandAudio);
        }
        base.OnCardTapped(card, touchPosScreen, isAltPress);
        if (MonoSingleton<MatchManager>.instance.IsLandscapeMatch)
        {
            if (!isAltPress)
            {
                if (CanCardBeClickedToAddToSelection(card))
                {
                    selectionUI.AddCardToSelection(card);
                }
                else if (animTrigger != null)
                {
                    animTrigger.InvalidSelection(card);
                }
            }
            else
            {
                if (card.IsPrivate)
                {
                    if (animTrigger != null)
                    {
                        animTrigger.InvalidSelection(card);
                    }
                }
                else
                {
                    reportingMenu.cardInspectionMenu.Show(card);
                }
            }
        }
        else
        {
            if (card.IsPrivate)
            {
                if (animTrigger != null)
                {
                    animTrigger.InvalidSelection(card);
                }
            }
            else
            {
                reportingMenu.cardInspectionMenu.Show(card);
            }
        }
    }

    private Card3D GetFrontCardOfStack(Card3D card)
    {
        CardSelectionSourceSlot stack = createdStackSlots.Find((slot) => slot.IsSlotForCard(card));
        return stack?.ReferenceCard;
    }

    private bool CanCardBeClickedToAddToSelection(Card3D card)
    {
        // Requires the destination to accept the card and the same checks as a drag pickup.
        return selectionUI.CanCardBeSentToDestination(card) && IsPickupAllowed(card);
    }

    public override void OnCardLongPress(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        base.OnCardLongPress(card, touchPosScreen, isAltPress);
    }

    #endregion
    #region Hover

    public void OnHoverEnter(Card3D card)
    {
        // Only cards last moved by a pile selection source light the highlight.
        if (card.positioner.LastMoverType == MoverType.PileSelectionSource)
        {
            hoverHighlight.SetAlpha(targetAlpha);
            hoverHighlight.CrossFadeAlpha(targetAlpha, 0.1f, false);
        }
    }

    public void OnMouseExit(Card3D card)
    {
    }

    public void OnHoverExit(Card3D card)
    {
        hoverHighlight.CrossFadeAlpha(0, 0.1f, false);
    }

    #endregion

    #region Drop

    /// <summary>
    /// Refuses cards already owned by this source; for other owners the cast yields null, which
    /// never equals this.
    /// </summary>
    public bool CanReceiveDrop(Card3D card)
    {
        //cannot receive cards back that were dragged from your own menu.
        return !(card.owner as CardSelectionSource == this);
    }

    public bool OnReceiveDrop(Card3D card)
    {
        // A refused card keeps its owner.
        if (!CanReceiveDrop(card))
            return false;

        card.SetOwnership(this, gainedFromDrop: false);
        return true;
    }

    public float GetDropScaleFactor()
    {
        return 0.65f;
    }

    #endregion

    public void Cleanup()
    {
        // Zeroes only the highlight alpha and keeps its color.
        hoverHighlight.color = new Color(hoverHighlight.color.r, hoverHighlight.color.g, hoverHighlight.color.b, 0);
        foreach (var slot in createdStackSlots)
        {
            slot.Cleanup();
        }
        CardSelectionRefreshHelper.Cleanup();
    }

    public void RecallDrag()
    {
        pickupHandler.RecallDrag();
    }

    /// <summary>
    /// Walks slots in display order and returns the first option found in any slot, or null if none
    /// is.
    /// </summary>
    public string GetFirstCardAmongValidOptions(List<EntityOption> options)
    {
        foreach (CardSelectionSourceSlot slot in createdStackSlots)
        {
            EntityOption card = options.FirstOrDefault(validOption =>
            {
                return slot.ContainsCard(validOption.entityID);
            });
            if (card != null)
                return card.entityID;
        }
        return null;
    }
}
