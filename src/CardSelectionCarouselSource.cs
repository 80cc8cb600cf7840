using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using LANNOLIX.Audio.API;
using LANNOLIX.Extensions;

using TMPro;

using MatchLogic;

using RainierClientSDK;
using CardDatabase.DataAccess;

public class CardSelectionCarouselSource : SelectionCardOwner, ICardDropTarget, ISortedSourceCardProvider
{
    #region Variables

    [SerializeField] private CarouselLayout carousel;
    [SerializeField] private TextMeshProUGUI validCountDisplay;
    [SerializeField] private TextMeshProUGUI allCountDisplay;
    [SerializeField] private ImprovedToggle defaultToggle;
    [SerializeField] private ImprovedToggle allToggle;
    [SerializeField] private CanvasGroup noValidOptionsUI;
    [SerializeField] private CanvasGroup filterUI;
    [SerializeField] private Image hoverHighlight;
    [SerializeField] private float dropScaleFactor = 0.65f;
    [SerializeField] private CardInspectionMenu cardInspectionMenu;
    private int cachedValidCount;
    private int cachedAllCount;
    private EntitySelectionOverlay reportingMenu;
    private Dictionary<int, CarouselSourceSlotInfo> slotInfoByID = new Dictionary<int, CarouselSourceSlotInfo>();
    private Dictionary<CardAddress, CarouselSourceSlotInfo> slotInfoByAddress = new Dictionary<CardAddress, CarouselSourceSlotInfo>();
    private List<CarouselSourceSlotInfo> indexedSlotInfo = new List<CarouselSourceSlotInfo>();
    private List<Card3D> allCardsInCarousel = new List<Card3D>();
    private List<PlayerCardOwner> originalOwners = new List<PlayerCardOwner>();
    /// <summary>
    /// Setup also resets this field for the same reason.
    /// </summary>
    private bool showOnlyValid = true; // explicitly setting to true because this prefab is used by multiple UI optionSets in the scene, and when Unity reinflates the prefab through the prefab utility the booleans reset
    [SerializeField]
    private PositionCardInRect hiddenSlotMover;
    private BaseCardDrag dragMover;

    #endregion
    private ICardSelectionBridge _selectionBridge;
    #region Getters & Setters

    public bool ShowOnlyValid
    {
        get
        {
            return showOnlyValid;
        }
    }

    #endregion

    #region Slot Retrieval

    private Card3D GetFrontCardOfStack(Card3D card)
    {
        CarouselSourceSlotInfo slotInfo = GetSlotForCard(card);
        return slotInfo == null ? (Card3D)null : slotInfo.TopCardInSlot;
    }

    public CarouselSourceSlotInfo GetSlotForCard(Card3D card)
    {
        // Prize and private cards are keyed by address and public cards by archetype, matching how
        // Setup built the two dictionaries.
        if (card.IsPrivate || card.IsPrize)
        {
            if (!slotInfoByAddress.ContainsKey(card.CardAddress))
            {
                return null;
            }
            return slotInfoByAddress[card.CardAddress];
        }
        else
        {
            if (card.cardDataRow == null)
            {
                Debug.LogError("Tried to get slot for public card, but it has no CardDataRow - this should not be possible!");
                return null;
            }
            if (!slotInfoByID.ContainsKey(card.cardDataRow.ArchetypeID))
            {
                return null;
            }
            return slotInfoByID[card.cardDataRow.ArchetypeID];
        }
    }

