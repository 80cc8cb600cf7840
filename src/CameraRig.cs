/*
 * Routes camera requests to preset cameras indexed by state and to dynamic cameras moved to a
 * focal point, gated by a stack-based owner scheme. A new owner pushes the previous one and
 * releasing pops it back, so nested users restore each other in reverse order. SetCameraState is
 * ignored unless the caller is the current owner or nobody owns the rig; SetDynamicCamera has no
 * such check.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using LANNOLIX.Coroutines;

public class CameraRig : MonoBehaviour
{
    public enum CameraState
    {
        STANDARD,
        OPEN_HAND,
        STADIUM,
        BENCH,
        OPPONENT,
        PLUSHY_PLAYER,
        PLUSHY_OPPONENT,
        ACTIVE_PLAYER,
        PLAYER,
        CARDFOCUS,
        PRIZES_PLAYER,
        PRIZES_OPPONENT,
        TOKEN_PLAYER,
        TOKEN_OPPONENT
    }

    public enum DynamicState
    {
        CARD_FOCUS,
        NONE
    }

    public enum CameraTransition
    {
        MOVE,
        CUT
    }

    /**
	 * Motion curve types
	 **/
    public enum CameraTweenAmount { SIN, CUBIC, QUADRATIC, QUINTIC }
    public enum CameraTweenType { LINEAR, EASE_IN, EASE_OUT, EASE_IN_OUT }

    [Header("References")]
    public Camera mainCamera;
    public Camera cardCamera;
    public CameraAnchorPoints anchorPoints;

    [Header("Camera Points")]
    [SerializeField]
    private Camera[] cameras = new Camera[] { };
    [SerializeField]
    private DynamicCamera[] dynamicCameras = new DynamicCamera[] { };

    [Header("Variables")]

    /**
	 * Default transition time for camera move motion transition
	 **/
    public float transitionDuration = 1f;
    public CameraTweenType tweenType = CameraTweenType.EASE_IN_OUT;
    public CameraTweenAmount tweenAmount = CameraTweenAmount.CUBIC;

    private ICameraOwner currentOwner;
    private Stack<ICameraOwner> pendingOwners = new Stack<ICameraOwner>();

    void Awake()
    {
        anchorPoints = new CameraAnchorPoints(mainCamera);
    }

    void Start()
    {
        ManagerSingleton<InteractionManager>.instance.targetCamera = mainCamera;
    }

	public bool isCurrentOwner(ICameraOwner user) {
		// A null current owner counts as unowned, so any caller, including a null user, passes.
		return currentOwner == null || user == currentOwner;
	}

	public void GainOwnership(ICameraOwner newOwner) {
		if(currentOwner == newOwner) {
			return;
		}

		// A caller already waiting on the stack is ignored, so it is never stacked twice.
		foreach(ICameraOwner pending in pendingOwners) {
			if(pending == newOwner) {
				return;
			}
		}

		// The previous owner is pushed even when it is null, so popping back to the bottom
		// restores the unowned state.
		pendingOwners.Push(currentOwner);
		currentOwner = newOwner;
	}

	public void ReleaseOwnership(ICameraOwner oldOwner) {
		if(currentOwner == oldOwner) {
			// A release by a non-current owner does nothing, leaving a waiting owner on the stack.
			currentOwner = pendingOwners.Count > 0 ? pendingOwners.Pop() : null;
		}
	}

	public void SetCameraState(CameraState state, CameraTransition transition = CameraTransition.MOVE, ICameraOwner user = null) {
		if(!isCurrentOwner(user)) {
			return;
		}

        // The enum value is used as the array index, so cameras must follow CameraState order with
        // an entry for each state used.
        Camera v = cameras[(int)state];
        ShowCamera(v, transition);
    }

    public void SetDynamicCamera(DynamicState state, Vector3 focalPoint, CameraTransition transition = CameraTransition.MOVE) {
        DynamicCamera v = dynamicCameras[(int)state];
        v.cameraHolder.position = focalPoint;
        ShowCamera(v.camera, transition);
    }

    private void ShowCamera(Camera targetCamera, CameraTransition transition) {
    }
}

[Serializable]
public class DynamicCamera
{
    public Transform cameraHolder;
    public Camera camera;
}
