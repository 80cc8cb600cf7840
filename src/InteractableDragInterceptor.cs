using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This class implements IInteractable for the purposes of forwarding all calls to a supplied cyclic stack mover.
/// Needed to fix a prior bug where the stack mover not having an IInteractable made drag operations stack up on each other (very confusing to figure out
/// which "current" drag was taking place).
/// </summary>
public class InteractableDragInterceptor : MonoBehaviour, IInteractable
{
	[SerializeField]
	private CyclicStackMover stackMover;

	#region IINteractable

	/// <summary>
	/// Always interactable, so input is always forwarded to the stack mover.
	/// </summary>
	public bool canInteract => true;

	public RaycastResult LastRaycast { get; set; }

	/// <summary>
	/// Every touch event goes straight to stackMover unchanged, so the mover's drag handling is
	/// what receives it.
	/// </summary>
	public void OnDown(TouchInfo info)
	{
		stackMover.OnDown(info);
	}
	public void OnUp(TouchInfo info)
	{
		stackMover.OnUp(info);
	}

	public void OnDrag(TouchInfo info)
	{
		stackMover.OnDrag(info);
	}

	public void OnEnter(TouchInfo info)
	{
		stackMover.OnEnter(info);
	}

	public void OnExit(TouchInfo info)
	{
		stackMover.OnExit(info);
	}

	#endregion


}