    private void AddSlotInfo(OwnerData data, bool isPrizeOrPrivate, bool gainedFromDrop)
    {
        // Returns early when a slot for this card already exists, so a duplicate gain never
        // creates a second carousel element.
        if ((isPrizeOrPrivate && slotInfoByAddress.ContainsKey(data.card.CardAddress)) ||
            (!isPrizeOrPrivate && slotInfoByID.ContainsKey(data.card.cardDataRow.ArchetypeID))) { return; }

        // Prize and private slots use -1 in place of an archetype because they are looked up by
        // address instead.
        CarouselSourceSlotInfo newInfo = new CarouselSourceSlotInfo(isPrizeOrPrivate ? -1 : data.card.cardDataRow.ArchetypeID, true);
        if (gainedFromDrop)
        {
            // Cards added from a drag should defer animating the slot button change until the end of the frame, since there's a known issue with
            //  GridLayoutGroup resizehandling causing visual zIndex deterioration into the background on a Positioner grid update within a frame.
            //  Forcing a selectability update means that the slot visual will remain the same until the next frame
            // The alternative is adding a slight delay between the operation lock being released and the positioner move starting, but that slows
            //  the user down
            newInfo.UpdateSelectability(true, true);
        }
        indexedSlotInfo.Add(newInfo);

        if (isPrizeOrPrivate)
        {
            slotInfoByAddress.Add(data.card.CardAddress, newInfo);
        }
        else
        {
            slotInfoByID.Add(data.card.cardDataRow.ArchetypeID, newInfo);
        }

        // SetElementCount is given the full slot count, so the last returned element is taken as
        // the new slot's visual.
        List<ICarouselSlotUpdateListener> newSlots = carousel.SetElementCount(indexedSlotInfo.Count);
        // Assign new card to a new slot now - we know there is one because there is a 1:1 correspondence between new card and new icon
        newInfo?.AssignSlot((CardSelectionCarouselSourceSlot)newSlots[(newSlots.Count - 1)]);
    }

    private void RegisterCardAddressToSlot(CardAddress address, int cardID, bool isPrizeOrPrivate, bool isValid)
    {
        if (isPrizeOrPrivate)
        {
            if (slotInfoByAddress.ContainsKey(address))
            {
                slotInfoByAddress[address].RegisterCard(address);
                return;
            }
        }
        else if (slotInfoByID.ContainsKey(cardID))
        {
            slotInfoByID[cardID].RegisterCard(address);
            return;
        }

        // Reached only when no slot exists for this key yet; the first registered address
        // determines the slot's validity.
        CarouselSourceSlotInfo newInfo = new CarouselSourceSlotInfo(cardID, isValid);
        indexedSlotInfo.Add(newInfo);
        newInfo.RegisterCard(address);

        if (isPrizeOrPrivate)
        {
            slotInfoByAddress.Add(address, newInfo);
        }
        else
        {
            slotInfoByID.Add(cardID, newInfo);
        }
    }

    #endregion

    #region Setup

    private void OnEnable()
    {
        // The highlight starts hidden every time the carousel is enabled.
        Color homeColor = hoverHighlight.color;
        homeColor.a = 0.0f;
        hoverHighlight.color = homeColor;
    }

