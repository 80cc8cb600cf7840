/*
 * Sets up only the opponent for an offline tutorial match. The name is localized and the outfit is
 * copied from the local player. The deck is either built from inspector fields and the card list,
 * or found by its localized name in the main menu's current deck list. The result goes to
 * SetOpponentCustomization before the state advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using UnityEngine;
using SharedSDKUtils;
using LANNOLIX.Localization;
using IEnumerator = System.Collections.IEnumerator;

public class FTUEOpponentCustomization : RainierStateMachineBehaviour
{
    /// <summary>
    /// This card ID and count pair is filled only through serialization; it has no constructor.
    /// </summary>
    [Serializable]
    public class CardCount
    {
        public string cardID;
        public int count = 1;
    }

    [SerializeField]
    private string opponentName;

    [SerializeField]
    private bool useCustomDeck;
    
    [SerializeField]
    [DrawIf("useCustomDeck", false, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private string deckLocID;

    [SerializeField]
    [DrawIf("useCustomDeck", true, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private string deckName;

    [SerializeField]
    [DrawIf("useCustomDeck", true, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private string deckBox;
    
    [SerializeField]
    [DrawIf("useCustomDeck", true, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private string coin;

    [SerializeField]
    [DrawIf("useCustomDeck", true, DrawIfAttribute.GUIType.ReadOnly, DrawIfAttribute.DisablingType.ReadOnly)]
    private string sleeve;

    [SerializeField]
    private List<CardCount> cards;

    protected override void EnterState()
    {
        // Set Customization
        PlayerSettings player1 = new PlayerSettings();
        // The localized string for "ftue_professor" is used as the name, and this local variable
        // hides the serialized field of the same name.
        string opponentName = LocalizationManager.Instance.GetString("ftue_professor");
        player1.name = opponentName;
        player1.gameMode = GameMode.SINGLETHREAD;
        player1.gameplayType = GameplayType.Playground;
        player1.matchMode = MatchMode.Offline;
        player1.outfit = InventoryService.currentOutfit;
        
        // Set Opponent Deck
        if (useCustomDeck)
        {
            DeckInfo deck = new DeckInfo();
            deck.coin = coin;
            deck.deckName = deckName;
            deck.deckBox = deckBox;
            deck.sleeve = sleeve;
            Dictionary<string, int> cardAndCount = new Dictionary<string, int>();
            foreach (CardCount cardCount in cards)
            {
                // Dictionary.Add throws on a repeated card ID, which stops the method before the
                // customization is sent.
                cardAndCount.Add(cardCount.cardID, cardCount.count);
            }
            deck.cards = cardAndCount;
            // A new GUID is generated on every entry, as in the other customization states.
            deck.id = System.Guid.NewGuid().ToString();
            
            player1.deckInfo = deck;
        }
        else
        {
            DeckInfo[] decks = ManagerSingleton<RainierManager>.instance._mainMenuController.deckSelectController.CurrDeckList;
            string locString = LocalizationManager.Instance.GetString(deckLocID);
            // First throws when no deck's name matches the localized string, ignoring case, so the
            // opponent is not set and the state does not advance.
            DeckInfo deckInfo = decks.First(deck => deck.deckName.Equals(locString, StringComparison.OrdinalIgnoreCase));
            player1.deckInfo = deckInfo;
        }

        OfflineAdapter.SetOpponentCustomization(player1);

        NextState();
    }
}
