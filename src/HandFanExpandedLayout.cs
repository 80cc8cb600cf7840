/*
 * Lays out hand card slots on a circular arc around a slot parent that sits a radius below the
 * bottom camera anchor for the local player, or above the top anchor for the opponent. Scrolling
 * rotates that parent about z using a velocity that slows down over time and is kept within bounds
 * that spring back at the edges; the bounds come from the card count and from screen padding
 * projected onto the arc. While laying out, it records the reversed indices where the energy and
 * trainer groups end so that SetFilter can scroll to them. DOTween moves lower and raise the whole
 * hand.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

/// <summary>
/// The true flag makes any use of this type a compile error, so it is kept only as existing code.
/// </summary>
[Obsolete("Deprecated", true)]
public class HandFanExpandedLayout : HandLayout
{
	[Header("Positioning")]
	public float radius = 10f;

	public float angleMargin = 15f;

	public float minAngleRangeLeft = 10f;

	public float minAngleRangeRight = 10f;

	public float maxAngleRange = 20f;

	public float offsetRightSide;

	public float distanceFromCamera = 45f;

	public Vector2 normalizedOffset = new Vector2(0f, 0f);

	public float lowerDistanceInWorld = 10f;

	/// <summary>
	/// When true, RaiseHand does nothing, so a lowered hand stays down; Init and Close reset it.
	/// </summary>
	public bool holdDown;

	public float paddingMax;

	public float paddingMin;

	[Header("Scrolling")]
	public float scrollSpeed = 1f;

	public float scrollDeceleration = 0.1f;

	public float elasticTolerance = 10f;

	public float elasticTension = 0.1f;

	public bool sortable = true;

	/// <summary>
	/// Target z rotation of the slot parent, which the actual rotation eases toward each frame.
	/// </summary>
	private Vector3 targetRotation = Vector3.zero;

	private Vector3 correctPosition = Vector3.zero;

	private float currentVel;

	private float rotationClampMin;

	private float rotationClampMax;

	/// <summary>
	/// Reversed slot indices where the trainer and energy groups end, written by UpdateLayout and
	/// used by SetFilter.
	/// </summary>
	private int trainerI;

	private int energyI;

	private bool dragging;

	private TweenerCore<Vector3, Vector3, VectorOptions> moveTween;

	private int currentNumberOfCards;

	/// <summary>
	/// A right-side offset both widens the right bound and lowers the card count at which scrolling
	/// begins from 4 to 3.
	/// </summary>
	public bool avoidingFocusedCard => offsetRightSide != 0f;

	protected virtual void Update()
	{
		UpdateScroll();
	}

	[ContextMenu("Recalculate Bounds")]
	public void RecalcWithCurrentNumCards()
	{
		RecalculateBounds(currentNumberOfCards);
	}

	public override void Init(List<HandCardSlot> slots)
	{
		holdDown = false;
		base.Init(slots);
		// Slots are detached before the parent is moved and rotated so they do not move with it;
		// then their running tweens are stopped and they are reattached under the parent.
		foreach (HandCardSlot slot in slots)
		{
			slot.transform.SetParent(null);
		}
		UpdateAnchorPosition();
		bool isLocal = layoutController.handController.playerID == PlayerID.LOCAL;
		layoutController.slotParent.transform.localPosition = (isLocal ? new Vector3(0f, 0f - radius, 0f) : new Vector3(0f, radius, 0f));
		layoutController.slotParent.transform.localRotation = (isLocal ? Quaternion.Euler(0f, 0f, 90f) : Quaternion.Euler(0f, 0f, -90f));
		foreach (HandCardSlot slot2 in slots)
		{
			DOTween.Kill(slot2.transform);
			slot2.transform.SetParent(layoutController.slotParent);
		}
	}

	public override void Init(HandCardSlot slot)
	{
		holdDown = false;
		slot.transform.SetParent(layoutController.slotParent);
		// A new slot starts at the arc point for angle 0, one radius along the parent's local x
		// axis.
		slot.transform.localPosition = new Vector3(radius, 0f, 0f);
		slot.transform.localScale = new Vector3(slotScale, slotScale, slotScale);
	}

	public override void Close()
	{
		holdDown = false;
		base.Close();
		KillMoveTween();
	}

	private void UpdateScroll()
	{
		if (!open || layoutController.handController.playerID != 0)
		{
			return;
		}
		Vector3 currentAngles = layoutController.slotParent.localEulerAngles;
		// The resting range is 90 minus clampMin up to 90 plus clampMax: clampMin 20 and clampMax
		// 30 give 70 to 120 degrees.
		float restMin = (0f - rotationClampMin) + 90f;
		float restMax = rotationClampMax + 90f;
		// Once the rotation is within 0.01 of the target, the velocity is zero and the angle is
		// inside the range, it snaps to the target and stops integrating.
		if (Vector3.Distance(currentAngles, targetRotation) < 0.01f && Mathf.Approximately(currentVel, 0f) && currentAngles.z > restMin && currentAngles.z < restMax)
		{
			layoutController.slotParent.localEulerAngles = targetRotation;
			return;
		}
		float deltaZ = currentVel * Time.deltaTime * scrollSpeed;
		float unclampedZ = targetRotation.z + deltaZ;
		// The target may pass the resting range by at most elasticTolerance degrees on either
		// side.
		targetRotation.z = MathLannoLix.ClampAngle(unclampedZ, restMin - elasticTolerance, restMax + elasticTolerance);
		layoutController.slotParent.localEulerAngles = Vector3.Lerp(currentAngles, targetRotation, Time.deltaTime * 15f);
		// While dragging, velocity is cleared after each frame, so the target only moves by the
		// amount the drag sets for that frame.
		if (dragging)
		{
			currentVel = 0f;
			return;
		}
		if (unclampedZ > restMax)
		{
			// The pull back grows with how far past the range the target went, capped at the full
			// elasticTension: with tolerance 10, going 5 past gives 0.5, and a tension of 0.1
			// moves the target back 0.05 degrees.
			float overshoot = Mathf.Min(1f, (unclampedZ - restMax) / elasticTolerance);
			targetRotation.z -= overshoot * elasticTension;
		}
		else if (unclampedZ < restMin)
		{
			float overshoot = Mathf.Min(1f, (restMin - unclampedZ) / elasticTolerance);
			targetRotation.z += overshoot * elasticTension;
		}
		// Velocity drops by scrollDeceleration per second in proportion, and it snaps to zero once
		// its magnitude is 0.1 or less.
		currentVel = ((Mathf.Abs(currentVel) > 0.1f) ? (currentVel * (1f - scrollDeceleration * Time.deltaTime)) : 0f);
	}

	public override void UpdateLayout(List<HandCardSlot> slots)
	{
		UpdateAnchorPosition();
		Vector3 position = default(Vector3);
		position.x = 0f;
		position.y = 0f;
		position.z = 0f;
		Quaternion rotation = Quaternion.identity;
		// The start angle centres the fan on 0: with 3 slots and a margin of 15 the angles are
		// -15, 0 and 15.
		float angle = (0f - angleMargin) * slots.Count / 2f + angleMargin / 2f;
		bool passedEnergy = false;
		bool passedTrainer = false;
		int reverseIndex = slots.Count;
		foreach (HandCardSlot slot in slots)
		{
			position.x = radius * Mathf.Cos(Mathf.Deg2Rad * angle);
			position.y = radius * Mathf.Sin(Mathf.Deg2Rad * angle);
			if (layoutController.handController.playerID == PlayerID.LOCAL)
			{
				rotation = Quaternion.Euler(new Vector3(0f, 0f, 270f + angle));
			}
			else
			{
				rotation = Quaternion.Euler(new Vector3(0f, 180f, 90f - angle));
			}
			slot.SetTransform(position, rotation, Vector3.one * slotScale);
			angle += angleMargin;
			// Each later slot is pushed one card depth further on z so that overlapping cards
			// stack in a fixed order.
			position.z += Card3D.cardDepth;
			if (sortable)
			{
				// reverseIndex counts down from the slot count; the first slot that is not energy
				// sets energyI, and a later slot that is not trainer sets trainerI. For [E, E, T,
				// D] this gives energyI 2 and trainerI 1.
				if (!passedEnergy && slot.type != HandFanController.FilterType.ENERGY)
				{
					passedEnergy = true;
					energyI = reverseIndex;
				}
				else if (passedEnergy && !passedTrainer && slot.type != HandFanController.FilterType.TRAINER)
				{
					passedTrainer = true;
					trainerI = reverseIndex;
				}
			}
			reverseIndex--;
		}
		currentNumberOfCards = slots.Count;
		RecalculateBounds(slots.Count);
	}

	private void UpdateAnchorPosition()
	{
		bool isLocal = layoutController.handController.playerID == PlayerID.LOCAL;
		this.transform.rotation = MonoSingleton<MatchManager>.instance.cam.mainCamera.transform.rotation;
		CameraAnchorPoints.AnchorPoint anchorPoint = ((!isLocal) ? CameraAnchorPoints.AnchorPoint.TOP : CameraAnchorPoints.AnchorPoint.BOTTOM);
		this.transform.position = (correctPosition = MonoSingleton<MatchManager>.instance.cam.anchorPoints.GetPoint(anchorPoint, distanceFromCamera, normalizedOffset));
	}

	private void RecalculateBounds(int numberOfSlots)
	{
		int minScrollableCount = (avoidingFocusedCard ? 3 : 4);
		// With too few cards there is no scroll range, and the fan is just centred on the middle
		// index.
		if (numberOfSlots < minScrollableCount)
		{
			rotationClampMin = 0f;
			rotationClampMax = 0f;
			ScrollTo(numberOfSlots / 2);
			return;
		}
		// The arc edge is projected to the screen, and the padding-adjusted half-width divided by
		// that x gives a cosine; acos turned into degrees gives how much of the fan already fits
		// on screen at each side.
		float radiusScreenX = MonoSingleton<MatchManager>.instance.cam.mainCamera.WorldToScreenPoint(layoutController.slotParent.position + new Vector3(radius, 0f, 0f)).x;
		float cosMax = (Screen.width / 2f - paddingMax) / radiusScreenX;
		float cosMin = (Screen.width / 2f - paddingMin) / radiusScreenX;
		float minAngleOffset = 90f - Mathf.Acos(cosMin) * 57.29578f;
		float maxAngleOffset = 90f - Mathf.Acos(cosMax) * 57.29578f;
		// Both bounds start at half the fan's angular width (15 times 6 over 2 gives 45), then
		// lose the visible angle, capped at maxAngleRange, and are kept at or above their side
		// minimums.
		rotationClampMin = (rotationClampMax = angleMargin * numberOfSlots / 2f);
		rotationClampMax += offsetRightSide;
		rotationClampMin -= Mathf.Min(minAngleOffset, maxAngleRange);
		rotationClampMin = Mathf.Max(rotationClampMin, minAngleRangeLeft);
		rotationClampMax -= Mathf.Min(maxAngleOffset, maxAngleRange);
		rotationClampMax = Mathf.Max(rotationClampMax, minAngleRangeRight);
	}

	public void SetVel(float vel)
	{
		currentVel = vel;
	}

	public void OnDragStart()
	{
		dragging = true;
	}

	public void OnDragStop()
	{
		dragging = false;
	}

	public override void SetFilter(HandFanController.FilterType filterType)
	{
		int cardI = 0;
		// Filters other than TRAINER and ENERGY scroll to index 0, which is the start of the
		// resting range.
		if (filterType == HandFanController.FilterType.TRAINER)
		{
			cardI = trainerI;
		}
		else if (filterType == HandFanController.FilterType.ENERGY)
		{
			cardI = energyI;
		}
		ScrollTo(cardI);
	}

	public override void ScrollTo(HandCardSlot slot, List<HandCardSlot> allSlots)
	{
		for (int i = 0; i < allSlots.Count; i++)
		{
			if (slot == allSlots[i])
			{
				// Slot positions are reversed to match the reversed indices used for scrolling.
				ScrollTo(allSlots.Count - 1 - i);
			}
		}
	}

	private void ScrollTo(int cardI)
	{
		// Index 0 maps to the lower resting bound, and each index adds one margin: with clampMin
		// 20 and a margin of 15, index 2 targets 100 degrees.
		targetRotation.z = 90f - rotationClampMin + cardI * angleMargin;
		currentVel = 0f;
	}

	public void LowerHand(float lowerDistanceOverride = 0f)
	{
		// The move starts from the current position, so a lower during a running tween starts from
		// wherever the hand is at that moment.
		Vector3 endValue = this.transform.position + new Vector3(0f, 0f, (lowerDistanceOverride != 0f) ? (0f - lowerDistanceOverride) : (0f - lowerDistanceInWorld));
		KillMoveTween();
		moveTween = this.transform.DOMove(endValue, 0.3f);
	}

	public void RaiseHand()
	{
		if (!holdDown)
		{
			KillMoveTween();
			// Returns to the anchor position last computed by UpdateAnchorPosition.
			moveTween = this.transform.DOMove(correctPosition, 0.3f);
		}
	}

	private void KillMoveTween()
	{
		if (moveTween != null)
		{
			moveTween.Kill();
			moveTween = null;
		}
	}
}
