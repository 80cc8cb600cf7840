/*
 * Moves a card into focus by handing its positioner this menu's mover while the menu is open.
 * Open(Card3D) stores the card before the base Open pushes the menu, and OnClose returns the card
 * to its previous mover before the base restores the hand.
 */
using UnityEngine;

public class FocusCardMenu : BattleMenu
{
    #region External References
    [SerializeField] private AnimatedSetActive activeSetter;
    #endregion

    #region Internal References
    [SerializeField]
    private CardMover mover;

    private Card3D grabbedCard;
    #endregion

    public void Open(Card3D card)
    {
        gameObject.SetActive(true);
        grabbedCard = card;
        grabbedCard.positioner.SetMover(mover);
        Open();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        grabbedCard.positioner.GoToPreviousMover();
        activeSetter.Hide();
        base.OnClose(NextMenu);
    }
}
