/*
 * Slot view that exposes its card mover, toggles its highlight object and shows a number for its
 * index.
 */
using UnityEngine;
using TMPro;

public class PrizeSlot : MonoBehaviour
{
    public CardMover SlotMover { get { return slotMover; } }

    [SerializeField] private CardMover slotMover;
    [SerializeField] private GameObject slotHighlight;
    [SerializeField] private TextMeshProUGUI slotIndexLabel;

    private int slotIndex = -1;

    public void SetHighlight(bool state)
    {
        slotHighlight.SetActive(state);
    }

    public void SetIndex(int index)
    {
        slotIndex = index;
        // The number shown is one-based: index 0 displays 1.
        slotIndexLabel.SetText((index + 1).ToString());
    }
}
