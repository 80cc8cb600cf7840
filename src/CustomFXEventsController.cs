/*
 * Forwards named FX requests to the FXManager singleton: attack FX by name, and board FX as the
 * local player.
 */
using MatchLogic;
using UnityEngine;

public class CustomFXEventsController : MonoBehaviour
{
	public void TriggerAttackFX(string attackFXName)
	{
		ManagerSingleton<FXManager>.instance.SpawnAuthoredAttackFXEvent(attackFXName);
	}

	public void TriggerBoardFX(string boardFXName)
	{
		ManagerSingleton<FXManager>.instance.ProcessBoardEffects(localPlayer: true, boardFXName);
	}
}
