/*
 * Holds the state until the given scene is active, plus one frame. For the main menu it also stops
 * the offline game, then waits for the overlay manager and its blocker to exist. It then blocks
 * input, disables and blocks the top menu controller, and waits for navigation to go idle before
 * advancing.
 */
using RainierClientSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using LANNOLIX.Coroutines;
using System.Collections;

public class FTUESceneDelay : RainierStateMachineBehaviour {
	[SerializeField] private FTUEScene waitForScene;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(Delay());
	}

	private IEnumerator Delay() {
		string loadScene = waitForScene.ToSceneString();
		while (SceneManager.GetActiveScene().name != loadScene) {
			yield return null;
		}
		yield return waitEnd;

		if (waitForScene == FTUEScene.MainMenu) {
			OfflineMessageHandler.StopGame();
			while (ManagerSingleton<OverlayManager>.instance == null) {
				yield return null;
			}
			while (!ManagerSingleton<OverlayManager>.instance.HasBlocker()) {
				yield return null;
			}
			ManagerSingleton<OverlayManager>.instance.BlockInput(true);
			MainMenuController menuController = ManagerSingleton<RainierManager>.instance._mainMenuController;
			menuController.AllowTopController(false);
			menuController.ToggleTopBlocker(true);
			while (menuController.navBusy) {
				yield return null;
			}
		}
		NextState();
	}
}