    public void Setup(EntitySelectionOverlay menu, BaseCardDrag dragger, IEnumerable<CardAddress> validOptions, EntitySelection entitySelection, List<CardAddress> allOptions, ICardSelectionBridge selectionBridge)
    {
        _selectionBridge = selectionBridge;
        SetPickupHandler(dragger, BaseCardDrag.AllowedDragDirection.DOWN);
        dragMover = dragger;
        showOnlyValid = true; // get around the reinflation through the prefab tool on load problem

        reportingMenu = menu;
        ClearLists();

        // Initialize our counts of all valid and all options that this menu cares about
        cachedValidCount = validOptions.Count();
        cachedAllCount = allOptions.Count;
        SetInitialToggleDisplay(!entitySelection.showAllOptionsByDefault);
        UpdateCountDisplays();

        Dictionary<int, List<string>> archetypesToEids = new Dictionary<int, List<string>>();
        // Decides keying for the whole selection: with any prize or private address present, every
        // slot is keyed by CardAddress and holds one card; otherwise slots are keyed by archetype
        // and stack copies.
        bool isPrizeOrPrivate = allOptions.Any(x => x.pos == BoardPos.PRIZES || x.pos == BoardPos.PRIVATE_PILE); // should never be a mix of private and public
        // Parse the options we're given by card address and ID, and assign corresponding boxes to hold them
        foreach (CardAddress address in allOptions)
        {
            // We have a card address, so feed it directly to our per-card storage system
            //  and fill it with all of the cards of its kind

            // Use the validOptions list of addresses to evaluate "validity"
            bool isValid;
            if (isPrizeOrPrivate)
            {
                // Prize cards use addresses directly because one card is unique
                isValid = validOptions.Contains(address);
            }
            else
            {
                // Other cards can be similar if they have the same name and image but publicly available cardtype information is different - these all evaluate to valid and get sorted into the same stacks
                isValid = validOptions.Any(x => x.entityID == address.entityID);
            }

            CardInfo info = CardInfo.Get(address.entityID);
            CardDataRow card = info == null ? null : ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(info.cardSourceID);
            // A missing CardInfo or database row yields archetype -1, so all such public cards
            // collect into one shared -1 slot.
            int cleanArchetype = card == null ? -1 : card.ArchetypeID;
            RegisterCardAddressToSlot(address, cleanArchetype, isPrizeOrPrivate, isValid);

            if (!isPrizeOrPrivate)
            {
                if (archetypesToEids.ContainsKey(cleanArchetype))
                    archetypesToEids[cleanArchetype].Add(address.entityID);
                else
                    archetypesToEids.Add(cleanArchetype, new List<string>() { address.entityID });
            }
        }

        // Now that our slots have datasets we can use - and therefore have valid identities have been assigned - we can extract a Card3D out of each dataset
        for (int i = 0; i < indexedSlotInfo.Count; i++)
        {
            CarouselSourceSlotInfo info = indexedSlotInfo[i];
            for (int j = 0; j < info.MaxCardsInSlot; j++)
            {
                CardAddress address = info.CardAddresses[j];
                // Each slot holds MaxCardsInSlot registered addresses; one Card3D is fetched per
                // address, so allCardsInCarousel and originalOwners grow in lockstep and share an
                // index, which Cleanup relies on to return each card to its owner.
                Card3D newCard = MatchManager.instance.GetCard(address.entityID, address.pos, address.index);
                allCardsInCarousel.Add(newCard);
                originalOwners.Add(newCard.lastKnownPersistentOwner);
                info.CardAdded(newCard);
            }
        }

        // Now that we have all slot info,
        // We need to sort it. if we're sorting privates, we want index order, anything else wants the standard
        if (isPrizeOrPrivate)
            indexedSlotInfo.Sort((lhs, rhs) => lhs.CardAddresses[0].index.CompareTo(rhs.CardAddresses[0].index));
        else
            indexedSlotInfo.Sort((lhs, rhs) =>
            {
                if (lhs.IsValid && !rhs.IsValid)
                    return -1;
                else if (!lhs.IsValid && rhs.IsValid)
                    return 1;
                // Ties on validity are broken by the slot's reference card, which exists only
                // after the CardAdded loop above, so this sort has to run after it.
                return CardSorting.CompareSort(lhs.ReferenceCard, rhs.ReferenceCard);
            });

        // Counts are cached before slots are built; with zero valid options the filter UI is
        // hidden and all stacks are shown regardless of showAllOptionsByDefault.
        if (cachedValidCount > 0)
        {
            // Setup our display so it shows either all or just the valid stacks
            if (entitySelection.showAllOptionsByDefault)
            {
                AssignAllStacksToCarouselSlots();
                ToggleOptionsDisplays(false);
            }
            else
            {
                AssignValidStacksToCarouselSlots();
                ToggleOptionsDisplays(false);
            }
        }
        else
        {
            // If there is no valid option, then show all cards
            showOnlyValid = false;
            AssignAllStacksToCarouselSlots();
            ToggleOptionsDisplays(true);
        }
        // Ownership is taken only after slots are assigned, so GetMover can resolve a carousel
        // slot for every card when it is moved.
        foreach (Card3D card in allCardsInCarousel)
        {
            card.SetOwnership(this);
        }

        // If no options are valid then default to all cards
        if (cachedValidCount == 0)
        {
            SetInitialToggleDisplay(false);
        }

        carousel.ResetScrollPosition();
        bool exclusiveGroupings = ((EntitySelectionSettings)entitySelection.variableSelectionSettings).exclusiveGroupings;
        var archetypes = archetypesToEids.Keys.ToArray();
        Dictionary<SelectionGroup, Dictionary<string, string>> uniqueCardData = new Dictionary<SelectionGroup, Dictionary<string, string>>();
        List<SelectionGroup> selectionGroups = entitySelection.selectionGroups;
        foreach (var group in selectionGroups)
        {
            // A group contributes unique data only if its first option carries some;
            // entityToDataMap.Add throws if the same entity ID appears twice in one group.
            if (group.validOptions.Count > 0 && !string.IsNullOrEmpty(group.validOptions[0].uniqueData))
            {
                Dictionary<string, string> entityToDataMap = new Dictionary<string, string>();
                foreach (EntityOption option in group.validOptions)
                {
                    entityToDataMap.Add(option.entityID, option.uniqueData);
                }
                uniqueCardData.Add(group, entityToDataMap);
            }
        }

        CardSelectionRefreshHelper.Setup(true, exclusiveGroupings, archetypes, allOptions, selectionGroups, archetypesToEids, uniqueCardData);
        for (int setupIndex = 0; setupIndex < indexedSlotInfo.Count; ++setupIndex)
        {
            // A slot is marked selectable only if its first card can join at least one selection
            // group; empty or null slots keep their current selectability.
            if (indexedSlotInfo[setupIndex] != null && indexedSlotInfo[setupIndex].CardsInSlot != null && indexedSlotInfo[setupIndex].CardsInSlot.Count > 0)
            {
                var betterThanHashSet = selectionGroups.Any(group => CardSelectionRefreshHelper.CanCardBeAddedToGroup(indexedSlotInfo[setupIndex].CardsInSlot[0].entityID, group));
                indexedSlotInfo[setupIndex].UpdateSelectability(betterThanHashSet);
            }
        }
    }

