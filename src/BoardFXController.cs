/*
 * FX controller for board effects that maps points in board space onto a background plane found by
 * name. InitializePlaneBackground must run before TranslatePosition, because translation reads the
 * plane collider's transform and bounds. ConvertPositionsToRender sends every render position
 * through that mapping, and removal returns events to the shared "FX" pool.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.Playables;

public class BoardFXController : FXController
{
	protected Vector3 _currentBoardTouchPosition;

	protected Collider _planeBackground;

	private PlayableDirector _playableDirector;

	[HideInInspector]
	public Vector3 _boardExtents { get; set; }

	public override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Leaves _planeBackground unchanged when no child named "Plane_Background" exists.
	/// </summary>
	public void InitializePlaneBackground(GameObject parentObject)
	{
		Transform planeTransform = _CoreUtils.FindTransformChildByName(parentObject, "Plane_Background");
		if (planeTransform)
		{
			_planeBackground = planeTransform.GetComponent<Collider>();
		}
	}

	/// <summary>
	/// Both axes are normalised against _boardExtents.z. Board z maps onto plane y, and plane z is
	/// kept. Example: extents.z = 5, hit.x = 0 gives fraction 0.5, so x = center + size*0.5 -
	/// extent = plane center.
	/// </summary>
	public Vector3 TranslatePosition(Vector3 hitPoint)
	{
		Vector3 planePosition = Vector3.zero;
		float offsetX = _boardExtents.z + hitPoint.x;
		float offsetZ = _boardExtents.z + hitPoint.z;
		float fractionX = offsetX / (_boardExtents.z * 2f);
		float fractionZ = offsetZ / (_boardExtents.z * 2f);
		planePosition.x = _planeBackground.transform.position.x + (_planeBackground.bounds.size.x * fractionX - _planeBackground.bounds.extents.x);
		planePosition.y = _planeBackground.transform.position.y + (_planeBackground.bounds.size.y * fractionZ - _planeBackground.bounds.extents.y);
		planePosition.z = _planeBackground.transform.position.z;
		return planePosition;
	}

	/// <summary>
	/// Despawns into the FXManager pool root, then removes the event from the tracked list.
	/// </summary>
	public override void RemoveFXEvent(FXEvent evt)
	{
		PoolManager.Pools["FX"].Despawn(evt.transform, ManagerSingleton<FXManager>.instance._FXPool.transform);
		_standardFXEventList.Remove(evt);
	}

	public override void ConvertPositionsToRender(ref Vector3 translatedPosition, Vector3 currentPosition)
	{
		translatedPosition = TranslatePosition(currentPosition);
	}
}
