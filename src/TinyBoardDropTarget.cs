using UnityEngine;

/// <summary>
/// This class handles the receptive logic when a board card is dropped on the 
/// tiny board. We don't want to allow boards cards to be swapped between the 
/// two visible play fields.
/// </summary>
public class TinyBoardDropTarget : MonoBehaviour, ICardDropTarget
{
    [SerializeField]
    private BoardAttachedCardSelectionMenu boardAttachedSelectionMenu;

    public void OnHoverEnter(Card3D card)
    {
        if (CanReceiveDrop(card))
        {
            boardAttachedSelectionMenu.SetBoardRegionHoverHighlightForCard(card, true);
        }
    }

    public void OnHoverExit(Card3D card)
    {
        if (CanReceiveDrop(card))
        {
            boardAttachedSelectionMenu.SetBoardRegionHoverHighlightForCard(card, false);
        }
    }

    public bool CanReceiveDrop(Card3D card)
    {
        // Allow the drop it if it's one of the the board cards being displayed for selection
        return card.owner is CardSelectionDestination;
    }

    public bool OnReceiveDrop(Card3D card)
    {
        if (CanReceiveDrop(card))
        {
            boardAttachedSelectionMenu.ReturnSelectionToOwner(card);
            return true;
        }

        return false;
    }

    public float GetDropScaleFactor()
    {
        // Dropped cards are not rescaled.
        return 1;
    }
}
