/*
 * Component holding camera, board and background references plus settings for fitting a background
 * quad to a camera view.
 */
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes this component's Unity messages run in the editor as well as in play
/// mode.
/// </summary>
[ExecuteInEditMode]
public class AlignQuadToFrustrum : MonoBehaviour
{
	[SerializeField]
	private Camera _localCamera;

	private Transform _leftEdge;

	private Transform _rightEdge;

	private Camera _boardCam;

	private BoardFXController _boardFXController;

	private Board3dViewController _board3DViewController;

	private Collider _planeBackground;

	private Vector3 _boardExtents;

	public bool _allowBoardSides = true;

	public float _planeDistanceToCam = 10f;
}
