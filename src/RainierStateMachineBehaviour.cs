/*
 * Base class for tutorial steps placed on Animator states. On entry it stores the animator. If the
 * state's orientation does not match the screen, it fires the NextState trigger at once instead of
 * running EnterState, and on exit it skips ExitState for such states. Subclasses override
 * EnterState and ExitState and call NextState to advance.
 */
using UnityEngine;

public class RainierStateMachineBehaviour : StateMachineBehaviour {
	[TextArea(1, 5)] public string designerNotes;

	public enum Orientation { Both, Portrait, Landscape }
	public Orientation orientation;

	private static readonly int nextHash = Animator.StringToHash("NextState");
	protected Animator fsm;
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		fsm = animator;
		bool isLandscape = GameManager.IsLandscapeAspectRatio();
		if ((isLandscape && orientation == Orientation.Portrait) || (!isLandscape && orientation == Orientation.Landscape)) {
			NextState();
		} else {
			EnterState();
		}
	}
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		bool isLandscape = GameManager.IsLandscapeAspectRatio();
		if ((isLandscape && orientation == Orientation.Portrait) || (!isLandscape && orientation == Orientation.Landscape)) {
			return; // This is one of 2 states, so on exit do nothing.
		}
		ExitState();
	}

	protected virtual void EnterState() {
	}
	protected virtual void ExitState() {
	}

	public void NextState() {
		fsm.SetTrigger(nextHash);
	}

	/// <summary>
	/// Shared yield objects for one second, end of frame and a tenth of a second, created once per
	/// instance and reused by subclasses.
	/// </summary>
	protected WaitForSeconds waitTick = new WaitForSeconds(1f);
	protected WaitForEndOfFrame waitEnd = new WaitForEndOfFrame();
	protected WaitForSeconds waitTenth = new WaitForSeconds(0.1f);
}
