/*
 * Loads the chosen FTUE scene asynchronously by its scene string. It waits for the load to finish
 * and one more frame, then advances.
 */
using LANNOLIX.Coroutines;
using System.Collections;
using LANNOLIX.SceneManagement;
using UnityEngine;

public class FTUELoadScene : RainierStateMachineBehaviour {
	[SerializeField] private FTUEScene scene;

	protected override void EnterState() {
		AnywhereCoroutine.Instance.StartCoroutine(LoadScene());
	}

	private IEnumerator LoadScene() {
		string sceneName = scene.ToSceneString();
		yield return SceneLoad.Instance.LoadSceneAsync(sceneName);
		yield return waitEnd;
		NextState();
	}
}
