/*
 * Setup turns the reveal data into drawer options and opens the drawer with OnContainerClosed as
 * its close hook. PlayRevealVFX then waits for the drawer to finish opening. For card-match
 * reveals it highlights the grid's shown cards and plays the outcome effect. Closing the drawer,
 * whether by CloseContainerToDismissMenu or from the drawer itself, clears the effects and runs
 * the Setup callback once. Setup must come first, because the effect looks up the grid option it
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;

/// <summary>
/// Shows revealed cards in the match drawer: a two-column grid for plain reveals, or one tab per
/// group for card-match reveals.
/// </summary>
public class CardRevealGridMenu : MonoBehaviour
{
    /// <summary>
    /// One tab of a card-match reveal: its label, the owner of its first card, and its cards as
    /// source card ids.
    /// </summary>
    public class RevealGroupInfo
    {
        public string label;
        public PlayerID player;
        public List<string> cardSourceIDs;

        public RevealGroupInfo(string label, PlayerID player, List<string> cardSourceIDs)
        {
            this.label = label;
            this.player = player;
            this.cardSourceIDs = cardSourceIDs;
        }
    }

    [SerializeField] private ModalDrawerBuilder drawerBuilder;
    [SerializeField] private CardMatchVfxAnimController cardMatchVfx;
    [SerializeField] private string headerLocID = "card_reveal_header";
    [SerializeField] private string playerColumnLocID = "card_reveal_player";
    [SerializeField] private string opponentColumnLocID = "card_reveal_opponent";

    private Action onMenuClosed;

    public ModalElementContainer TargetContainer => drawerBuilder.Drawer;

    public void Setup(RevealCardsModification revealMod, Action onClosed)
    {
        onMenuClosed = onClosed;

        var options = new List<ModalDrawerOption.ModalOptionSetupData>();
        // The switch is on the runtime type of the data. Any other type adds no option, so the
        // drawer opens with no content.
        switch (revealMod.actionModificationData)
        {
            case RevealCardsModification.MatchingRevealCardsModData matchData:
                options.Add(new PreFilteredCardGridModalOption.PreFilteredCardGridSetupData(BuildMatchGroups(matchData), 0, null, null));
                break;
            case RevealCardsModification.RevealCardsModData revealData:
                var playerCards = new List<string>();
                var opponentCards = new List<string>();
                foreach (var delta in revealData.revealedCardsDelta)
                {
                    // The column follows the owner of the card's board position. Positions with no
                    // owner, such as STADIUM, go to the player column.
                    var target = Board.GetPlayerI(delta.cardAddress.pos) == PlayerID.OPPONENT ? opponentCards : playerCards;
                    target.Add(SourceId(delta.cardAddress.entityID));
                }
                options.Add(new TwoPlayerCardRevealModalOption.TwoPlayerRevealSetupData(
                    new CardGridUIModalOption.CardGridUISetupData(playerCards), playerColumnLocID,
                    new CardGridUIModalOption.CardGridUISetupData(opponentCards), opponentColumnLocID));
                break;
        }

        var drawerSetup = new ModalDrawerSetupData(headerLocID, null, new BottomButtonSetup(true), new AuxiliaryButtonSetup(false),
                                                   onClose: OnContainerClosed);
        drawerBuilder.SetupModalDrawer(drawerSetup, options);
    }

    public IEnumerator PlayRevealVFX(ActionModificationData data)
    {
        // Highlights are attached only once the drawer has stopped opening.
        while (TargetContainer.OpenState == ModalElementContainer.State.Opening)
        {
            yield return null;
        }

        // Plain reveals play no effect.
        if (cardMatchVfx && data is RevealCardsModification.MatchingRevealCardsModData matchData)
        {
            var grid = TargetContainer.GetFirstDrawerOptionOfType<PreFilteredCardGridModalOption>();
            // Without a grid no highlights are shown, but the outcome effect still plays.
            if (grid)
            {
                cardMatchVfx.AttachCardMatchHighlights(grid.GetShownCards(), CardMatchVfxAnimController.HighlightMode.EnableWithBurst);
            }
            yield return cardMatchVfx.PlayCardMatchOutcomeVfx(CardMatchVfxAnimController.GetCardMatchOutcome(matchData.revealGroups));
        }
    }

    public void CloseContainerToDismissMenu()
    {
        TargetContainer.Close();
    }

    private void OnContainerClosed()
    {
        if (cardMatchVfx)
        {
            cardMatchVfx.CleanupAll();
        }

        // The callback is cleared before it runs, so it fires once even if the close hook is
        // reached again.
        Action callback = onMenuClosed;
        onMenuClosed = null;
        callback?.Invoke();
    }

    private static List<RevealGroupInfo> BuildMatchGroups(RevealCardsModification.MatchingRevealCardsModData matchData)
    {
        var groups = new List<RevealGroupInfo>();
        for (int i = 0; i < matchData.revealGroups.Count; i++)
        {
            List<string> entities = matchData.revealGroups[i].HighlightedCardEntities;
            // An empty group has no owner (UNKNOWN).
            CardInfo first = entities.Count > 0 ? CardInfo.Get(entities[0]) : null;
            PlayerID player = first == null ? PlayerID.UNKNOWN : first.isMyCard ? PlayerID.LOCAL : PlayerID.OPPONENT;
            // Labels are 1-based: the first group is "1".
            groups.Add(new RevealGroupInfo((i + 1).ToString(), player, entities.Select(SourceId).ToList()));
        }
        return groups;
    }

    private static string SourceId(string entityID)
    {
        return MatchManager.instance.GetSourceCardIdForEntity(entityID);
    }
}
