/*
 * Previews a deck as a grid of card stubs and acts as the neighbour provider for a big-card view.
 * BeginPreview fills one stub per deck stack in order and records the stacks in cardDataList, so
 * list indices match stub positions. Clicking a stub opens that stack in selectedCardDisplay, with
 * this grid supplying previous and next cards that wrap at both ends. The preview can also hand
 * its working deck to the deck editor.
 */
using SharedLogicUtils.source.Archetypes2;
using TMPro;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SharedLogicUtils.source.Needs;
using SharedLogicUtils.source.DataTypes;
using RainierClientSDK.source.Needs;
using AltUnityTesterInternal;
using RainierClientSDK.source.Analytics;
using AltUnityTester.AltUnityDriver.Commands;

public class DeckPreviewGrid : MonoBehaviour, IAdjacentArchetypeCardStackProvider
{
    [SerializeField] private Transform gridParent;
    [SerializeField] private AnimatedSetActive activeSetter;
    [SerializeField] private TextMeshProUGUI deckNameDisplay;
    private CardStubParts[] childCards;
    /// <summary>
    /// Child stubs are looked up on first access and cached.
    /// </summary>
    public CardStubParts[] ChildCards { get { return childCards ?? (childCards = GetComponentsInChildren<CardStubParts>()); } }
    [SerializeField] private FrontEndCardDisplay selectedCardDisplay;
    [SerializeField] private HUBEditDeckController deckEditor;
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();
    private DataRowDeck currentDisplayedDeck;

    public void BeginPreview(DataRowDeck deckData)
    {
        cardDataList.Clear();
        CardStubParts[] stubs = ChildCards;
        currentDisplayedDeck = deckData;
        deckNameDisplay.text = deckData.WorkingDeck.deckName;
        int i = 0;
        foreach (ArchetypeDBCards stack in deckData.DeckStacks)
        {
            stubs[i].gameObject.SetActive(true);
            // The lambda receives the grid as self and captures this iteration's stack, so each
            // stub opens its own card.
            ICommand cmd = Command.Obtain(this, (DeckPreviewGrid self) => self.OpenDeckPreviewBigCard(stack));
            stubs[i].SetupStub(stack, cmd.Execute, CardStubParts.QuantityDisplayMode.DECK);
            cardDataList.Add(stack);
            i++;
        }

        // childCards is non-null here because ChildCards was read above; stubs past the deck's
        // stacks are hidden.
        for (; i < childCards.Length; i++)
        {
            stubs[i].gameObject.SetActive(false);
        }

        activeSetter.Show();
    }
    
    public void ClosePreview()
    {
        activeSetter.Hide();
    }
    void OpenDeckPreviewBigCard(ArchetypeDBCards cardStack)
    {
        selectedCardDisplay.Setup(cardStack, this);
    }
    
    /// <summary>
    /// Requires an earlier BeginPreview, which sets currentDisplayedDeck.
    /// </summary>
    public void OpenDeckEditorForDeck()
    {
        ClosePreview();
        deckEditor.SetupForDeck(currentDisplayedDeck.WorkingDeck);
    }

    public int GetCardIndex(ArchetypeDBCards cards)
    {
        // Matches by archetypeId and returns -1 when the stack is not in the preview.
        return cardDataList.FindIndex(c => c.archetypeId == cards.archetypeId);
    }
    
    public KeyValuePair<ArchetypeDBCards, int> GetPreviousCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps to the last card: with 5 cards, index 0 goes to 4.
        if (currentCardIndex == 0)
        {
            currentCardIndex = cardDataList.Count - 1;
        }
        else
        {
            currentCardIndex--;
        }

        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentCardIndex], currentCardIndex);
    }
    
    public KeyValuePair<ArchetypeDBCards, int> GetNextCard(ArchetypeDBCards currentCard, int currentCardIndex)
    {
        // Wraps to the first card: with 5 cards, index 4 goes to 0.
        if (currentCardIndex >= cardDataList.Count - 1)
        {
            currentCardIndex = 0;
        }
        else
        {
            currentCardIndex++;
        }

        return new KeyValuePair<ArchetypeDBCards, int>(cardDataList[currentCardIndex], currentCardIndex);
    }
}
