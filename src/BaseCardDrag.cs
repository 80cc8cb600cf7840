using System;
using UnityEngine;

public abstract class BaseCardDrag : CardMover {
	[SerializeField]
	protected LayerMask dropTargetLayer;

    public float dragDistanceFromCamera = 30f;

    protected Card3D draggedCard;
    protected float currentDistance;
	protected Vector3 worldOffset = Vector3.zero;

	protected ICardDropTarget currentDropTarget;
	public ICardDropTarget CurrentDropTarget {
		get {
			return this.currentDropTarget;
		}
	}

	[Flags]
	public enum AllowedDragDirection {
		UP = 1,
		DOWN = 2,
		UP_OR_DOWN = 3,
		LEFT = 4,
		RIGHT = 8
	}

	protected static readonly int MaxDropTargetResults = 30;
	protected bool isDragging {
		get {
			// Unity's bool conversion, so a destroyed card also counts as not dragging.
			return draggedCard;
		}
	}

	protected abstract void UpdateDragTransform(Vector3 screenSpacePosition);
	protected abstract void UpdateDropTargets(Vector3 screenSpacePosition);

	public void Update() {
		if(!isDragging) { return; }
		// Either button keeps the drag alive and resets the grace count.
		if(InputManager.IsClickHeld() || InputManager.IsRightClickHeld()) {
			emptyHoldFrameCount = 0;
		} else {
			// The drag is force-released only after the button has been up on more than two
			// consecutive frames. The owner is read before ReturnToOwner, which may change it, and
			// is then told focus was lost.
			if(emptyHoldFrameCount >= emptyHoldForcedReleaseThreshold) {
				Card3D card = this.draggedCard;
				draggedCard.ReturnToOwner();
				((BaseCardOwner)card.owner).OnDragFocusLost(card);
				emptyHoldFrameCount = 0;
				return;
			} else {
				emptyHoldFrameCount += 1;
				return;
			}
		}

		//at this point, we know we have a card's focus and the mouse is held down.
		Vector3 touchPos = InputManager.ClickPosition();
		UpdateDragTransform(touchPos);
		UpdateDropTargets(touchPos);
	}

	//primarily for micro momentums: It may be the case that the player isn't actually holding down the mouse yet, despite
	//having grabbed a card. I don't think this can ever be for longer than a frame or two, but just in case I'm going to
	//bump this value up until it's certain that the player has let go.
	private readonly int emptyHoldForcedReleaseThreshold = 2;
	protected Vector3 _oldScreenSpacePosition;
	private int emptyHoldFrameCount;
}
