/*
 * Shows one card stack as a clickable stub with a thumbnail, a quantity label and invalid-state
 * markers. SetupStub stores the stack, click action and display mode and rewires the button. It
 * then takes the stack's preferred display card, fills in a fallback text, loads the thumbnail
 * bundle only when the card ID has changed, and refreshes the count and markers. The fallback text
 * is hidden during loading and shown again only if the load reports an error. RefreshCardCount can
 * be called later to redraw the count and markers from the same stack.
 */
using System;
using System.Collections;
using System.Text;
using CardDatabase.DataAccess;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LANNOLIX.Localization;

public class CardStubParts : MonoBehaviour
{
    /// <summary>
    /// Chooses what the label counts: the deck total, the deck-relative quantity clamped at zero,
    /// or the owned count of the preferred card.
    /// </summary>
    public enum QuantityDisplayMode
    {
        DECK,
        DECK_COLLECTION,
        CARD_COLLECTION
    }

    [SerializeField] private TextMeshProUGUI tempCardText = null;
    [SerializeField] private LocText cardQuantityText = null;
    [SerializeField] private GameObject cardCountObject = null;
    [SerializeField] private GameObject cardNameTextObject = null;
    [SerializeField] private Button cardButton = null;
    [SerializeField] private CardUIGraphicLoader graphicLoader = null;
    [SerializeField] private CardStubInvalidStateParts invalidState = null;
    [SerializeField] private CardEditorDrag dragHandler = null;

    [SerializeField] protected ArchetypeDBCards dbCards = default;
    [SerializeField] protected RawImage cardImage = null;
    [SerializeField] private string currentCardName = "";

    /// <summary>
    /// ID of the card whose thumbnail is loaded; LoadPreferredCardIfDifferent compares against it
    /// so the same card is not reloaded.
    /// </summary>
    public string cardId { get; private set; } = "";
    private QuantityDisplayMode quantityDisplayMode = QuantityDisplayMode.DECK;
    private UnityAction clickAction = null;

    public Button CardButton 
    {
        get { return cardButton; }
    }

    public CardEditorDrag DragHandler 
    {
        get { return dragHandler; }
    }
    

    public virtual void SetupStub(ArchetypeDBCards archetypeCards, UnityAction clickAction,
        QuantityDisplayMode quantityDisplay = QuantityDisplayMode.DECK) 
    {
        this.clickAction = clickAction;
        quantityDisplayMode = quantityDisplay;
        dbCards = archetypeCards;
        if (cardButton) 
        {
            // Clearing first means a repeat SetupStub replaces the click handler instead of adding
            // a second one.
            cardButton.onClick.RemoveAllListeners();
            cardButton.onClick.AddListener(clickAction);
            RefreshableListenerUtility.RefreshAttachedListeners(cardButton.gameObject);
        }
        if (graphicLoader) 
        {
            // The instance ID gives each loader its own bundle key.
            graphicLoader.bundleKey = graphicLoader.GetInstanceID().ToString();
        }

        UpdateCardWithPreferredCard();
    }

    /// <summary>
    /// Shared by all stubs and cleared before each use.
    /// </summary>
    private static StringBuilder cardTextBuilder = new StringBuilder();

    private void UpdateCardWithPreferredCard() 
    {
        CardDataRow preferredDisplayCard = dbCards.GetPreferredDisplayCard();

        if (tempCardText != null) 
        {
            if (tempCardText.enabled) 
            {
                tempCardText.enabled = false;
            }

            cardTextBuilder.Clear();
            // The fallback text is the card name, a blank line, then the set ID and card number.
            cardTextBuilder.Append(preferredDisplayCard.LocalizedCardName).AppendLine().AppendLine()
                .Append(string.Format("{0} {1}", preferredDisplayCard.CardSetID, preferredDisplayCard.CardNumber));
            tempCardText.text = cardTextBuilder.ToString();
        }

        LoadPreferredCardIfDifferent(preferredDisplayCard);
        RefreshCardCount();
    }

    private void LoadPreferredCardIfDifferent(CardDataRow preferredDisplayCard) 
    {
        // The IDs are matched ignoring case, so a repeat setup for the same card keeps the loaded
        // thumbnail.
        if (string.Compare(cardId, preferredDisplayCard.CardID, StringComparison.OrdinalIgnoreCase) != 0) 
        {
            cardId = preferredDisplayCard.CardID;
            currentCardName = preferredDisplayCard.LocalizedCardName;

            HideUnloadedCardInfo("");
            // Unloads the previous card's bundle before the new load starts. The success callback
            // then hides the fallback text, and the error callback shows it.
            Unload();

            graphicLoader.StartLoad(preferredDisplayCard.GetThumbnailAssetBundleName(),
                HideUnloadedCardInfo, AssetLoadError);
        }
    }

