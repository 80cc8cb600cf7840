/*
 * Exposes a flag that FadeOutFinishedEvent sets to true and nothing here clears.
 */
using UnityEngine;

public class FadeOutFinishedFlag : MonoBehaviour {

	public bool fadeOutFinished { get; set; }
	public void FadeOutFinishedEvent(){ fadeOutFinished = true; }
}
