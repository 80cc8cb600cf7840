/*
 * Shows a grid of lost zone cards in which each tap opens card inspection.
 * ShowCardGridInspectionOverlay routes taps to this overlay, sets up the view and opens the menu.
 * ShowInfoPanel splits the shown cards by isMyCard and displays them as a two-row stat table.
 * IsAwaitingSelection is true from open until close.
 */
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

public class LostZoneDisplayOverlay : BattleMenu, IBoardSelectionListener, IMultiCardDisplayOverlay
{
        [Header("Internal References")]
        [SerializeField] private AnimatedSetActive activeSetter;
        [SerializeField] private LostZoneDisplayCustomView customView;
        [SerializeField] private CardInspectionMenu cardInspectionMenu;
        
        /// <summary>
        /// Set on each show. OnClose casts the owner of its first card, so the list must not be
        /// empty.
        /// </summary>
        private List<Card3D> grabbedCards;

        protected override BattleMenuCustomView CustomView
        {
                get { return customView; }
        }
    
        public override bool ShowBackButton => true;
    
        public bool IsAwaitingSelection { get; private set; }

        public void ShowCardGridInspectionOverlay(List<Card3D> cardsToDisplay)
        {
                activeSetter.Show();
                grabbedCards = cardsToDisplay;

                foreach (Card3D card in cardsToDisplay)
                {
                    card.OverrideOwnerTapBehavior(this,false);
                }
                customView.SetupLostZoneDisplay(this, cardsToDisplay);
                Open();
        }

        /// <summary>
        /// Cards that are not marked as mine go to the opponent list, and each list keeps the input
        /// order.
        /// </summary>
        private void SplitCardsByPlayer(List<Card3D> allCards, out List<Card3D> playerCards, out List<Card3D> opponentCards)
        {
            playerCards = new List<Card3D>();
            opponentCards = new List<Card3D>();

            foreach (Card3D cardData in allCards)
            {
                if (cardData.cardInfo.isMyCard)
                {
                    playerCards.Add(cardData);
                }
                else
                {
                    opponentCards.Add(cardData);
                }
            }
        }

        public override void OnClose(BattleMenu NextMenu)
        {
            ((PlayerCardOwner)grabbedCards[0].owner).ClearSelectionRequest();
            activeSetter.Hide();
            customView.OnClose(NextMenu);
            IsAwaitingSelection = false;
            base.OnClose(NextMenu);
        }

        protected override void OnOpen(BattleMenu PreviousMenu)
        {
            base.OnOpen(PreviousMenu);
            customView.OnOpen(PreviousMenu);
            IsAwaitingSelection = true;
        }
    
        public override void OnLeave(BattleMenu NextMenu)
        {
            base.OnLeave(NextMenu);
            customView.OnLeave(NextMenu);
            customView.SetUiInteractability(false);
        }

        public override void OnReturn(BattleMenu PreviousMenu)
        {
            base.OnReturn(PreviousMenu);
            customView.OnReturn(PreviousMenu);
            customView.SetUiInteractability(true);
        }

        public void ShowInfoPanel()
        {
            // Uses the cards from the most recent show.
            SplitCardsByPlayer(grabbedCards, out List<Card3D> playerCards, out List<Card3D> opponentCards);

            List<StatGroupData> statGroups = StatTableModalOption.CompileTwoRowStatGroups(playerCards, opponentCards);
            // The row labels are passed as literal text, not as localization IDs.
            customView.SetupLostZoneInfoPanel(new StatTableModalOption.StatTableSetupData(statGroups, 2, true, new List<string>{ "Me", "Opponent" }));
        }

        public void CloseInspectionGrid()
        {
            Close();
        }

        public bool IsInspectionGridOpen()
        {
            return isOpen;
        }

        /// <summary>
        /// Does nothing when no inspection menu is assigned. An open inspection is closed and then
        /// shown again for the new card.
        /// </summary>
        public void ReportSelection(Card3D selection)
        {
            if (cardInspectionMenu)
            {
                if (cardInspectionMenu.isOpen)
                {
                    cardInspectionMenu.Close();
                }
                
                cardInspectionMenu.Show(selection);
            }
        }
    
}
