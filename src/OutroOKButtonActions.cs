/*
 * Forwards the outro OK button's click to the front-end menu manager to finish the outro.
 */
using UnityEngine;

public class OutroOKButtonActions : MonoBehaviour
{
		public void OKButtonClicked() {
				FrontEndMenuManager.instance.FinishOutro();
		}
}
