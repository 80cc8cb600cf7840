/*
 * Shows the results of an opened pack. Open looks up each card ID in the card database, spawns a
 * clickable card UI for it and records its data in order, then activates the screen. Clicking a
 * card sets up the shared full-card display with this controller as the adjacency provider, so
 * that display can step to the previous or next card with wraparound. Deactivation despawns every
 * spawned card and empties the UI list.
 */
using System.Collections.Generic;
using Rainier;
using UnityEngine;
using CardDatabase.DataAccess;
using LANNOLIX.Commands;
using LANNOLIX.Localization;


public class OpenCardsResultsController : HUBScreenController, IAdjacentArchetypeCardStackProvider
{
    [Header("Global References")]
    public HUBGroupController nextScreen;
    
    [Header("Local References")]
    [SerializeField]
    private FrontEndCardDisplay cardDisplay;
    public Transform cardHolder;
    private List<CardUI> cards = new List<CardUI>();
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();

    // Enforces overriding the base method to not show the hud when the packs open
    // even if this flow transitions from a different screen state
    protected override bool _showTopHud => false;
    protected override bool _showBottomHud => false;

    public void Open(List<string> cardIds)
    {
        // Only the data list is reset here; the spawned card UIs are released in OnDeactivate.
        cardDataList.Clear();
        
        foreach(var cardId in cardIds)
        {
            var cardRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardId);
            var cardData = new ArchetypeDBCards(cardRow);
            cardDataList.Add(cardData);
            CreateCard(cardId, cardData);
        }

        Activate();
    }

    public void Close()
    {
        nextScreen.Activate();
    }

    public override void OnDeactivate(HUBGroupController prevGroup)
    {
        base.OnDeactivate(prevGroup);

        foreach(var card in cards)
        {
            if(card != null)
            {
                ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(card);
            }
        }

        cards.Clear();
    }
    
    private void CreateCard(string cardId, ArchetypeDBCards data)
    {
        var card = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCardUI();
        card.transform.SetParent(cardHolder, false);
        // Each card's click runs a prepared command that passes that card's data and this
        // controller to the display.
        card.AddClickListener(LANNOLIX.Commands.Command.Obtain(cardDisplay, data, this, (display, dat, adjacentProvider) =>
        {
            display.Setup(dat, adjacentProvider);
        }).Execute);
        card.Init(cardId);
        cards.Add(card);
    }

    public int GetCardIndex(ArchetypeDBCards cards)
    {
        // Matches on base card ID, so copies of the same card resolve to the first one; returns -1
        // when there is no match.
        return cardDataList.FindIndex(entry => entry.BaseCardId() == cards.BaseCardId());
    }

    public KeyValuePair<ArchetypeDBCards,int> GetPreviousCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps backwards: index 0 or any negative index goes to the last entry, so with 5 cards
        // index 0 gives 4.
        if (currentCardIndex <= 0)
        {
            currentCardIndex = cardDataList.Count - 1;
        }
        else
        {
            currentCardIndex -= 1;
        }

        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentCardIndex], currentCardIndex);
    }

    public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps forwards: with 5 cards, index 4 or higher goes back to index 0.
        if (currentCardIndex >= cardDataList.Count - 1)
        {
            currentCardIndex = 0;
        }
        else
        {
            currentCardIndex += 1;
        }

        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentCardIndex], currentCardIndex);
    }
}
