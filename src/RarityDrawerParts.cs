/*
 * Fills a drawer with one clickable thumbnail per card of an archetype stack, sorted by rarity,
 * showing each card's deck and owned quantities. Instances are pooled: CreateAndSetupRarityOptions
 * grows the list to the stack size, configures the first numActiveInstances entries and
 * deactivates the rest, and later calls reuse them. UpdateRarityListQuantities only refreshes
 * counts on the active entries, so it needs a prior setup call. Clicking a thumbnail passes its
 * card to the caller's callback and hides the drawer.
 */
using System.Collections.Generic;
using System.Linq;
using CardDatabase.DataAccess;
using LANNOLIX.Commands;
using _Rainier.Scripts.Decorators;
using UnityEngine;
using UnityEngine.Serialization;

public class RarityDrawerParts : MonoBehaviour
{
    [Header("Required Local References")]
    [SerializeField] AnimatedSetActive rarityDrawerAnim;
    [SerializeField] Transform contentParent;

    [Header("Required Asset References")]
    [SerializeField] ClickableCardStack cardRarityPrefab;

    /// <summary>
    /// How many pooled instances, counted from the start of the list, currently show a card; the
    /// rest are hidden.
    /// </summary>
    private int numActiveInstances = 0;
    readonly List<ClickableCardStack> cardRarityInstances = new List<ClickableCardStack>();
    ArchetypeDBCards archetypeCards;
    
    /// <summary>
    /// A new list of the active instances; e.g. with 5 pooled and 3 active it holds the first 3.
    /// </summary>
    public List<ClickableCardStack> ActiveCards => cardRarityInstances.GetRange(0, numActiveInstances);

    public void CreateAndSetupRarityOptions(ArchetypeDBCards archetypeStack, System.Action<CardDataRow> onCardClicked)
    {
        archetypeCards = archetypeStack;
        archetypeCards.SetSortOrder(ArchetypeDBCards.ArchetypeSortOrder.RARITY);
        InstantiateEachCard();
        SetupEachCard(onCardClicked);
    }

    private void InstantiateEachCard()
    {
        // The pool only grows: a stack of 5 after one of 3 adds 2 instances, while a stack of 2
        // afterwards creates none and leaves the extras to be hidden.
        numActiveInstances = archetypeCards.Cards.Count();
        while (cardRarityInstances.Count < numActiveInstances)
        {
            cardRarityInstances.Add(Instantiate(cardRarityPrefab, contentParent));
        }
    }

    private void SetupEachCard(System.Action<CardDataRow> onCardClicked)
    {
        var curIdx = SetupVisibleRarityInstances(onCardClicked);
       
        HideUnusedRarityInstances(curIdx);
    }

    private int SetupVisibleRarityInstances(System.Action<CardDataRow> onCardClicked)
    {
        var cardIdx = 0;
        for (; cardIdx < numActiveInstances; cardIdx++)
        {
            var curCardInStack = archetypeCards.Cards.ElementAt(cardIdx);
            var cardRarityInstance = cardRarityInstances[cardIdx];
            SetupCardRarityInstance(curCardInStack, cardRarityInstance, onCardClicked);
        }

        // Ends equal to numActiveInstances, which is the first slot to hide.
        return cardIdx;
    }

    private void HideUnusedRarityInstances(int curRarityIdx)
    {
        //remove extra rarity options
        for (; curRarityIdx < cardRarityInstances.Count; curRarityIdx++)
        {
            cardRarityInstances[curRarityIdx].gameObject.SetActive(false);
        }
    }

    private void SetupCardRarityInstance(CardDataRow curCardInStack, ClickableCardStack cardRarityInstance, System.Action<CardDataRow> onCardClicked)
    {
        var deckQuantity = archetypeCards.DeckQuantityForCard(curCardInStack);
        // Reactivates instances that an earlier, smaller stack had hidden.
        if (!cardRarityInstance.gameObject.activeSelf)
        {
            cardRarityInstance.gameObject.SetActive(true);
        }

        cardRarityInstance.Setup(curCardInStack, curCardInStack.GetThumbnailAssetBundleName(), isThumbnail: true);
        // Bottom shows how many the player owns, top how many are in the deck.
        cardRarityInstance.SetBottomQuantity(curCardInStack.OwnedQuantity);
        cardRarityInstance.SetTopQuantity(deckQuantity);
        cardRarityInstance.UpdateCardState(deckQuantity, archetypeCards.TotalOwnedQuantityForSpecificCard(curCardInStack.CardID));
        // The click command gets the drawer, card and callback as arguments; it invokes the
        // callback, if any, before hiding the drawer.
        cardRarityInstance.SetClickBehavior(Command.Obtain(this, curCardInStack, onCardClicked,
            (RarityDrawerParts drawer, CardDataRow card, System.Action<CardDataRow> clickAction) =>
            {
                clickAction?.Invoke(card);
                drawer.HideRarityDrawer();
            }).Execute);
        cardRarityInstance.RefreshAttachedClickListeners();
    }

    /// <summary>
    /// Updates cards in the rarity drawer list. This should be called after making a deck change in the builder
    /// </summary>
    public void UpdateRarityListQuantities()
    {
        var cards = ActiveCards;
        foreach (var curCardInSet in cards)
        {
            var deckQuantity = archetypeCards.DeckQuantityForCard(curCardInSet.StoredCard);
            curCardInSet.SetTopQuantity(deckQuantity);
            curCardInSet.SetBottomQuantity(curCardInSet.StoredCard.OwnedQuantity);
            curCardInSet.UpdateCardState(deckQuantity,
                archetypeCards.TotalOwnedQuantityForSpecificCard(curCardInSet.StoredCard.CardID));
        }
    }

    public void ShowRarityDrawer()
    {
        if (rarityDrawerAnim)
        {
            rarityDrawerAnim.Show();
        }
    }

    public void HideRarityDrawer()
    {
        if (rarityDrawerAnim)
        {
            rarityDrawerAnim.Hide();
        }
    }
}
