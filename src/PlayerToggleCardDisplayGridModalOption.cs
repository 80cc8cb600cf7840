/*
 * Shows a card grid that can be switched between the local player's cards and the opponent's cards
 * with a set of player toggles. Setup makes this object the listener of every toggle and sets up
 * the inner FilteredCardGridModalOption with the supplied cards. It then picks which side to show
 * first, turns on the matching toggle, and installs the matching split filter and header look.
 * Later toggle events arrive through EnumToggleEnabled, which swaps the filter and the header
 * asset, and Cleanup hands teardown to the inner grid before the base class.
 */
using RainierCompendium;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerToggleCardDisplayGridModalOption : ModalDrawerOption, EnumToggleListener<PlayerID>
{
    /// <summary>
    /// Carries the card list, off-screen anchor and mover type of the base grid data, plus the
    /// header swapper; the base data is always built with true as its last argument.
    /// </summary>
    public class PlayerToggleCardDisplayGridSetupData : FilteredCardGridModalOption.FilteredCardGridSetupData
    {
        public PlayerBasedAssetSwap headerAssetSwap;

        public PlayerToggleCardDisplayGridSetupData(List<Card3D> allCards,
                                                    Vector2 offscreenMoverAnchoredPos,
                                                    MoverType spawnedSlotType,
                                                    PlayerBasedAssetSwap headerAssetSwap)
            : base( allCards, offscreenMoverAnchoredPos, spawnedSlotType, true)
        {
            this.headerAssetSwap = headerAssetSwap;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.PlayerToggleCardGrid;
        }
    }

    [SerializeField] private FilteredCardGridModalOption cardGrid;

    [FormerlySerializedAs("allToggles")]
    [SerializeField] private List<PlayerSelectionToggleOption> allPlayerToggles = new List<PlayerSelectionToggleOption>();

    [FormerlySerializedAs("defaultToggle")]
    [SerializeField] private ImprovedToggle defaultPlayerToggle;

    [SerializeField] private CardMover invalidCardMover;

    [SerializeField] private MoverType moverType;

    private PlayerBasedAssetSwap headerAssetSwap;

    private bool ignoreInitialToggle = false;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        // Listeners are attached before anything else so every toggle reports to EnumToggleEnabled
        // from here on.
        foreach(PlayerSelectionToggleOption toggleOption in allPlayerToggles)
        {
            toggleOption.SetListener(this);
        }

        base.Setup(parentDrawer, setupData);

        if (setupData is PlayerToggleCardDisplayGridSetupData details)
        { 
            headerAssetSwap = details.headerAssetSwap;

            // The inner grid gets a new setup object with no parent container and a fixed
            // off-screen position, while the caller's off-screen position is applied to
            // invalidCardMover instead.
            cardGrid.Setup(null, new FilteredCardGridModalOption.FilteredCardGridSetupData(details.Cards, new Vector2(-1000, 0), details.MoverType, true));
            ((RectTransform)invalidCardMover.transform).anchoredPosition = details.OffscreenCardAnchoredPos;

            
            // Only the toggle whose State equals the favoured player is turned on, through the
            // silent setter, and all others are turned off.
            PlayerID favoredPlayer = WhichPlayerToShowByDefault(details.Cards);
            for(int i = 0; i < allPlayerToggles.Count; ++i)
            {
                allPlayerToggles[i].SetState_Silent(allPlayerToggles[i].State == favoredPlayer);
            }

            // The filter chosen here matches the toggle just turned on: GetOpponentCards puts the
            // opponent's cards in its first out list, and GetPlayerCards puts the local player's
            // cards there.
            if(favoredPlayer == PlayerID.OPPONENT)
            {
                cardGrid.SetExtraFilter(GetOpponentCards);
            }
            else
            {
                cardGrid.SetExtraFilter(GetPlayerCards);
            }

            headerAssetSwap?.SetAssetForPlayer(favoredPlayer);

            cardGrid.EnableDefaultToggle(true);
        }
    }

    /// <summary>
    /// An empty list defaults to LOCAL; otherwise one card with playerID LOCAL is enough, so a list
    /// holding only opponent cards yields OPPONENT.
    /// </summary>
    private PlayerID WhichPlayerToShowByDefault(List<Card3D> cards)
    {
        if(cards.Count == 0)
        {
            return PlayerID.LOCAL;
        }

        return cards.Any(card => card.playerID == PlayerID.LOCAL) ? PlayerID.LOCAL : PlayerID.OPPONENT;
    }

    public void AssignPlayerHeaderAssetSwap(PlayerBasedAssetSwap assetSwapper)
    {
        headerAssetSwap = assetSwapper;
    }

    public override void Cleanup()
    {
        cardGrid.Cleanup();

        base.Cleanup();
    }

    /// <summary>
    /// Splits by cardInfo.isMyCard: cards marked as mine go to the first out list and the rest to
    /// the second; both lists are created fresh on each call and the input is only read.
    /// </summary>
    protected void GetPlayerCards(List<Card3D> inputCards, out List<Card3D> playerCards, out List<Card3D> opponentCards)
    {
        playerCards = new List<Card3D>();
        opponentCards = new List<Card3D>();
        foreach(var card in inputCards)
        {
            if (card.cardInfo.isMyCard)
            {
                playerCards.Add(card);
            }
            else
            {
                opponentCards.Add(card);
            }
        }

    }

    /// <summary>
    /// Same split as GetPlayerCards with the out parameters in swapped order, so the opponent's
    /// cards come out first; installing one or the other swaps which list comes first.
    /// </summary>
    protected void GetOpponentCards(List<Card3D> inputCards, out List<Card3D> opponentCards, out List<Card3D> playerCards)
    {
        playerCards = new List<Card3D>();
        opponentCards = new List<Card3D>();
        foreach (var card in inputCards)
        {
            if (card.cardInfo.isMyCard)
            {
                playerCards.Add(card);
            }
            else
            {
                opponentCards.Add(card);
            }
        }
    }

    /// <summary>
    /// Called by a toggle when it turns on; it installs the filter for that side, re-selects the
    /// grid's default toggle and recolours the header, while states other than LOCAL and OPPONENT
    /// change nothing.
    /// </summary>
    public void EnumToggleEnabled(EnumToggle<PlayerID> enabledToggle)
    {
        if (ignoreInitialToggle) return;

        switch(enabledToggle.State)
        {
            case PlayerID.LOCAL:
                cardGrid.SetExtraFilter(GetPlayerCards);
                cardGrid.EnableDefaultToggle(true);
                headerAssetSwap.SetAssetForPlayer(MessageBarBgState.PlayerBlue);
                break;
            case PlayerID.OPPONENT:
                cardGrid.SetExtraFilter(GetOpponentCards);
                cardGrid.EnableDefaultToggle(true);
                headerAssetSwap.SetAssetForPlayer(MessageBarBgState.OpponentRed);
                break;
        }
    }

    /// <summary>
    /// Passes through to the inner grid's group toggles; the player toggles are set separately by
    /// SetPlayerTogglesInteractability.
    /// </summary>
    public void SetGroupToggleInteractibility(bool isInteractable)
    {
        cardGrid.SetGroupToggleInteractibility(isInteractable);
    }

    public void SetPlayerTogglesInteractability(bool isInteractable)
    {
        for (int index = 0; index < allPlayerToggles.Count; ++index)
        {
            allPlayerToggles[index].SetInteractability(isInteractable);
        }
    }
}