    private void SetInitialToggleDisplay(bool useDefault)
    {
        if (useDefault)
        {
            if (defaultToggle)
            {
                defaultToggle.MyToggle.isOn = true;
            }
        }
        else if (allToggle)
        {
            allToggle.MyToggle.isOn = true;
        }
    }

    private void ToggleOptionsDisplays(bool noValidOptions)
    {
        if (noValidOptionsUI)
        {
            noValidOptionsUI.alpha = noValidOptions ? 1.0f : 0.0f;
        }

        if (filterUI)
        {
            if (noValidOptions)
            {
                filterUI.alpha = 0.0f;
                filterUI.interactable = false;
                filterUI.blocksRaycasts = false;
            }
            else
            {
                filterUI.alpha = 1.0f;
                filterUI.interactable = true;
                filterUI.blocksRaycasts = true;
            }
        }
    }

    private void UpdateCountDisplays()
    {
        validCountDisplay.SetText(cachedValidCount.ToString());
        allCountDisplay.SetText(cachedAllCount.ToString());
    }

    private void ClearLists()
    {
        slotInfoByID.Clear();
        slotInfoByAddress.Clear();
        indexedSlotInfo.Clear();
        allCardsInCarousel.Clear();
        originalOwners.Clear();
    }

    #endregion

    #region Carousel Slot Management

    public void ShowValid()
    {
        showOnlyValid = true;
        AssignValidStacksToCarouselSlots();
        MoveAllSourceCardsToAssignedSlots();
    }

    private void AssignValidStacksToCarouselSlots()
    {
        // Only valid, non-empty slots get a visual; every other slot is reset, so its cards move
        // to hiddenSlotMover through GetMover.
        int slotsNeeded = indexedSlotInfo.Count(slot => slot.IsValid && slot.NumCardsCurrentlyInSlot > 0);
        List<ICarouselSlotUpdateListener> newSlots = carousel.SetElementCount(slotsNeeded);
        int slotIndex = 0;
        foreach (CarouselSourceSlotInfo info in indexedSlotInfo)
        {
            if (info.IsValid && info.NumCardsCurrentlyInSlot > 0)
            {
                info.AssignSlot((CardSelectionCarouselSourceSlot)newSlots[slotIndex]);
                info.UpdateSlotCount();
                ++slotIndex;
            }
            else
            {
                info.ResetSlotToUnusedState();
            }
        }
    }

    public void ShowAll()
    {
        showOnlyValid = false;
        AssignAllStacksToCarouselSlots();
        MoveAllSourceCardsToAssignedSlots();
    }
    
    private void AssignAllStacksToCarouselSlots()
    {
        // Same as the valid-only case, except validity is ignored and only empty slots are
        // dropped.
        int slotsNeeded = indexedSlotInfo.Count(slot => slot.NumCardsCurrentlyInSlot > 0);
        List<ICarouselSlotUpdateListener> newSlots = carousel.SetElementCount(slotsNeeded);

        int slotIndex = 0;
        foreach (CarouselSourceSlotInfo info in indexedSlotInfo)
        {
            if (info.NumCardsCurrentlyInSlot > 0)
            {
                info.AssignSlot((CardSelectionCarouselSourceSlot)newSlots[slotIndex]);
                info.UpdateSlotCount();
                ++slotIndex;
            }
            else
            {
                info.ResetSlotToUnusedState();
            }
        }
    }

