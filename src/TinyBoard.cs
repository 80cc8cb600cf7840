using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using LANNOLIX.UI;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;

/// <summary>
/// This class represents a minimized play field where all of the "board cards" are populated
/// This class oversees the sequencing of  moving the board cards over and swapping
/// Ownership control
/// </summary>
public class TinyBoard : PlayerCardOwner {
    [SerializeField, RequiredDecorator("Required for inspecting cards")]
    private CardInspectionMenu cardInspectionMenu;
    [SerializeField]
    private CardMover activeMover;
    [SerializeField]
    private CardMover oppoActiveMover;
    [SerializeField]
    private CardMover stadiumMover;
    [SerializeField]
    private CardMover tinyBenchSlotPrefab;
    [SerializeField]
    private Transform tinyBenchParent;
    [SerializeField]
    private Transform tinyOppoBenchParent;

    private int numAssignedBenchSlots_Player;
    private int numAssignedBenchSlots_Opponent;

    private List<CardMover> tinyBench = new List<CardMover>();
    private List<CardMover> oppoTinyBench = new List<CardMover>();
    private List<Card3D> cardsInTinyBoard = new List<Card3D>();
    /// <summary>
    /// Keyed by entity ID, this holds each card's owner before it was borrowed, so the card can be
    /// sent back.
    /// </summary>
    private Dictionary<string, PlayerCardOwner> previousOwnersByEID = new Dictionary<string, PlayerCardOwner>();
    private Dictionary<string, CardMover> assignedBenchSlotsByEID = new Dictionary<string, CardMover>();


    public override IEnumerable<Card3D> GetOwnedCards() {
        return cardsInTinyBoard;
    }

    public PlayerCardOwner GetTrueOwnerForCard(Card3D card) {
        if (previousOwnersByEID.ContainsKey(card.entityID)) {
            return previousOwnersByEID[card.entityID];
        }

        return null;
    }

