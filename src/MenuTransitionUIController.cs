/*
 * Holds references to three match UI elements so that they can all be hidden together.
 */
using UnityEngine;

public class MenuTransitionUIController : MonoBehaviour
{
	[SerializeField]
	private AnimatedSetActive settingsButtonActivator;

	[SerializeField]
	private AnimatedSetActive opponentNameActivator;

	[SerializeField]
	private AnimatedSetActive opponentHandCountActivator;

	public void HideAll()
	{
		// The whole GameObjects are deactivated directly, so no hide animation plays.
		settingsButtonActivator.gameObject.SetActive(value: false);
		opponentNameActivator.gameObject.SetActive(value: false);
		opponentHandCountActivator.gameObject.SetActive(value: false);
	}
}
