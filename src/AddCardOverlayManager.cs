/*
 * Drives the enlarged card overlay used while editing a deck. It shows one card of an archetype
 * stack, adds or removes it from the current deck, switches between rarity versions, and offers a
 * dust purchase when the rules allow one. Initialize must run before Setup, because Setup picks
 * its neighbour provider from the array filled there, and the button refresh reads the stored
 * deck. Each change (new archetype, other rarity, add, remove, purchase) goes through shared
 * refresh helpers. These rebuild the rarity count, deck count, add and remove buttons and purchase
 * button from selectedStack and selectedCard, which the base controller holds. Update polls every
 * frame so the card camera is shown only while this overlay is the current one.
 */
using System;
using System.Linq;
using _Rainier.Scripts.Managers.Server;
using CardDatabase.DataAccess;
using Rainier.Deck.DeckValidation;
using SharedLogicUtils;
using SharedLogicUtils.source.DataTypes;
using TelemetryCore;
using LANNOLIX;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class AddCardOverlayManager : BigCardOverlayController
{
    [SerializeField] private LocText rarityCountText;
    [SerializeField] private LocText rarityCountLabel;
    [SerializeField] private LocText cardsAmountInDeckText;
    [SerializeField] private RarityDrawerParts rarityDrawerParts;
    [SerializeField] private HUBEditDeckController deckEditor;
    [SerializeField] private Button removeButton;
    [SerializeField] private Button addButton;


    // Purchase fields
    [SerializeField] private AddCardPurchaseParts addCardPurchaseParts;
    [SerializeField] private CardPurchasePopupParts cardPurchasePopup;
    [SerializeField] private Camera cardCamera;

    private PopulateCollectionDrawer collectionDrawer;
    private DataRowDeck currDeck;
    private CardLocation cardOpenSourceLocation;

    /// <summary>
    /// Indexed by the CardLocation value: slot 0 (DECK) holds the deck panel and slot 1
    /// (COLLECTION) holds the collection drawer, so the size matches the enum's two members.
    /// </summary>
    private IAdjacentArchetypeCardStackProvider[] adjacentCardProviders = new IAdjacentArchetypeCardStackProvider[2];

    /// <summary>
    /// Stores the deck and both neighbour providers before the base Initialize runs.
    /// </summary>
    public void Initialize(DataRowDeck deck, ModifiedDeckPanel deckPanel, PopulateCollectionDrawer collection)
    {
        currDeck = deck;
        collectionDrawer = collection;
        adjacentCardProviders[0] = deckPanel;
        adjacentCardProviders[1] = collectionDrawer;
    
        Initialize();
    }
    public void Setup(ArchetypeDBCards archetypeStack, CardLocation tappedCardLocation)
    {
        cardOpenSourceLocation = tappedCardLocation;
        
        // Guards the array index, so a location outside the array keeps the previous provider
        // instead of throwing; COLLECTION is 1, below the length 2, so it selects the collection
        // drawer.
        if ((int)tappedCardLocation < adjacentCardProviders.Length)
        {
            SetAdjacentProvider(adjacentCardProviders[(int)tappedCardLocation]);
        }

        archetypeStack.AddMissingArchetypes();
        base.Setup(archetypeStack);
    }

    /// <summary>
    /// The base picks the new stack first, and the rarity drawer then gets SelectedAlternateRarity
    /// as its click callback before the info bars and buttons are rebuilt.
    /// </summary>
    protected override void SetupForNewArchetype(ArchetypeDBCards archetypeStack, SlideDirection direction)
    {
        base.SetupForNewArchetype(archetypeStack, direction);
        if (rarityDrawerParts)
        {
            rarityDrawerParts.CreateAndSetupRarityOptions(archetypeStack, SelectedAlternateRarity);
        }

        SetupRarityInfoBar(archetypeStack, selectedCard.CardID);
        SetupNamedCardInfoBar(archetypeStack);
        RefreshAddRemoveButtonInteractability();
        RefreshPurchaseButton();

        // The popup is refreshed only for a purchasable card and is otherwise hidden, so it never
        // keeps showing an offer for the previous card.
        if (SelectedCardIsPurchasable())
        {
            RefreshPurchasePopup();
        }
        else if (cardPurchasePopup)
        {
            cardPurchasePopup.HidePurchasePopup();
        }
    }

    /// <summary>
    /// Rarity drawer callback; the IDs are compared ignoring case, so picking the version already
    /// shown does nothing.
    /// </summary>
    private void SelectedAlternateRarity(CardDataRow newRarityCard)
    {
        // Don't act if clicked, but already the displayed card
        if (string.Compare(newRarityCard.CardID, selectedCard.CardID, StringComparison.OrdinalIgnoreCase) == 0)
        {
            return;
        }

        SetupLargeCard(newRarityCard);

        // The purchase button is refreshed here only when a popup is assigned.
        if (cardPurchasePopup)
        {
            cardPurchasePopup.SetPurchaseCard(newRarityCard);
            RefreshPurchaseButton();
        }

        // The info bar reads selectedCard after SetupLargeCard has run with the new version.
        SetupRarityInfoBar(selectedStack, selectedCard.CardID);
        RefreshAddRemoveButtonInteractability();
    }

    #region Add/Remove Cards

    public void AddClicked()
    {
        deckEditor.AddCard(selectedCard);
        UpdateOverlayUIAfterChange();
    }

    /// <summary>
    /// PickNextSelectedCard must run before the UI update, so the refreshed counts describe the
    /// card that is shown afterwards.
    /// </summary>
    public void RemoveClicked()
    {
        deckEditor.RemoveCard(selectedCard);
        PickNextSelectedCard();
        UpdateOverlayUIAfterChange();
    }

    // After a card has been removed pick a new display version of the card, as the current might not be in deck anymore.
    private void PickNextSelectedCard()
    {
        // From decklist alwaysts to pick another card if it has no card deck quantity
        if (cardOpenSourceLocation == CardLocation.DECK)
        {
            // Opened from the deck: if the removed version has no copies left but other versions
            // of the stack do, the preferred display card is shown; if the whole stack is gone,
            // NextClicked moves on. Example: the deck holds 1 common and 2 holo; removing the
            // common leaves 0 for it and 2 in total, so another version is shown.
            if (selectedStack.DeckQuantityForCard(selectedCard) == 0)
            {
                if (selectedStack.TotalDeckQuantity() > 0)
                {
                    //It will pick a card that is in deck based on it's order position [CommonRarity|DebutNormal ?|MostRecent ?|...]
                    SelectedAlternateRarity(selectedStack.GetPreferredDisplayCard(false));
                    return;
                }
                else
                {
                    NextClicked();
                }
            }
        }
        // From collection it won't pick a new card to display unless it was the card removed, since it had to be in the deck to be removed, we check for that.
        else if (cardOpenSourceLocation == CardLocation.COLLECTION)
        {
            // Opened from the collection: when the whole stack leaves the deck, the current card
            // stays on screen.
            if (selectedStack.DeckQuantityForCard(selectedCard) == 0)
            {
                //It will pick a card that is in deck based on it's order position [CommonRarity|DebutNormal ?|MostRecent ?|...]
                if (selectedStack.TotalDeckQuantity() > 0)
                {
                    SelectedAlternateRarity(selectedStack.GetPreferredDisplayCard(false));
                }
            }
        }
    }

    public void CloseAddCardOverlay()
    {
        ManagerSingleton<OverlayManager>.instance.CloseOverlay();
    }

    #endregion

    /// <summary>
    /// Both overloads call the base first and then queue a CardInspectedEvent tagged AddCardOverlay
    /// with the center graphic's MeshRenderer; this overload reports the stack's preferred display
    /// card bundle.
    /// </summary>
    protected override void SetupLargeCard(ArchetypeDBCards archetypeStack,
        SlideDirection direction = SlideDirection.STAY)
    {
        base.SetupLargeCard(archetypeStack, direction);
        ManagerSingleton<TelemetryManagerWrapper>.instance.manager.AddToQueue(new CardInspectedEvent(archetypeStack.EnglishCardName(),
            archetypeStack.GetPreferredDisplayCard(false).GetImageAssetBundleName(),
            CardInspectedEvent.FromLocation.AddCardOverlay,
            centerCardGraphicLoader.GetComponentInChildren<MeshRenderer>()));
    }

    protected override void SetupLargeCard(CardDataRow card)
    {
        base.SetupLargeCard(card);
        ManagerSingleton<TelemetryManagerWrapper>.instance.manager
            .AddToQueue(new CardInspectedEvent(card.EnglishCardName,
                card.GetImageAssetBundleName(),
                CardInspectedEvent.FromLocation.AddCardOverlay,
                centerCardGraphicLoader.GetComponentInChildren<MeshRenderer>()));
    }

    /// <summary>
    /// The info bars read selectedCard.CardID and stack quantities, so they are skipped for a stack
    /// with no cards; buttons and rarity list quantities refresh either way.
    /// </summary>
    private void UpdateOverlayUIAfterChange()
    {
        if (selectedStack.HasCards)
        {
            SetupRarityInfoBar(selectedStack, selectedCard.CardID);
            SetupNamedCardInfoBar(selectedStack);
        }

        RefreshAddRemoveButtonInteractability();
        RefreshPurchaseButton();
        
        if (rarityDrawerParts)
        {
            rarityDrawerParts.UpdateRarityListQuantities();
        }
    }

    /// <summary>
    /// The deck editor, if assigned, refreshes first, then the overlay.
    /// </summary>
    public void UpdateDisplaysAfterCardPurchased()
    {
        if (deckEditor)
        {
            deckEditor.UpdateEditDeckUIAfterChange();
        }

        UpdateOverlayUIAfterChange();
    }

    #region Update Visuals

    private void SetupNamedCardInfoBar(ArchetypeDBCards archetypeStack)
    {
        if (cardsAmountInDeckText)
        {
            // Cards.Any() is checked before CardFormat() is read. Starter stacks show only the
            // deck count; others show the count against the purchase limit, e.g. 2 in deck and a
            // limit of 4.
            if (archetypeStack.Cards.Any() && archetypeStack.CardFormat().HasFlag(FormatFlags.STARTER))
            {
                cardsAmountInDeckText.SetTextByIDFormat("global_number",
                    archetypeStack.TotalDeckQuantity());
            }
            else
            {
                cardsAmountInDeckText.SetTextByIDFormat("global_number_stat",
                    archetypeStack.TotalDeckQuantity(),
                    CalculateCardPurchaseLimit());
            }
        }
    }

    private void SetupRarityInfoBar(ArchetypeDBCards archetypeStack, string selectedCardId)
    {
        // A negative value switches the label to unowned and shows its absolute value: -2 displays
        // 2 with "ui_filters_unowned_cards", while 3 displays 3 with "rarity_available".
        var quantity = archetypeStack.RelativeDeckQuantityForSpecificCard(selectedCardId);
        if (rarityCountText)
        {
            rarityCountText.SetTextByIDFormat(rarityCountText.startResourceId,
                quantity < 0 ? Math.Abs(quantity) : quantity);
        }

        if (rarityCountLabel)
        {
            rarityCountLabel.SetTextByID(quantity < 0 ? "ui_filters_unowned_cards" : "rarity_available");
        }
    }

    private void RefreshAddRemoveButtonInteractability()
    {
        // Remove is enabled when any version of the stack is in the deck; Add is decided by the
        // deck against the current validation format.
        removeButton.interactable = selectedStack.TotalDeckQuantity() > 0;
        addButton.interactable = currDeck.CanAddCard(selectedCard, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
    }

    #endregion

    #region Purchase

    private void RefreshPurchaseButton()
    {
        if (addCardPurchaseParts)
        {
            if (SelectedCardIsPurchasable())
            {
                addCardPurchaseParts.gameObject.SetActive(true);
                // Passes true for the same negative relative quantity that the rarity label shows
                // as unowned.
                addCardPurchaseParts.Setup((selectedStack.RelativeDeckQuantityForSpecificCard(selectedCard.CardID) < 0));
            }
            else
            {
                addCardPurchaseParts.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Purchasable only when owned copies are below the limit, the card is not a Variant, it is not
    /// a starter Named card with dust rarity "C", and the cached offering has a positive DUST
    /// price. Example: owned 1, limit 4, price "200" gives true.
    /// </summary>
    private bool SelectedCardIsPurchasable()
    {
        var maxOffered = CalculateCardPurchaseLimit();
        
        //we can't target purchase variatns yet, since the metas cost have same cost as name cards
        bool isVariant = selectedCard.CardVariant == CardVariant.Variant;
        //since we don't offer commons in store, we don't want to prompt for a purchase option.
        bool isCommon = selectedCard.CardFormat.HasFlag(FormatFlags.STARTER) && selectedCard.CardVariant == CardVariant.Named && selectedCard.Rarity.DustRarityCode == "C";

        int dustValue = 0;
        RainierShopOffering shopOffering;
        if (RainierClientSDK.source.Commerce.Commerce.TryGetCachedShopOffering(selectedCard.CardID, out shopOffering))
        {
            string price;
            // A missing DUST entry leaves price null, and int.TryParse of null fails and sets 0,
            // which blocks the purchase, as a missing cached offering does.
            shopOffering.PriceEntry.TryGetValue(CurrencyType.DUST, out price);
            int.TryParse(price, out dustValue);
        }

        return selectedCard.OwnedQuantity < maxOffered && !isVariant && !isCommon && dustValue > 0;
    }

    #region Purchase Slide out

    /// <summary>
    /// Button action: the popup is rebuilt for the current card before it is shown.
    /// </summary>
    public void PurchaseCardButtonActions()
    {
        if (cardPurchasePopup)
        {
            RefreshPurchasePopup();
            cardPurchasePopup.ShowPurchasePopup();
        }
    }

    #endregion

    #region Purchase Slide out update

    private void RefreshPurchasePopup()
    {
        if (cardPurchasePopup)
        {
            var numberToBuy = CalculateNumberToPurchase();
            var numberToBuyLimit = CalculateCardPurchaseLimit();
            
            // Caps the amount at the limit: a relative quantity of -5 with a limit of 4 offers 4.
            numberToBuy = Math.Min(numberToBuyLimit,numberToBuy);

            cardPurchasePopup.SetPurchaseCard(selectedCard);
            cardPurchasePopup.Setup(numberToBuy, selectedCard.OwnedQuantity, numberToBuyLimit);
        }
    }

    //Based on how many cards in deck vs owned
    private int CalculateNumberToPurchase()
    {
        // A negative relative quantity becomes the count to buy (-3 gives 3); zero or above
        // defaults to 1.
        var ownedToDeckDiff = selectedStack.RelativeDeckQuantityForSpecificCard(selectedCard.CardID);
        int ownedCount = selectedStack.TotalOwnedQuantityForSpecificCard(selectedCard.CardID);

        return ownedToDeckDiff < 0 ? Math.Abs(ownedToDeckDiff) : 1;
    }

    private int CalculateCardPurchaseLimit()
    {
        // -1 means no per-card maximum is given; Prism Star, V-Union, ACE SPEC and Radiant cards
        // then get 1, and other cards get the format's named card maximum. Any other value is
        // returned unchanged.
        var maxOffered = DustManager.GetMaxCountForCard(selectedCard.CardID);
        if (maxOffered == -1)
        {
            if ((selectedCard.IsPrismStar()) ||
                (selectedCard.IsVUnion()) ||
                (selectedCard.IsAceSpec()) ||
                (selectedCard.IsRadiant()))
            {
                maxOffered = 1;
            }
            else
            {
                maxOffered = DeckValidationUtils.GetMaxNamedCardCount(
                    ManagerSingleton<DeckValidationManager>.instance.CurrentFormat);
            }
        }

        return maxOffered;
    }

    #endregion

    #endregion

    #region Update CardCamera Visibility

    public void Update()
    {
        UpdateCardCameraVisibility();
    }
    
    //Turns on CardCamera when overlay is open, turns it off when it is closed.
    private void UpdateCardCameraVisibility()
    {
        if (cardCamera)
        {
            // SetActive is called only when the wanted state differs from the current one, not
            // every frame.
            var showCardCamera = ManagerSingleton<OverlayManager>.instance.currentOverlay == this;
            if (showCardCamera && !cardCamera.gameObject.activeSelf)
            {
                cardCamera.gameObject.SetActive(showCardCamera);
            }
            else if (!showCardCamera && cardCamera.gameObject.activeSelf)
            {
                cardCamera.gameObject.SetActive(showCardCamera);
            }
        }
    }
    #endregion

    /// <summary>
    /// The order maps to adjacentCardProviders slots, so reordering these members would swap the
    /// deck and collection providers.
    /// </summary>
    public enum CardLocation
    {
        DECK,
        COLLECTION
    }
}