    protected override void ModifyGainedCard3D(Card3D card) {
        card.health.ShowMaxHealth();
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop) {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);
        cardsInTinyBoard.Add(data.card);
    }

    protected override bool CanShowDeepInspection(Card3D card, bool isAltPress) {
        return !cardInspectionMenu.isOpen;
    }

    protected override void ShowDeepInspection(Card3D tappedCard) {
        cardInspectionMenu.Show(tappedCard);
    }

    public override bool IsOwnedCardInBaseMover(Card3D card) {
        return card.positioner.CurrentMover.Type == MoverType.TinyBoard;
    }

    public override CardMover GetMover(Card3D card3D) {
        // Returns null for any card that was not borrowed by this board.
        if (previousOwnersByEID.ContainsKey(card3D.entityID)) { //if we know which owner this card is from, return the appropriate mover
            var originalOwner = previousOwnersByEID[card3D.entityID];
            if (originalOwner is ActiveController) {
                return activeMover;
            }
            if (originalOwner is OpponentActiveController) {
                return oppoActiveMover;
            }
            if (originalOwner is StadiumController) {
                return stadiumMover;
            }
            if (originalOwner is BenchController) { // the bench has some more complicated bookkeeping since we need to assign each of the cards there a mover
                if (!assignedBenchSlotsByEID.ContainsKey(card3D.entityID)) {
                    if (card3D.cardInfo.isMyCard) {
                        // Slots are handed out in the order GetMover is first asked. The index
                        // must stay below the number of slots made by SetupTinyBenchSlots.
                        assignedBenchSlotsByEID.Add(card3D.entityID, tinyBench[numAssignedBenchSlots_Player]);
                        numAssignedBenchSlots_Player++;
                    } else {
                        assignedBenchSlotsByEID.Add(card3D.entityID, oppoTinyBench[numAssignedBenchSlots_Opponent]);
                        numAssignedBenchSlots_Opponent++;
                    }
                }
                return assignedBenchSlotsByEID[card3D.entityID];
            }
        }

        return null;
    }

    /// <summary>
    /// Retrieves the active and bench cards for both players to display on the 
    /// tiny board while the floppy window is open
    /// </summary>
    public List<Card3D> SetupTinyBoard() {
        var mine = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL);
        var theirs = MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.OPPONENT);

        // First() needs each active area to hold a card.
        Card3D activeCard = mine.active.GetOwnedCards().First();
        // Add throws on a duplicate key, so ReturnCardsToOriginalOwner must run before this is set
        // up again.
        previousOwnersByEID.Add(activeCard.entityID, mine.active);
        activeCard.SetOwnership(this);

        Card3D oppoActiveCard = theirs.active.GetOwnedCards().First();
        previousOwnersByEID.Add(oppoActiveCard.entityID, theirs.active);  //cache original ownership for situations where we need it (or to place back in the original area)
        oppoActiveCard.SetOwnership(this);

        var stadiums = mine.stadium.GetOwnedCards();
        if (stadiums != null && stadiums.Count() > 0) //no need to do anything (no card to move) if the stadium has no cards in it
        {
            var stadiumCard = stadiums.First();
            previousOwnersByEID.Add(stadiumCard.entityID, mine.stadium);
            stadiumCard.SetOwnership(this);
        }

        var myBenchCards = mine.bench.GetOwnedCards();
        var theirBenchCards = theirs.bench.GetOwnedCards();

        // The slots are made before the bench cards move here, because the bench movers are taken
        // from these lists.
        SetupTinyBenchSlots(tinyBenchParent, tinyBench, myBenchCards.Count());
        SetupTinyBenchSlots(tinyOppoBenchParent, oppoTinyBench, theirBenchCards.Count());

        // Iterates over a copy, since changing ownership can change the source collection.
        foreach (Card3D bc in myBenchCards.ToList()) {
            previousOwnersByEID.Add(bc.entityID, mine.bench);
            bc.SetOwnership(this);
        }

        foreach (Card3D otherBc in theirBenchCards.ToList()) {
            previousOwnersByEID.Add(otherBc.entityID, theirs.bench);
            otherBc.SetOwnership(this);
        }

        return cardsInTinyBoard;
    }

    public void SetupTinyBenchSlots(Transform parent, List<CardMover> spawnedSlotList, int numBenchCards) {
        // Slots are reused and never destroyed; any extra slots are hidden instead.
        while (spawnedSlotList.Count < numBenchCards) {
            spawnedSlotList.Add(Instantiate(tinyBenchSlotPrefab, parent));
        }

        int i = 0;
        for (; i < numBenchCards; ++i) {
            if (!spawnedSlotList[i].gameObject.activeSelf) {
                spawnedSlotList[i].gameObject.SetActive(true);
            }
        }

        for (; i < spawnedSlotList.Count; ++i) {
            spawnedSlotList[i].gameObject.SetActive(false);
        }
    }

    public void ReturnCardsToOriginalOwner(List<Card3D> ignoreCards = null) {
        foreach (var kvp in previousOwnersByEID) {
            // Cards in ignoreCards keep their current owner; a null list returns every card.
            if (ignoreCards == null || ignoreCards.Find(card => card.entityID == kvp.Key) == null) {
                Card3D card3d = MonoSingleton<MatchManager>.instance.GetCard(kvp.Key);

                if (card3d != null) {
                    card3d.positioner.StopAllAnimations();
                    card3d.view.ResetCardBrightness();
                    card3d.SetOwnership(kvp.Value);
                }
            }
        }

        // Everything is reset so the next setup assigns bench slots from zero.
        numAssignedBenchSlots_Opponent = numAssignedBenchSlots_Player = 0;
        previousOwnersByEID.Clear();
        assignedBenchSlotsByEID.Clear();
        cardsInTinyBoard.Clear();
        ClearSelectionRequest(); //clear any cards that are selectable on the tiny board
    }
}
