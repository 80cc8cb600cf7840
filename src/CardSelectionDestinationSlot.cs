/*
 * Pairs a label with a card mover; Setup sets the label and prepares the mover, and any moved card
 * marks the slot filled.
 */
using TMPro;
using UnityEngine;

public class CardSelectionDestinationSlot : MonoBehaviour
{
	[SerializeField] TMP_Text slotName;
	[SerializeField] CardUIMover mover;

	public void Setup(string validTypeName)
	{
		slotName.text = validTypeName;
		mover.Setup();
	}

	public CardRectTransformMover GetMover()
	{
		return mover;
	}

	public bool IsSlotFilled
	{
		get
		{
			return mover.NumMovedCards > 0;
		}
	}
}
