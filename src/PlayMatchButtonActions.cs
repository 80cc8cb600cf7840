/*
 * Play button that starts disabled and becomes usable once the front-end manager is not requesting
 * a match. A click requests a match with the selected player and disables the button again. Update
 * polls each frame, and triggers fire only when the disabled flag changes.
 */
using RainierCompendium;
using LANNOLIXCard2DUI;
using LANNOLIXPools;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class PlayMatchButtonActions : MonoBehaviour {

		private bool disabled = true;
		private static readonly int disabledAnim = Animator.StringToHash("Disabled");
		private static readonly int normalAnim = Animator.StringToHash("Normal");

		public TextMeshProUGUI buttonText;
		private Animator buttonAnim;

		public void PlayMatchButtonClick() {
				FrontEndMenuManager.instance.RequestMatchWithCurrentlySelectedPlayer();
				disabled = true;
				buttonAnim.SetTrigger(disabledAnim);
		}

		public void Start() {
				buttonAnim = GetComponent<Animator>();
				// The disabled flag starts true to match this trigger, so Update can re-enable the
				// button on the first frame with no request in flight.
				buttonAnim.SetTrigger(disabledAnim);
		}

		public void Update() {
				// Until a click sets disabled again, this branch does not run, so the Normal
				// trigger is not re-sent every frame.
				if(disabled && !FrontEndMenuManager.instance.currentlyRequestingMatch)
				{
						disabled = false;
						buttonAnim.SetTrigger(normalAnim);
				}
		}
}
