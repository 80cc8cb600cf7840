/*
 * Fans the hand's slots out from an anchor point in the corner of the camera view. Init must run
 * first: it places the layout and parents every slot under slotParent, and UpdateLayout then gives
 * each slot its position, rotation and scale.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The true argument makes any reference to this class a compile error.
/// </summary>
[System.Obsolete("Deprecated in favor of HandCollapsedLayoutAsset", true)]
public class HandFanCollapsedLayout : HandLayout
{
	public Vector2 normalizedOffset = new Vector2(-0.05f, 0.05f);
	public float distanceFromCamera = 45.0f;

	public float initialRotation = 25.0f;
	public float initialPosition = 3.0f;
	public float rotationDelta = 10.0f;
	public Vector2 positionDelta = new Vector2(1.0f, -1.0f);

	public override void SetFilter(HandFanController.FilterType filterType)
	{
	}

	public override void ScrollTo(HandCardSlot slot, System.Collections.Generic.List<HandCardSlot> allSlots)
	{
	}

	public override void Init(System.Collections.Generic.List<HandCardSlot> slots)
	{
		base.Init(slots);

		// SetParent keeps world position by default. Detaching the slots before this transform
		// moves, then reattaching them, leaves each slot where it was on screen.
		foreach(HandCardSlot slot in slots)
		{
			slot.transform.SetParent(null);
		}

		CameraAnchorPoints.AnchorPoint anchorPoint = layoutController.handController.playerID == PlayerID.LOCAL
			                                             ? CameraAnchorPoints.AnchorPoint.BOTTOM_RIGHT
			                                             : CameraAnchorPoints.AnchorPoint.TOP_RIGHT;
		transform.position = MonoSingleton<MatchManager>.instance.cam.anchorPoints.GetPoint(anchorPoint,
			distanceFromCamera, normalizedOffset);
		transform.rotation = MonoSingleton<MatchManager>.instance.cam.mainCamera.transform.rotation;

		layoutController.slotParent.transform.localPosition = new Vector3(0, 0, 0);
		layoutController.slotParent.transform.localEulerAngles = new Vector3(0, 0, 90);
		foreach(HandCardSlot slot in slots)
		{
			DOTween.Kill(slot.transform);
			slot.transform.SetParent(layoutController.slotParent.transform);
		}
	}

	public override void Init(HandCardSlot slot)
	{
		slot.transform.SetParent(layoutController.slotParent.transform);
		slot.transform.localPosition = Vector3.zero;
	}

	public override void UpdateLayout(System.Collections.Generic.List<HandCardSlot> slots)
	{

		int i = 0;
		Vector3 pos = new Vector3(0, initialPosition, 0);
		float rotation = initialRotation;

		foreach(HandCardSlot slot in slots)
		{
			slot.SetTransform(pos, Quaternion.Euler(new Vector3(0, 0, 270 - rotation)),
				new Vector3(slotScale, slotScale, 1f)); ;
			
			// Only the first seven placements advance the pose, so slots 0 to 7 get distinct poses
			// and any later slot shares slot 7's. With rotation 25 and delta 10, the Z angles run
			// 245, 255 and so on up to 315.
			if(i < 7)
			{
				rotation -= rotationDelta;
				pos.y += positionDelta.x;
				pos.x += positionDelta.y;
				pos.z += Card3D.cardDepth;
			}
			i++;
		}
	}
}