    private void MoveAllSourceCardsToAssignedSlots()
    {
        foreach (CarouselSourceSlotInfo info in indexedSlotInfo)
        {
            info.ReturnCardsToSlot();
        }
    }

    #endregion

    #region Override Methods

    public override CardMover GetMover(Card3D card3D)
    {
        // Retrieve the appropriate cardmover
        CarouselSourceSlotInfo info = GetSlotForCard(card3D);
        // Fallback for cards whose key lookup fails: scans address-keyed slots for the Card3D
        // itself.
        if (info == null)
        {
            // Couldn't get info from card data, so try by scanning the owner data
            foreach (KeyValuePair<CardAddress, CarouselSourceSlotInfo> pair in slotInfoByAddress)
            {
                if (pair.Value.CardsInSlot.Contains(card3D))
                {
                    info = pair.Value;
                }
            }
        }

        if (info == null)
        {
            return hiddenSlotMover;
        }
        else if (!info.IsValid && showOnlyValid)
        {
            return hiddenSlotMover;
        }
        else
        {
            return info.CurrentSlot;
        }
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop = false)
    {
        bool isPrivatePrize = data.card.IsPrize || data.card.IsPrivate;

        AddSlotInfo(data, isPrivatePrize, gainedFromDrop);

        // Read before the drop handling below adds the card, so a zero here means the slot had no
        // cards before this gain.
        int cardCount = isPrivatePrize ? slotInfoByAddress[data.card.CardAddress].NumCardsCurrentlyInSlot :
                                          slotInfoByID[data.card.cardDataRow.ArchetypeID].NumCardsCurrentlyInSlot;

        // We're going to update this source regardless of whether the info is present because we need to update our counts
        if (gainedFromDrop)
        {
            // If we gained a card through drop then we should update our display to make sure this card gets the position mover animation played
            cachedValidCount++;
            cachedAllCount++;
            UpdateCountDisplays();

            if (isPrivatePrize)
            {
                slotInfoByAddress[data.card.CardAddress].CardAdded(data.card);
            }
            else
            {
                slotInfoByID[data.card.cardDataRow.ArchetypeID].CardAdded(data.card);
            }

            // Order of operations is misshapen - detect interplay between this class and list refresh code
            AnywhereCoroutine.Instance.YieldForFrame().ThenExecute(Command.Obtain(this, delegate (CardSelectionCarouselSource selectionSource) { selectionSource.Refresh(); }));
        }

        if (cardCount == 0)
        {
            // If somehow we've ended up with no cards, make sure that the right stacks get assigned
            if (showOnlyValid)
            {
                ShowValid();
            }
            else
            {
                ShowAll();
            }
        }
    }

    protected override void ProcessCardLostResult(OwnerData data, bool droppingCard = false, bool reveal = false)
    {
        CarouselSourceSlotInfo info = GetSlotForCard(data.card);

        // Counts are decremented even while Cleanup suppresses layout changes, so the displays
        // stay in step with the cards removed.
        info.CardRemoved(data.card);

        // We removed a valid card from this owner's possibilities so decrement our counts
        cachedValidCount--;
        cachedAllCount--;
        UpdateCountDisplays();

        if (suppressAdjustmentOnCardLoss) { return; }

        // If we removed the last card in the slot then we need to make sure we're not left with an empty carousel
        if (info.NumCardsCurrentlyInSlot == 0)
        {
            if (showOnlyValid)
            {
                ShowValid();
            }
            else
            {
                ShowAll();
            }
        }
    }

    public IEnumerable<Card3D> GetCardsInSlots()
    {
        foreach (KeyValuePair<int, CarouselSourceSlotInfo> pair in slotInfoByID)
        {
            // Copies each stack before yielding so callers can change ownership while enumerating.
            List<Card3D> insideStack = new List<Card3D>(pair.Value.CardsInSlot);
            foreach (Card3D card in insideStack)
            {
                yield return card;
            }
        }

        foreach (KeyValuePair<CardAddress, CarouselSourceSlotInfo> pair in slotInfoByAddress)
        {
            List<Card3D> insideStack = new List<Card3D>(pair.Value.CardsInSlot);
            foreach (Card3D card in insideStack)
            {
                yield return card;
            }
        }
    }

