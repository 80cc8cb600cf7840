/*
 * Toggle for one PlayerID that labels itself with that player's name once, in Start.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class PlayerSelectionToggleOption : EnumToggle<PlayerID>
{

	[SerializeField]
	TMPro.TextMeshProUGUI playerName;
	void Start()
	{
		playerName.text = NetworkMatchController.GetPlayerName(State);
	}
}
