/*
 * Builds full customizations for an offline tutorial match each time the state is entered: the
 * match-rule flags, both players' settings and decks, and the prize count. Deck names are
 * localized from the loc IDs, and each loc ID is also stored as the deck definition ID. Decks are
 * marked valid and filled from the serialized card-count lists. The player customization is sent
 * first, then the opponent's, then the prize count, and the state advances at once.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using LANNOLIX.Anywhere.Api;
using UnityEngine;
using SharedSDKUtils;
using LANNOLIX.Localization;

public class FTUEMatchCustomization : RainierStateMachineBehaviour
{
    /// <summary>
    /// A serializable card ID and count pair; the lists of these fill each deck's card dictionary.
    /// </summary>
    [Serializable]
    public class CardCount
    {
        public string cardID;
        /// <summary>
        /// The default of 1 applies only to instances created without the constructor, which always
        /// overwrites it.
        /// </summary>
        public int count = 1;

        public CardCount(string id, int amount)
        {
            cardID = id;
            count = amount;
        }
    }

    [Header("Player Customizations")]
    [SerializeField]
    private string playerDeckLocID;

    [SerializeField]
    private string playerDeckBox;
    
    [SerializeField]
    private string playerCoin;

    [SerializeField]
    private string playerSleeve;

    [SerializeField]
    private List<CardCount> playerCards = new List<CardCount>();

    [Header("Opponent Customizations")]
    [SerializeField]
    private string opponentDeckLocID;

    [SerializeField]
    private string opponentDeckBox;
    
    [SerializeField]
    private string opponentCoin;

    [SerializeField]
    private string opponentSleeve;

    [SerializeField]
    private List<CardCount> opponentCards = new List<CardCount>();
    
    [Header("Match Rules")]
    [SerializeField]
    private bool useAutoSelect = true;
    
    /// <summary>
    /// Sent to OfflineAdapter after both customizations are set.
    /// </summary>
    [SerializeField]
    private int prizeCount = 6;
    
    [SerializeField]
    private bool useMatchTimer;
    
    [SerializeField]
    private bool useOperationTimer;

    protected override void EnterState()
    {
        // These flags are also copied into both PlayerSettings, so the service and the players
        // agree.
        MatchService.useAutoSelect = useAutoSelect;
        MatchService.useOperationTimer = useOperationTimer;
        MatchService.useMatchTimer = useMatchTimer;
        
        // Set Customization
        PlayerSettings player1 = new PlayerSettings();
        // Only the local player uses the profile name; the opponent's name comes from
        // localization.
        player1.name = NetworkProfile.GetPlayerName();
        player1.outfit = InventoryService.currentOutfit;
        player1.gameMode = GameMode.SINGLETHREAD;
        player1.gameplayType = GameplayType.Playground;
        player1.matchMode = MatchMode.Offline;
        
        // Set Player Deck
        DeckInfo player1Deck = new DeckInfo()
        {
            coin = playerCoin,
            deckName = LocalizationManager.Instance.GetString(playerDeckLocID),
            deckBox = playerDeckBox,
            sleeve = playerSleeve,
            id = System.Guid.NewGuid().ToString(),
            deckDefinitionID = playerDeckLocID,
            valid = true,
            cards = new Dictionary<string, int>()
        };
        // Dictionary.Add throws on a repeated card ID, so a duplicate in the list stops the method
        // before any customization is sent.
        foreach (CardCount cardAmount in playerCards)
        {
            player1Deck.cards.Add(cardAmount.cardID, cardAmount.count);
        }

        player1.deckInfo = player1Deck;
        player1.useAutoSelect = useAutoSelect;
        player1.useMatchTimer = useMatchTimer;
        player1.useOperationTimer = useOperationTimer;

        OfflineAdapter.SetPlayerCustomization(player1);
        
        // Set Opponent
        PlayerSettings player2 = new PlayerSettings();
        // The opponent's name always comes from the fixed key "ftue_professor" and does not depend
        // on opponentDeckLocID.
        string opponentName = LocalizationManager.Instance.GetString("ftue_professor");
        player2.name = opponentName;
        // The opponent is given the local player's current outfit.
        player2.outfit = InventoryService.currentOutfit;
        player2.gameMode = GameMode.SINGLETHREAD;
        player2.gameplayType = GameplayType.Playground;
        player2.matchMode = MatchMode.Offline;

        DeckInfo player2Deck = new DeckInfo()
        {
            coin = opponentCoin,
            deckName = LocalizationManager.Instance.GetString(opponentDeckLocID),
            deckBox = opponentDeckBox,
            sleeve = opponentSleeve,
            id = System.Guid.NewGuid().ToString(),
            deckDefinitionID = opponentDeckLocID,
            valid = true,
            cards = new Dictionary<string, int>()
        };
        foreach (CardCount cardAmount in opponentCards)
        {
            // A repeated card ID here throws after the player customization has already been sent
            // but before the opponent customization is.
            player2Deck.cards.Add(cardAmount.cardID, cardAmount.count);
        }

        player2.deckInfo = player2Deck;
        player2.useAutoSelect = useAutoSelect;
        player2.useMatchTimer = useMatchTimer;
        player2.useOperationTimer = useOperationTimer;

        OfflineAdapter.SetOpponentCustomization(player2);
        OfflineAdapter.SetPrizeCount(prizeCount);

        NextState();
    }
}