    public void SetupDrag(bool dragEnabled, ArchetypeDBCards dbCards, Transform dragCanvas = null,
        CardDropTarget cardDropTarget = null,
        CardEditorDrag.CardDropAction cardDropAction = CardEditorDrag.CardDropAction.Add, HUBEditDeckController deckController = null) 
    {
        if (dragHandler != null) 
        {
            dragHandler.SetupClonedDrag(dragEnabled, dbCards, dragCanvas, cardDropTarget, cardDropAction);
            dragHandler.DeckController = deckController;
        }
    }

    public void RefreshCardCount() 
    {
        // Unity's overloaded bool check is false once this component has been destroyed, so a late
        // call does nothing.
        if (!this)
        {
            return;
        }

        SetCountOrInfinityIfLimitHit(cardQuantityText, GetQuantityForDisplayMode(quantityDisplayMode));
        UpdateCardValidUIElements(dbCards);
    }

    
    public void UpdateCardValidUIElements(ArchetypeDBCards cardStack)
    {
        if (invalidState)
        {
            // An empty stack shows the invalid overlay without the icon.
            if (!cardStack.HasCards)
            {
                invalidState.SetCardInvalid(false, true); // just show invalid
            }
            else
            {
                bool isUnowned = false;

                foreach (var cardDataRow in cardStack.Cards)
                {
                    var ownedForCard = cardStack.TotalOwnedQuantityForSpecificCard(cardDataRow.CardID);
                    var totalDeckForCard = cardStack.TotalDeckQuantityForSpecificCard(cardDataRow.CardID);

                    // One short card is enough; for example, 1 owned against 2 in the deck marks
                    // the stack unowned and shows both the icon and the overlay.
                    if (ownedForCard < totalDeckForCard)
                    {
                        isUnowned = true;
                        break;
                    }
                }

                if (isUnowned)
                {
                    invalidState.SetCardInvalid(true, true);
                }
                else 
                {
                    invalidState.SetCardValidAndOwned();
                }
            }
        }
    }

    private int GetQuantityForDisplayMode(QuantityDisplayMode displayMode) 
    {
        switch (displayMode) 
        {
            case QuantityDisplayMode.DECK:
                return dbCards.TotalDeckQuantity();
            case QuantityDisplayMode.DECK_COLLECTION:
                // A negative relative quantity is shown as 0.
                return Math.Max(0, dbCards.RelativeDeckQuantity());
            case QuantityDisplayMode.CARD_COLLECTION:
                return dbCards.GetPreferredDisplayCard().OwnedQuantity;
            default:
                return 0;
        }
    }
    public static void SetCountOrInfinityIfLimitHit(LocText targetLocText, int itemCount) 
    {
        // Counts of 59 or more show the infinity sprite. For example, 58 is formatted with the
        // label's own startResourceId, while 59 shows infinity.
        int deckEditorMaxCardsPerType = 59;

        if (targetLocText) 
        {
            if (itemCount >= deckEditorMaxCardsPerType)
            {
                targetLocText.SetTextDirect(RichTextReplacementHelper.GetRichTextSprite("infinity"));
            }
            else
            {
                targetLocText.SetTextByIDFormat(targetLocText.startResourceId, itemCount);
            }
        }
    }

    public void SetInvalid() 
    {
        if (invalidState) 
        {
            invalidState.SetCardInvalid(true, true);
        }
    }

    public void ShowUnloadedCardInfo() 
    {
        if (this && tempCardText && !tempCardText.enabled) 
        {
            tempCardText.enabled = true;
        }
    }

    /// <summary>
    /// Returns an IEnumerator so it can serve as the loader's completion callback; the work is done
    /// before the single yield break.
    /// </summary>
    public IEnumerator HideUnloadedCardInfo(string bundleName) 
    {
        if (this && tempCardText && tempCardText.enabled) 
        {
            tempCardText.enabled = false;
        }
        yield break;
    }

    public void AssetLoadError(string err) 
    {
        ShowUnloadedCardInfo();
    }

    public void Unload() 
    {
        graphicLoader.UnloadBundle();
    }

    public void HideCount(bool isHidden) 
    {
        if (cardCountObject) 
        {
            cardCountObject.SetActive(!isHidden);
        }
    }

    /// <summary>
    /// Hides or shows the image, the count and the name together; the button is left as it is.
    /// </summary>
    public void SetHidden(bool hidden)
    {
        if (cardImage)
        {
            cardImage.enabled = !hidden;
        }

        HideCount(hidden);

        if (cardNameTextObject)
        {
            cardNameTextObject.SetActive(!hidden);
        }
    }

    /// <summary>
    /// Sometimes we need to force click the button logic without the clicking,
    /// like when setting the drag-n-drop deck editor.
    /// </summary>
    public void ForceClick() 
    {
        // Does nothing until SetupStub has stored an action.
        if (clickAction != null)
        {
            clickAction();
        }
    }
}
