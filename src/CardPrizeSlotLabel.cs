/*
 * Numbered label for a prize slot, tinted per player. It hides itself while its scroll position is
 * near either edge.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CardPrizeSlotLabel : MonoBehaviour
{
	public class HealthData
	{
		public bool isCondensed;

		public IEnumerable energyTypes;

		public int health = 10;

		public bool isNormalHealth = true;
	}

	[Header("References")]
	[SerializeField]
	private TextMeshPro prizeSlotText;

	[SerializeField]
	private PlayerBasedColorSwapSprite prizeSlotFrame;

	[SerializeField]
	private float distanceOffEdgeToHideCount;

	private void Awake()
	{
		// Starts with the frame and text hidden.
		ShowLabel(show: false);
	}

	public void SetIndex(PlayerID id, int index)
	{
		prizeSlotFrame.SetColorForPlayer(id);
		// Shows a one-based number: index 0 displays "1".
		prizeSlotText.SetText((index + 1).ToString());
	}

	public void ShowLabel(bool show)
	{
		// Reactivates the root, which OnScrollPosChange may have switched off, before the children
		// are toggled.
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: true);
		}
		prizeSlotFrame.gameObject.SetActive(show);
		prizeSlotText.gameObject.SetActive(show);
	}

	public void OnScrollPosChange(float pos)
	{
		base.gameObject.SetActive(ShouldPrizeIndexBeVisible(pos));
	}

	private bool ShouldPrizeIndexBeVisible(float pos)
	{
		// Example: with 0.1, the label is visible only for pos strictly between 0.1 and 0.9.
		return pos > distanceOffEdgeToHideCount && pos < 1f - distanceOffEdgeToHideCount;
	}
}
