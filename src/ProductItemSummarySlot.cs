/*
 * Shows one item type in a product summary, adding up the amounts of items that share a serviceId
 * into one count. Initialize claims an empty slot, adds to a matching one, or returns false so the
 * caller can try another slot; Reset empties the slot. Clicking opens a deck, card or booster-odds
 * overlay. The shared cardDataList lets the big card overlay page to neighbouring cards.
 */
using System.Collections.Generic;
using LANNOLIX.Localization;
using SharedLogicUtils;
using SharedLogicUtils.DataActions;
using CardDatabase.DataAccess;
using UnityEngine;
using UnityEngine.UI;
using DataTypes = SharedLogicUtils.source.DataTypes;

public class ProductItemSummarySlot : MonoBehaviour, IAdjacentArchetypeCardStackProvider
{
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();
    public ItemGraphicsLoader graphicsLoader;
    public LocText countText;
    public Image boosterOddsImage;
    DataTypes.ItemData currentItem;
    int numberOfItems;
    DataTypes.DeckRecipe deckData;

    public bool Initialize(DataTypes.ItemData itemData, List<ArchetypeDBCards> cardDataList)
    {
        this.cardDataList = cardDataList;
        // Cleared on every Initialize, so SetDeckData must be called after it.
        deckData.cards = null;
        // An empty clientId marks an unclaimed slot; Reset restores this state.
        if (string.IsNullOrEmpty(currentItem.clientId))
        {
            currentItem = itemData;
            graphicsLoader.Load(itemData);
            boosterOddsImage.gameObject.SetActive(itemData.itemType == DataTypes.ItemData.ItemType.Booster);
            // Amount 0 counts as 1. Example: amounts 0 then 3 with the same serviceId show 4.
            numberOfItems = currentItem.amount == 0 ? 1 : currentItem.amount;
            UpdateCount();
        }
        else if (itemData.serviceId == currentItem.serviceId)
        {
            numberOfItems += itemData.amount == 0 ? 1 : itemData.amount;
            UpdateCount();
        } else
        {
            return false;
        }

        return true;
    }

    public void Reset()
    {
        currentItem = default(DataTypes.ItemData);
    }

    public void SetDeckData(DataTypes.DeckRecipe data)
    {
        deckData = data;
    }

    void UpdateCount()
    {
        countText.SetTextByIDFormat(countText.startResourceId, numberOfItems);
    }

    public void OnClickProduct()
    {
        // Deck data takes priority over the item type.
        if (deckData.cards != null && deckData.cards.Count > 0)
        {
            ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.deckGalleryOverlay.ActivateDeck(deckData);
            return;
        }

        switch (currentItem.itemType)
        {
            case DataTypes.ItemData.ItemType.Card:
                CardDataRow cardDatabase = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(currentItem.clientId);
                if (cardDatabase != null)
                {
                    var cardData = new ArchetypeDBCards(cardDatabase);
                    // Registers this slot as the provider, so the overlay's previous and next
                    // buttons use the methods below.
                    ManagerSingleton<OverlayManager>.instance.bigCardOverlay.SetAdjacentProvider(this);
                    ManagerSingleton<OverlayManager>.instance.bigCardOverlay.Setup(cardData);
                }
                break;

            case DataTypes.ItemData.ItemType.Booster:
                ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.boosterDropRatesOverlay.Activate(currentItem.clientId);
                break;
            default:
                break;
        }
    }

    public int GetCardIndex(ArchetypeDBCards cards)
    {
        // Matches by base card id; FindIndex returns -1 when none matches.
        return cardDataList.FindIndex(entry => entry.BaseCardId() == cards.BaseCardId());
    }

    public KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentStack, int currentStackIndex)
    {
        // At the first card it returns the default card and the same index, signalling there is no
        // previous card.
        if (currentStackIndex <= 0) { return new KeyValuePair<ArchetypeDBCards, int>(default(ArchetypeDBCards), currentStackIndex); }
        currentStackIndex--;
        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentStackIndex], currentStackIndex);
    }

    public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentStack, int currentStackIndex)
    {
        // At the last card it returns the default card and the same index, signalling there is no
        // next card.
        if (currentStackIndex >= cardDataList.Count - 1) { return new KeyValuePair<ArchetypeDBCards, int>(default(ArchetypeDBCards), currentStackIndex); }
        currentStackIndex++;
        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentStackIndex], currentStackIndex);
    }
}
