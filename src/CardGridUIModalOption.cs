/*
 * Shows a modal grid of card UI objects, one for each card id. Setup stores the click callback and
 * creates one entry per id. Each entry is a new holder GameObject under contentParent with a
 * spawned CardUI inside it. UpdateShownCards later re-initialises existing entries in place,
 * creates more, or releases the surplus. Entries live in the cards list in display order, and
 * Cleanup releases every one of them. An optional message object is shown only when the id list is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;



public class CardGridUIModalOption : ModalDrawerOption
{
    /// <summary>
    /// Pairs the holder object created under contentParent with the spawned card parented inside
    /// it, so RemoveStack can release both together.
    /// </summary>
    private class CardStack
    {
        public Transform holderTransform;
        public CardUI card;

        public CardStack(Transform holderTransform, CardUI card)
        {
            this.holderTransform = holderTransform;
            this.card = card;
        }
    }

    [SerializeField]private Transform contentParent;
    [SerializeField] private GameObject optionalNoResultsMessage;
    UIDrawer parentDrawer;
    private Coroutine IncrementalMoverSetRoutine;
    /// <summary>
    /// Kept in the same order as the ids last shown; UpdateShownCards relies on entry i matching
    /// cardIds[i].
    /// </summary>
    List<CardStack> cards = new List<CardStack>();

    public class CardGridUISetupData : ModalOptionSetupData
    {
        public IEnumerable<string> cardIds;
        public System.Action<CardUI> onCardClick;

        public CardGridUISetupData(IEnumerable<string> cardIds, System.Action<CardUI> onCardClick = null)
        {
            this.cardIds = cardIds;
            this.onCardClick = onCardClick;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.CardGridUI;
        }
    }

    private System.Action<CardUI> onCardClick;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        if (setupData is CardGridUISetupData uiSetupData)
        {
            // The listeners built in CreateCard read this field when clicked rather than capturing
            // its value, so reassigning it also changes what existing cards call.
            onCardClick = uiSetupData.onCardClick;
            // LoadCards appends without clearing, which is why CardTabsModalOption calls Cleanup
            // before each Setup.
            LoadCards(uiSetupData.cardIds);
            RefreshNoResultsMessage(uiSetupData.cardIds);
        }
    }


    public void UpdateShownCards(IReadOnlyList<string> cardIds)
    {
        // Example: with 5 entries and 3 ids, entries 0 to 2 are re-initialised, the create loop is
        // skipped, entries 3 and 4 are released, and RemoveRange(3, 2) drops them. With 2 entries
        // and 4 ids, entries 0 and 1 are re-initialised, ids 2 and 3 are created, and the later
        // steps do nothing.
        int loopCount = Mathf.Min(cards.Count, cardIds.Count);
        int i = 0;
        for (; i < loopCount; i++)
        {
            CardUI cardToUpdate = cards[i].card;
            // The reused card is marked unloaded before Init with its new id, the same step
            // RemoveStack takes before despawning.
            cardToUpdate.MarkUnloaded();
            cardToUpdate.Init(cardIds[i]);
        }

        // Runs only when ids outnumber entries; CreateCard appends, so the new entry's index keeps
        // matching i.
        for (; i < cardIds.Count; i++)
        {
            CreateCard(cardIds[i]);
        }

        // Runs only when entries outnumber ids; objects are released here, but list removal waits
        // until after the loop so the indices stay valid.
        for (; i < cards.Count; i++)
        {
            RemoveStack(cards[i]);
        }

        int numCardsToDelete = cards.Count - cardIds.Count;
        if (numCardsToDelete > 0)
        {
            cards.RemoveRange(cardIds.Count, numCardsToDelete);
        }

        RefreshNoResultsMessage(cardIds);
    }

    private void RefreshNoResultsMessage(IEnumerable<string> cardIds)
    {
        if (optionalNoResultsMessage)
        {
            // Any() enumerates cardIds again; the message is active only when there are no ids.
            optionalNoResultsMessage.SetActive(!cardIds.Any());
        }
    }

    public void LoadCards(IEnumerable<string> cardIds)
    {
        foreach (string cardId in cardIds)
        {
            CreateCard(cardId);
        }
    }

    public void RemoveCards()
    {
        foreach (var stack in cards)
        {
            RemoveStack(stack);
        }

        // Cleared after the loop, because removing items inside the foreach would invalidate its
        // enumerator.
        cards.Clear();
    }

    private static void RemoveStack(CardStack stack)
    {
        // The card goes back through the spawner's DespawnCard, while the holder that CreateCard
        // built is destroyed outright.
        stack.card.MarkUnloaded();
        ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(stack.card);
        Destroy(stack.holderTransform.gameObject);
    }


    private void CreateCard(string cardId)
    {
        // The holder is named after the id and gets a RectTransform so it can take part in UI
        // layout under contentParent.
        var holder = new GameObject("Card_" + cardId);
        holder.transform.SetParent(contentParent, false);
        holder.AddComponent<RectTransform>();

        var card = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCardUI();
        card.Init(cardId);
        card.transform.SetParent(holder.transform, false);
        card.transform.localPosition = Vector3.zero;
        card.transform.localRotation = Quaternion.identity;
        card.transform.localScale = Vector3.one;
        // A new ButtonClickedEvent replaces the button's onClick entirely, dropping any listeners
        // the spawned card still carried.
        var buttonClick = new Button.ButtonClickedEvent();
        // The lambda captures this card; when onCardClick is null, a click does nothing.
        buttonClick.AddListener(() => { this.onCardClick?.Invoke(card); });
        var cardClick = card.GetComponent<Button>();
        cardClick.onClick = buttonClick;
        RefreshableListenerUtility.RefreshAttachedListeners(cardClick.gameObject);

        RectTransform cardRT = card.GetComponent<RectTransform>();
        // Anchors stretched from 0 to 1, with zero position and sizeDelta, make the card fill its
        // holder exactly.
        cardRT.pivot = new Vector2(0.5f, 0.5f);
        cardRT.anchorMin = new Vector2(0f, 0f);
        cardRT.anchorMax = new Vector2(1f, 1f);
        cardRT.anchoredPosition = new Vector2(0f, 0f);
        cardRT.sizeDelta = new Vector2(0f, 0f);

        CardStack stack = new CardStack(holder.transform, card);
        cards.Add(stack);
    }

    public override void Cleanup()
    {
        RemoveCards();
    }

    /// <summary>
    /// Used mostly to allow external control over refreshing the shown cards
    /// </summary>
    public IEnumerable<CardUI> GetShownUiCards()
    {
        // Select is lazy, so enumerating later reflects the cards list as it is at that moment.
        return this.cards.Select(c => c.card);
    }
}
