/*
 * Lays out hand card slots on a circular arc around a parent transform, then scrolls the hand by
 * rotating that parent. ArrangeSlots places each slot at an evenly spaced angle, records the
 * reverse slot indices used by filter jumps, and then calls RecalculateBounds. RecalculateBounds
 * turns the screen padding into a pair of rotation clamps. UpdateScroll runs every frame from
 * HandleHandScrollResponse and reads DragVelocity, which the interaction classes write. It eases
 * the parent's z rotation toward targetRotation, lets it overshoot the clamps by up to
 * elasticTolerance, and pulls it back after release. ScrollTo and SetFilter set targetRotation
 * from those clamps, so the clamps must be computed first.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[CreateAssetMenu(fileName = "HandFanExpandedLayoutAsset", menuName = "HandLayout/Expanded Fan Layout", order = 0)]
public class HandFanExpandedLayoutAsset : HandLayoutAsset {
	
    [Header("Positioning")]
	[SerializeField] 
	private float radius = 10;
	[SerializeField] 
	private float angleMargin = 15;
	[SerializeField]
	private float minAngleRangeLeft = 10f;
	[SerializeField]
	private float minAngleRangeRight = 10f;
	[SerializeField]
	private float maxAngleRange = 20f;
	[SerializeField] 
	private float offsetRightSide = 0f;
	[SerializeField] 
	private float overlapTiltDegrees = 0f;

	[Header("Scrolling")]
	[SerializeField] 
	private float scrollSpeed = 1f;
	[SerializeField] 
	private float scrollDeceleration = 0.1f;
	[SerializeField] 
	private float elasticTolerance = 10f;
	[SerializeField] 
	private float elasticTension = 0.1f;
	[SerializeField] 
	private bool sortable = true;
	
	[SerializeField]
	private float paddingMax = 0f;
	
	[SerializeField]
	private float paddingMin = 0f;
	
	/// <summary>
	/// Rotation clamps in degrees, measured from the 90-degree rest angle; RecalculateBounds sets
	/// them and UpdateScroll and ScrollTo read them.
	/// </summary>
	[System.NonSerialized]
	private float rotationClampMin = 0f;
	
	[System.NonSerialized]
	private float rotationClampMax = 0f;
	
	/// <summary>
	/// Only its z component is used, as the rotation the slot parent eases toward.
	/// </summary>
	[System.NonSerialized] 
	private Vector3 targetRotation = Vector3.zero;

	/// <summary>
	/// Reverse slot indices (the first arranged slot is Count-1) at which the energy and trainer
	/// filters begin, in the form ScrollTo(int) expects.
	/// </summary>
	[System.NonSerialized] private int trainerI = 0;
	[System.NonSerialized] private int energyI = 0;

	/// <summary>
	/// A non-zero right offset lowers the slot threshold in RecalculateBounds and widens the right
	/// clamp.
	/// </summary>
	public bool avoidingFocusedCard => offsetRightSide != 0;

	/// <summary>
	/// Advances scrolling once per frame for as long as the coroutine keeps running.
	/// </summary>
	protected override IEnumerator HandleHandScrollResponse() {
		while (true) {
			UpdateScroll();
			yield return null;
		}
	}

	[ContextMenu("Recalculate Bounds")]
	public void RecalcWithCurrentNumCards() {
		RecalculateBounds(SlotCount);
	}
		
	/// <summary>
	/// Player1's parent sits radius below the origin and other players' parents sit radius above,
	/// so the arc curves toward the centre of the screen.
	/// </summary>
	protected override Vector3 SlotParentInitialPosition(PlayerID whichPlayer) {
		return whichPlayer != PlayerID.Player1
		           ? new Vector3(0, radius, 0)
		           : new Vector3(0, -radius, 0);
	}
	
	protected override Quaternion SlotParentInitialRotation(PlayerID whichPlayer) {
		return whichPlayer != PlayerID.Player1
		           ? Quaternion.Euler(0, 0, -90)
		           : Quaternion.Euler(0, 0, 90);
	}
	
	protected override void UpdateTransformOfAddedSlot(Transform slotTransform) {
		slotTransform.localPosition = new Vector3(radius, 0, 0);
		slotTransform.localScale    = new Vector3(slotScale, slotScale, slotScale);
	}
	
	private void UpdateScroll()
	{
		// Only Player1's hand scrolls.
		if(!IsActive || ParentController.handController.playerID != PlayerID.Player1) return;

		Vector3 currentAngles = ParentController.slotParent.localEulerAngles;

		// When preferred rotation boundaries are 0, all cards fit
		float preferredLowerBound = -rotationClampMin + 90;
		float preferredUpperBound = rotationClampMax + 90;
		
		// Settling requires all three checks: being near the target, zero velocity and lying
		// strictly inside the bounds. Then the angle is snapped and no further work is done this
		// frame.
		bool isWithinPosition = Vector3.Distance(currentAngles, targetRotation) < 0.01f;
		bool isVelocityZero = Mathf.Approximately(DragVelocity, 0);
		bool isWithinPadding = currentAngles.z > preferredLowerBound && currentAngles.z < preferredUpperBound;
		
		if (isWithinPosition && isVelocityZero && isWithinPadding)
		{
			ParentController.slotParent.localEulerAngles = targetRotation;
			return;
		}

		// DragVelocity is a fraction of screen width per drag event (set by the interaction
		// classes), scaled here by frame time and scrollSpeed.
		float velocityOffsetRotation = DragVelocity * Time.deltaTime * scrollSpeed;

		float desiredRotationZ = targetRotation.z + velocityOffsetRotation;
		
		
		// The target may go past the preferred bounds by up to elasticTolerance degrees, giving a
		// rubber-band overshoot.
		targetRotation.z = MathLannoLix.ClampAngle(desiredRotationZ, preferredLowerBound - elasticTolerance, preferredUpperBound + elasticTolerance);
		
		ParentController.slotParent.localEulerAngles = Vector3.Lerp(currentAngles, targetRotation, Time.deltaTime * 15);

		// While the finger is down, velocity is cleared each frame, so each drag event moves the
		// hand once. Inertia and pull-back start only after release.
		if (IsDragging)
		{
			DragVelocity = 0;
		}
		else
		{
			if (desiredRotationZ > preferredUpperBound)
			{
				// The pull-back grows with the unclamped overshoot and is capped at 1. For
				// example, upper bound 120, desired 125 and tolerance 10 give 0.5 × elasticTension
				// = 0.05 degrees per frame.
				float deltaDistance = Mathf.Min(1, (desiredRotationZ - preferredUpperBound) / elasticTolerance);
				targetRotation.z -= deltaDistance * elasticTension;
			}
			else if (desiredRotationZ < preferredLowerBound)
			{
				float deltaDistance = Mathf.Min(1, (preferredLowerBound - desiredRotationZ) / elasticTolerance);
				targetRotation.z += deltaDistance * elasticTension;
			}
			
			// Exponential decay; scrollDeceleration 0.1 at 60 fps multiplies velocity by about
			// 0.998 per frame. Speeds under 0.1 stop outright.
			DragVelocity = Mathf.Abs(DragVelocity) > 0.1f ? DragVelocity * (1 - scrollDeceleration * Time.deltaTime) : 0;
		}
	}

	protected override void ArrangeSlots(IReadOnlyList<HandCardSlot> slots) {
		// Centres the fan on angle 0. For example, 5 slots with a 15-degree margin give -30, -15,
		// 0, 15 and 30.
		float angle = (angleMargin * -slots.Count / 2) + (angleMargin / 2);
		bool foundEnergySegment = false, foundTrainerSegment = false;
		int i = slots.Count - 1;
		foreach(HandCardSlot slot in slots) {
			var position = new Vector3(
				radius * Mathf.Cos(Mathf.Deg2Rad * angle),
				radius * Mathf.Sin(Mathf.Deg2Rad * angle),
				0
			);
			// Player1 cards get z 270+angle so they face outward from the arc; other players are
			// flipped 180 degrees around y and mirrored.
			Quaternion rotation = Quaternion.Euler(
				ParentController.handController.playerID == PlayerID.Player1
					? new Vector3(0, 0, 270 + angle)
					: new Vector3(0, 180, 90 - angle));
			rotation *= Quaternion.Euler(0, overlapTiltDegrees, 0);
			
			slot.SetTransform(position, rotation, new Vector3(slotScale, slotScale, slotScale));
            angle += angleMargin;
            position.z += Card3D.cardDepth;

            // energyI takes the index of the first slot that is not ENERGY. trainerI takes the
            // index of the next slot after it that is not TRAINER.
            if (sortable) {
	            if (!foundEnergySegment && slot.type != HandFanController.FilterType.ENERGY) {
		            foundEnergySegment = true;
		            energyI = i;
	            } else if (foundEnergySegment && !foundTrainerSegment && slot.type != HandFanController.FilterType.TRAINER) {
		            foundTrainerSegment = true;
		            trainerI = i;
	            }
            }
            
            i--;
		}
		
		RecalculateBounds(SlotCount);
	}

	protected override CameraAnchorPoints.AnchorPoint GetAnchorPointForPlayer(PlayerID whichPlayer) {
		return whichPlayer == PlayerID.Player1
		?  CameraAnchorPoints.AnchorPoint.BOTTOM
		:  CameraAnchorPoints.AnchorPoint.TOP;
	}

	/// <summary>
	/// Below 4 slots (3 with a right offset) the clamps are zeroed and the hand is scrolled to
	/// index 0.
	/// </summary>
	private void RecalculateBounds(int numberOfSlots) {
		int threshold = avoidingFocusedCard ? 3 : 4;
		if (numberOfSlots < threshold) {
			rotationClampMin = 0;
			rotationClampMax = 0;
			ScrollTo(0);
			return;
		}
		
		Vector3 transformLocation = ParentController.slotParent.position;
		// Screen x of the point one radius to the right of the slot parent, used as the unit of
		// the ratios below.
		float numPixelsFromCameraToTransformInXCoordinate = MonoSingleton<MatchManager>.instance.cam.mainCamera.WorldToScreenPoint(transformLocation + new Vector3(radius, 0, 0)).x;
		
		// Constant: w/ cos constant convert distance from center of screen to ypos of point at end of overlapping circle to be in line with padding (pixels)
		float constantIncreasedFromOne = (Screen.width / 2f - paddingMax) / numPixelsFromCameraToTransformInXCoordinate;
		float constantIncreasedFromOne2 = (Screen.width / 2f - paddingMin) / numPixelsFromCameraToTransformInXCoordinate;
		
		// Find angle of increase to translate the ypos to world degrees instead of normalized cos value
		// radius of circle is 1 in this case
		float angleMinZInDegrees = 90f - Mathf.Acos(constantIncreasedFromOne2) * Mathf.Rad2Deg;
		// These ratios must lie in [-1, 1], or Acos returns NaN.
		float angleMaxZInDegrees = 90f - Mathf.Acos(constantIncreasedFromOne) * Mathf.Rad2Deg;
		
		// Half the fan's angular width. For example, 6 slots × 15 / 2 = 45 degrees.
		float totalDegreesToLerpInLocalSlotParentRotation = angleMargin * numberOfSlots / 2;
		
		rotationClampMin = rotationClampMax = totalDegreesToLerpInLocalSlotParentRotation;
		
		rotationClampMax += offsetRightSide;
		
		// Each clamp is half the width minus the padding angle (capped at maxAngleRange), with a
		// floor of the side's minimum. For example, 45 - 12 = 33, and max(33, 10) stays 33.
		rotationClampMin = rotationClampMin - Mathf.Min(angleMinZInDegrees, maxAngleRange);
		rotationClampMin = Mathf.Max(rotationClampMin, minAngleRangeLeft);
		
		rotationClampMax = rotationClampMax - Mathf.Min(angleMaxZInDegrees, maxAngleRange);
		rotationClampMax = Mathf.Max(rotationClampMax, minAngleRangeRight);
	}

	public void SetVel(float vel) => DragVelocity = vel;

	/// <summary>
	/// Filters other than TRAINER and ENERGY scroll to index 0.
	/// </summary>
	public override void SetFilter(HandFanController.FilterType filterType) {
		int cardI = 0;
		if (filterType == HandFanController.FilterType.TRAINER) {
			cardI = trainerI;
		} else if (filterType == HandFanController.FilterType.ENERGY) {
			cardI = energyI;
		}

		ScrollTo(cardI);
	}

	/// <summary>
	/// Converts the slot's list position to the reverse index that ArrangeSlots records. A slot not
	/// in HandSlots causes no scroll.
	/// </summary>
	public override void ScrollTo(HandCardSlot slot) {
		for (int i = 0; i < HandSlots.Count; i++) {
			if (slot == HandSlots[i]) {
				ScrollTo(HandSlots.Count - 1 - i);
				return;
			}
		}
	}
	
	
	private void ScrollTo(int cardI) {
		// Index 0 targets the lower bound. For example, clampMin 33, cardI 2 and margin 15 give 90
		// - 33 + 30 = 87 degrees.
		targetRotation.z = 90 - rotationClampMin + cardI * angleMargin;
		DragVelocity = 0;
		StartHandScrollUpdateRoutine(ParentController);
	}

}
