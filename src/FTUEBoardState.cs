/*
 * Sets up an offline tutorial match from inspector values each time the state is entered. It
 * copies the three match-rule flags onto MatchService, loads the board from the serialized JSON
 * together with who goes first, then builds one PlayerSettings for the local player and one for
 * the opponent and passes them to OfflineAdapter in that order. Both players get the same rule
 * flags and the local player's current outfit, and both play single-thread, Playground, offline.
 * The state advances at once, with nothing to wait for.
 */
using MatchLogic;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using SharedSDKUtils;
using LANNOLIX.Anywhere.Api;
using LANNOLIX.Localization;
using UnityEngine;

public class FTUEBoardState : RainierStateMachineBehaviour
{
    [SerializeField]
    private string playerDeckName;
 
    [SerializeField]
    private string playerDeckBox;
    
    [SerializeField]
    private string playerCoin;

    [SerializeField]
    private string playerSleeve;

    [SerializeField]
    private string opponentDeckName;

    [SerializeField]
    private string opponentDeckBox;
    
    [SerializeField]
    private string opponentCoin;

    [SerializeField]
    private string opponentSleeve;

    /// <summary>
    /// Passed with the JSON to SetBoardState to choose which side takes the first turn.
    /// </summary>
    [SerializeField]
    private bool goFirst = true;

    [SerializeField]
    private bool useAutoSelect = true;
    
    [SerializeField]
    private bool useMatchTimer;
    
    [SerializeField]
    private bool useOperationTimer;
    
    /// <summary>
    /// Handed unchanged to OfflineAdapter.SetBoardState; this class does not parse it.
    /// </summary>
    [SerializeField]
    private string boardStateJson;

    protected override void EnterState()
    {
        // The same three flags are written again into each PlayerSettings below, so MatchService
        // and both players hold matching values.
        MatchService.useAutoSelect = useAutoSelect;
        MatchService.useOperationTimer = useOperationTimer;
        MatchService.useMatchTimer = useMatchTimer;
        
        // Set Board State First
        OfflineAdapter.SetBoardState(boardStateJson, goFirst);

        // Then Set Player Customization
        PlayerSettings player1 = new PlayerSettings();
        // Each entry builds a new deck with a freshly generated GUID, so the id differs from one
        // run to the next.
        DeckInfo player1Deck = new DeckInfo()
        {
            coin = playerCoin,
            deckName = playerDeckName,
            deckBox = playerDeckBox,
            sleeve = playerSleeve,
            id = System.Guid.NewGuid().ToString()
        };
        
        player1.deckInfo = player1Deck;
        player1.outfit = InventoryService.currentOutfit;
        player1.name = NetworkProfile.GetPlayerName();
        player1.useAutoSelect = useAutoSelect;
        player1.useMatchTimer = useMatchTimer;
        player1.useOperationTimer = useOperationTimer;
        player1.gameMode = GameMode.SINGLETHREAD;
        player1.gameplayType = GameplayType.Playground;
        player1.matchMode = MatchMode.Offline;
        OfflineAdapter.SetPlayerCustomization(player1);
        
        // Then Set Opponent Customization
        PlayerSettings player2 = new PlayerSettings();
        DeckInfo player2Deck = new DeckInfo()
        {
            coin = opponentCoin,
            deckName = opponentDeckName,
            deckBox = opponentDeckBox,
            sleeve = opponentSleeve,
            id = System.Guid.NewGuid().ToString()
        };
        
        player2.deckInfo = player2Deck;
        // The opponent reuses the local player's current outfit rather than having one of its own.
        player2.outfit = InventoryService.currentOutfit;
        // The opponent's display name is the localized string for the fixed key "ftue_professor".
        string opponentName = LANNOLIX.Localization.LocalizationManager.Instance.GetString("ftue_professor");
        player2.name = opponentName;
        player2.useAutoSelect = useAutoSelect;
        player2.useMatchTimer = useMatchTimer;
        player2.useOperationTimer = useOperationTimer;
        player2.gameMode = GameMode.SINGLETHREAD;
        player2.gameplayType = GameplayType.Playground;
        player2.matchMode = MatchMode.Offline;
        OfflineAdapter.SetOpponentCustomization(player2);
        
        // Called synchronously as the last step, after the board and both customizations have been
        // handed to OfflineAdapter.
        NextState();
    }
}