    #endregion

    #region ICardInteractionHandler implementation

    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // Presses on cards that are still animating are ignored so a drag cannot begin mid-move.
        if (card.positioner.isAnimating || isAltPress) { return; }

        pickupHandler.StartNewDrag(card, touchPosScreen);
    }

    public override void OnCardDragged(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        base.OnCardDragged(card, touchPosScreen, isAltPress);
        pickupHandler.HandleDrag(card, touchPosScreen);
    }

    protected override bool IsPickupAllowed(Card3D card)
    {
        CarouselSourceSlotInfo info = GetSlotForCard(card);
        // During FTUE input blocking only the focused card may be picked up; otherwise the slot's
        // selectability decides.
        return FTUEMatchManager.Instance.blockInputs && !card.cardFocused ? false : info.IsSelectable;
    }

    protected override void OnCardPickup(Card3D pickedUpCard)
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.cardFromHandAudio);
        // Carousel scrolling is paused while a card is held and resumed on release.
        carousel.Pause();
    }

    protected override void OnNonPickupDrag(Vector2 dragFrameDelta, Vector2 totalDragVector)
    {
        carousel.RefreshPositionWithFakeDrag(dragFrameDelta.x);
    }

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        if (isAltPress) { return; }

        carousel.Resume();
        if (prohibitDropHandling)
        {
            pickupHandler.ClearTouchedCard();
        }
        else
        {
            pickupHandler.HandleDrop(card);
        }
    }

    public override void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
    {
        // A tap on any card in a stack acts on the stack's top card.
        card = GetFrontCardOfStack(card);

        ICardInteractionAnimationTrigger responder = card.positioner.CurrentMover as ICardInteractionAnimationTrigger;
        if (responder != null)
        {
            responder.CardUnPressed(card);
        }

        // Report selection to superclass - this updates the slot mapping's valid options
        //  to make sure none of the cards in the slot can be added to the AR twice - then
        //  report selection to match manager
        base.OnCardTapped(card, touchPosScreen, isAltPress);

        if (MatchManager.instance.IsLandscapeMatch)
        {
            if (!isAltPress)
            {
                if (IsPickupAllowed(card))
                {
                    if (_selectionBridge.CanCardBeSentToDestination(card))
                    {
                        _selectionBridge.SendCardToSelectionDestination(card);
                    }
                }
            }
            else
            {
                // This is inside a carousel - if we're in landscape match and we alt-tap it, we must animate one of two things:
                if (card.IsPrivate)
                {
                    // Card is private -> animate reject because we can't peek our own private cards
                    if (responder != null)
                    {
                        responder.InvalidSelection(card);
                    }
                }
                else
                {
                    // Card is public AND landscape match
                    if (!cardInspectionMenu.isOpen)
                    {
                        cardInspectionMenu.Show(card);
                    }
                }
            }
        }
        else
        {
            if (!cardInspectionMenu.isOpen)
            {
                // In portrait match there is no guaranteed action we can do whenever a carousel is open -
                //  status quo is just to open the inspection menu
                cardInspectionMenu.Show(card);
            }
        }
    }
    #endregion

    #region Hover Behavior

    public void OnHoverEnter(Card3D card)
    {
        if (card.positioner.LastMoverType == MoverType.SelectionDestination)
        {
            EnableHoverHighlight();
        }
    }

    public void EnableHoverHighlight()
    {
        // Alpha is set directly before the crossfade so the highlight shows at once even after a
        // previous fade-out.
        hoverHighlight.SetAlpha(0.5f);
        hoverHighlight.CrossFadeAlpha(0.5f, 0.1f, false);
    }

    public void DisableHoverHighlight()
    {
        hoverHighlight.CrossFadeAlpha(0.0f, 0.1f, false);
    }

    public void OnHoverExit(Card3D card)
    {
        DisableHoverHighlight();
    }

    #endregion

    #region ICardDropTarget implementations

    public bool CanReceiveDrop(Card3D card)
    {
        // Rejects drops from this carousel onto itself, so a card released over its own stack is
        // not treated as a gain.
        return card.owner as CardSelectionCarouselSource != this;
    }

    public bool OnReceiveDrop(Card3D card)
    {
        if (!CanReceiveDrop(card)) { return false; }

        // The true flag marks this as a drop gain, which ProcessCardGainedResult uses to update
        // counts and schedule a refresh.
        card.SetOwnership(this, true);

        DisableHoverHighlight();

        return true;
    }

    public float GetDropScaleFactor()
    {
        return dropScaleFactor;
    }

    public void RecallDrag()
    {
        pickupHandler.RecallDrag();
    }

    #endregion

    #region Public methods

    private bool suppressAdjustmentOnCardLoss;
    public void Cleanup()
    {
        // Ownership changes below trigger ProcessCardLostResult for each card; this flag stops
        // that handler from reassigning carousel slots while the lists are being emptied card by
        // card.
        suppressAdjustmentOnCardLoss = true;
        foreach (CarouselSourceSlotInfo info in indexedSlotInfo)
        {
            if (info.NumCardsCurrentlyInSlot > 0)
            {
                // Iterates over a copy because handing the card back to its owner removes it from
                // CardsInSlot during the loop.
                foreach (Card3D card in new List<Card3D>(info.CardsInSlot))
                {
                    card.view.SetForcedDraggableHighlight(false);
                    card.view.ClearHighlights(HighlightView.HighlightState.OFF);
                    // The index found here is only meaningful because allCardsInCarousel and
                    // originalOwners were filled pairwise in Setup; a card gained later by drop is
                    // not in either list, and FindIndex then returns -1.
                    int index = allCardsInCarousel.FindIndex(c => card == c);
                    // One lock is taken per returned card and released either when its return
                    // animation finishes or at once when there is no positioner, so the count of
                    // AddLock and RemoveLock calls stays balanced.
                    MatchManager.instance.OpLock.AddLock(null);

                    card.SetOwnership(index >= 0 ? originalOwners[index] : card.lastKnownPersistentOwner, false);
                    if (card.positioner != null)
                    {
                        card.positioner.QueueAnimation(new CardAnimEventTrigger(CardFinishedReturningToOwner, true), null);
                    }
                    else
                    {
                        MatchManager.instance.OpLock.RemoveLock(null);
                    }
                }
            }
        }
        suppressAdjustmentOnCardLoss = false;

        ClearLists();

        CardSelectionRefreshHelper.Cleanup();
    }

    private void CardFinishedReturningToOwner(CardPositioner cardPositioner)
    {
        MatchManager.instance.OpLock.RemoveLock(null);
    }

    public void Refresh()
    {
        // If any card is a prize or private card, selectability is resolved by address; otherwise
        // it is resolved by archetype.
        if (allCardsInCarousel.Count > 0 && allCardsInCarousel.Any(x => x.IsPrize || x.IsPrivate))
        {
            CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotByCardAddress);
        }
        else
        {
            CardSelectionRefreshHelper.UpdateCardSelectability(GetSlotByArchetypeID);
        }
    }

    #region Fetching methods
    public ICardSelectionSourceSlot GetSlotForArchetypeString(int archetypeID)
    {
        return indexedSlotInfo.Find(slot => slot.IsSlotForCardArchetypeString(archetypeID));
    }

    public ICardSelectionSourceSlot GetSlotByArchetypeID(int archetypeID)
    {
        // Unlike GetSlotForArchetypeString, this returns only valid slots, so invalid stacks are
        // never updated by Refresh.
        return indexedSlotInfo.Find(slot => slot.IsSlotForCardArchetypeString(archetypeID) && slot.IsValid);
    }

    public ICardSelectionSourceSlot GetSlotByCardAddress(CardAddress addr)
    {
        return indexedSlotInfo.Find(slot => slot.CardAddresses.Contains(addr) && slot.IsValid);
    }

    public string GetFirstCardAmongValidOptions(List<EntityOption> validOptions)
    {
        foreach (CarouselSourceSlotInfo slot in indexedSlotInfo)
        {
            // Slots are visited in their sorted order, so the first match follows the carousel's
            // display order and not the order of validOptions.
            EntityOption option = validOptions.FirstOrDefault(validOption => slot.DoesSlotContainCardWithEID(validOption.entityID));
            if (option != null)
            {
                return option.entityID;
            }
        }
        Debug.LogError("No slots were found containing any EIDs provided in validOptions! AutoSelect will be very upset about this.");
        return null;
    }
    #endregion
    #endregion
}
