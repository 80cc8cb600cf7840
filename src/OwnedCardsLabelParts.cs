/*
 * Shows an owned-card count label and animates it in or out through the AnimatedSetActive
 * component it requires.
 */
using LANNOLIX.Localization;
using UnityEngine;

[RequireComponent(typeof(AnimatedSetActive))]
public class OwnedCardsLabelParts : MonoBehaviour
{
	[SerializeField] private LocText labelText;

	public void SetText(int numOwnedCards)
	{
		// A negative count shows its magnitude, so -3 reads as 3.
		labelText.SetTextByIDFormat("ui_num_owned", System.Math.Abs(numOwnedCards));
	}

	public void Show()
	{
		GetComponent<AnimatedSetActive>().Show();
	}

	public void Hide()
	{
		GetComponent<AnimatedSetActive>().Hide();
	}
}
