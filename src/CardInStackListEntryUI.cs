using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the portrait stack overlay's list: shows a stacked card's name, and tapping it cycles
/// the stack so that card comes to the front.
/// </summary>
public class CardInStackListEntryUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI cardNameText;
    [SerializeField] private Button selectButton;

    private CyclicStackMover stackMover;
    private Card3D card;

    public void Setup(CyclicStackMover mover, Card3D attachedCard)
    {
        stackMover = mover;
        card = attachedCard;
        if (cardNameText)
        {
            cardNameText.text = attachedCard.cardInfo.cardName;
        }
        if (selectButton)
        {
            selectButton.onClick.RemoveListener(OnSelected);
            selectButton.onClick.AddListener(OnSelected);
        }
    }

    public void Cleanup()
    {
        if (selectButton)
        {
            selectButton.onClick.RemoveListener(OnSelected);
        }
        stackMover = null;
        card = null;
    }

    private void OnSelected()
    {
        if (stackMover && card)
        {
            stackMover.CycleToCardInStack(card.positioner);
        }
    }
}
