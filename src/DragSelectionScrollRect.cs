using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Tab bar scroll rect whose horizontal drags move the selection marker and switch to the
/// neighbouring tab.
/// </summary>
public class DragSelectionScrollRect : ScrollRect {
	#region Inspector Variables
	[SerializeField] private PageDragTab[] categories;
	[SerializeField] private TabSelectionMarker selectionMarker;

	[SerializeField] private float dragDistXPct = 0.5f;
	[SerializeField] private float dragVelThreshold = 200f;
	[SerializeField] private float selectionMarkerDragFactor = 0.2f;
	#endregion
	#region Private Variables
	private CanvasScaler cScaler;
	private int currentSelection;

	// Movement Logic
	private float dragDirectionThreshold = 50f; // px before detecting vertical vs horizontal swipe
	private float dragDistXThreshold; // px before detecting a dragging page event
	private Vector2 dragStartXPos = Vector2.zero;
	private Vector2 dragDelta = Vector2.zero; // current delta between start and end drag pos
	
	private bool dragXThresholdMet;
	private bool dragYThresholdMet;
	private float dragVel;

	private ScrollRect sRect;
	#endregion

	#region Start
	protected override void Start() {
		base.Start();
		sRect = GetComponent<ScrollRect>();
		cScaler = GetComponentInParent<CanvasScaler>();
		// The screen fraction is turned into reference units so it matches the unscaled drag
		// delta.
		dragDistXThreshold = UnscaleEventDelta(Screen.width * dragDistXPct);
	}
	#endregion

	#region Public Set Logic

	// useful to set category element when returning to a page
	public void SetCategoryInstantly(int selectedCategory) {
		currentSelection = selectedCategory;
		PageDragTab selectionImg = categories[selectedCategory];
		selectionMarker.SnapMarkerToTarget(selectionImg);
		// The toggle is turned on without marker animation, so the marker jumps straight to the
		// tab.
		selectionImg.toggle.isOn = true;
		for(int i = 0; i < categories.Length; ++i) {
			// The selected tab is made non-interactable so it cannot be selected twice.
			categories[i].SetInteractability(i != selectedCategory);
		}
	}

	public void SetCategoryOnClick(int newCategory) {
		categories[currentSelection].SetInteractability(true);
		categories[newCategory].SetInteractability(false);

		currentSelection = newCategory;

		selectionMarker.MoveMarkerToTarget(categories[newCategory]);
	}

	// Set the current touch/drag state
	private void SetCategoryOnDrag(int newCategory) {
		// Return since it's an error
		if (newCategory < 0 || newCategory >= categories.Length) {
			return;
		}

		// Already marked, resting on this 
		if (currentSelection == newCategory) {
			return;
		}

		categories[currentSelection].SetInteractability(true);
		categories[newCategory].toggle.isOn = true;
		categories[newCategory].SetInteractability(false);

		currentSelection = newCategory;

		selectionMarker.MoveMarkerToTarget(categories[newCategory]);
	}

	#endregion

	#region Touch Overrides
	public override void OnBeginDrag(PointerEventData eventData) {
		base.OnBeginDrag(eventData);
		if (selectionMarker.IsMarkerAnimating) {
			selectionMarker.StopRunningAnims();
		}
		dragVel = 0;
		dragDelta = Vector2.zero; // initializes the current drag delta to zero
		dragStartXPos = eventData.position; // initializes the current drag start pos
		dragXThresholdMet = false;
		dragYThresholdMet = false;
	}

    public override void OnDrag(PointerEventData eventData) {
		base.OnDrag(eventData);

		// Continue vertical scroll if initial drag was vertical
		if (dragYThresholdMet) {
			return;
		}

		// Calculate current distance and possible velocity
		dragDelta = UnscaleEventDelta(eventData.position - dragStartXPos);
		// Pixels per second from this frame's pointer movement only, so it reflects the flick at
		// release.
		dragVel = eventData.delta.x / Time.deltaTime;

		// Check if horizontal
		if (Mathf.Abs(dragDelta.x) > dragDirectionThreshold && !dragXThresholdMet) {
			dragXThresholdMet = true;
		}
		else if (dragXThresholdMet) {
			// Once a drag is horizontal, vertical scrolling is turned off for the rest of the
			// gesture.
			vertical = false;
		}

		// Check if vertical
		if (Mathf.Abs(dragDelta.y) > dragDirectionThreshold && !dragYThresholdMet && !dragXThresholdMet) {
			dragYThresholdMet = true;
			// A vertical drag sends the marker back to its tab, and later moves in this drag only
			// scroll.
			selectionMarker.MoveMarkerToCurrentParent(0.5f);
		}
		else if (dragYThresholdMet) {
			return;
		}

		// Dragging past the first or last tab shrinks the marker from its far side instead of
		// sliding it: a 200 unit overdrag shrinks it by 10.
		if ((dragDelta.x > 0 && currentSelection == 0) || (dragDelta.x < 0 && currentSelection == categories.Length - 1)) {
			selectionMarker.SetPivotX(dragDelta.x < 0 ? 1 : 0);
			selectionMarker.SetSizeDeltaX(-Mathf.Abs(dragDelta.x * 0.05f));//rubberbanding effect
		}
		else {
			// default dragging
			// marker slides with drag
			// section has not reached edge
			selectionMarker.SetAnchoredPosX(-dragDelta.x * selectionMarkerDragFactor);
		}
	}

	public override void OnEndDrag(PointerEventData eventData) {
		base.OnEndDrag(eventData);
		// Current drag was vertical, data has been reset and scroll returned.
		if (dragYThresholdMet) {
			return;
		}

		// Already displacing marker
		if ((Mathf.Abs(dragDelta.x) >= dragDistXThreshold) || Mathf.Abs(dragVel) >= dragVelThreshold) {
			// Dragging left (negative x) moves to the next tab, dragging right to the previous
			// one.
			if (dragDelta.x < 0 && currentSelection < categories.Length - 1) {
				SetCategoryOnDrag(currentSelection + 1);
			}
			else if (dragDelta.x > 0 && currentSelection > 0) {
				SetCategoryOnDrag(currentSelection - 1);
			}
			else {
				selectionMarker.MoveMarkerToCurrentParent();
			}
		}
		else {
			selectionMarker.MoveMarkerToCurrentParent();
		}

		if (!vertical) {
			// Vertical scrolling is turned back on after every drag that reached this point.
			vertical = true;
		}
	}

	// convert point deltas to page space values
	private float UnscaleEventDelta(float vec) {
		Vector2 refRes = cScaler.referenceResolution;
		Vector2 res = new Vector2(Screen.width, Screen.height);
		float scaleW = res.x / refRes.x;
		float scaleH = res.y / refRes.y;
		// Matches the scaler's width/height blend: 2160 px wide against a 1080 reference with
		// match 0 gives a factor of 2.
		float scaleFactor = Mathf.Lerp(scaleW, scaleH, cScaler.matchWidthOrHeight);
		return vec / scaleFactor;
	}

	private Vector2 UnscaleEventDelta(Vector2 vec) {
		Vector2 refRes = cScaler.referenceResolution;
		Vector2 res = new Vector2(Screen.width, Screen.height);
		float scaleW = res.x / refRes.x;
		float scaleH = res.y / refRes.y;
		float scaleFactor = Mathf.Lerp(scaleW, scaleH, cScaler.matchWidthOrHeight);
		return vec / scaleFactor;
	}
	#endregion
}
