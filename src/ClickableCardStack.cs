/*
 * A clickable card count stack that marks itself invalid when the deck holds more copies than are
 * owned, or when none are owned.
 */
using CardDatabase.DataAccess;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClickableCardStack : CardCountStackParts
{
    [UnityEngine.SerializeField] private Button button = null;
    [UnityEngine.SerializeField] private CardStubInvalidStateParts invalidState = null;

    /// <summary>
    /// Replaces any earlier click listener.
    /// </summary>
    public void SetClickBehavior(UnityAction onClick) 
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }

    public void RefreshAttachedClickListeners() 
    {
        RefreshableListenerUtility.RefreshAttachedListeners(button.gameObject);
    }

    public void UpdateCardState(int deckQuantityForCard, int totalOwnedForCard) 
    {
        SetupInvalidStateForUnowned(deckQuantityForCard, totalOwnedForCard);
        button.interactable = true;
    }

    private void SetupInvalidStateForUnowned(int deckQuantityForCard, int totalOwnedForCard) 
    {
        if (invalidState) 
        {
            var isUnowned = totalOwnedForCard < deckQuantityForCard;
            // For example, 0 owned and 0 in the deck shows the overlay without the icon, 1 owned
            // and 3 in the deck shows both, and 2 owned and 2 in the deck clears both.
            if (totalOwnedForCard == 0 || isUnowned) 
            {
                invalidState.SetCardInvalid(isUnowned, true);
            }
            else 
            {
                invalidState.SetCardValidAndOwned();
            }
        }
    }
}
