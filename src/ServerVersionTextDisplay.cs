/*
 * Writes the game version from GameVersionInfo into the text each time the object is enabled.
 */
using TMPro;
using LANNOLIX.Build;
using UnityEngine;

public class ServerVersionTextDisplay : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI displayText = null;

	private void OnEnable()
	{
		displayText.text = GameVersionInfo.instance.GetGameVersion();
	}
}
