/*
 * Drives the avatar profile camera and the avatar's spin. Awake reads focal-point targets once
 * from named child transforms of the male and female anchor objects. MoveToFocalPoint picks the
 * set for the current gender, and a coroutine eases the camera there. LateUpdate turns a
 * horizontal click-drag into yaw on the avatar holder, with a trailing value that keeps easing
 * after release, and IE_RotateAvatar restores the default heading. _canRotate gates dragging and
 * is set only when a camera move or an orientation reset finishes, while inherited node
 * translations run on a shared coroutine host and later return the camera to the current focal
 * point.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AppManager;
using UnityEngine;

public class AvatarProfileCameraController : AvatarBaseCameraController {

    /// <summary>
    /// Rotated by drags and resets. Initialize stores its starting yaw, which is the heading
    /// ResetCharacterOrientation returns to.
    /// </summary>
    private Transform _avatarTransformHolder;

    [SerializeField] private GameObject _malePositionObjects;
    [SerializeField] private GameObject _femalePositionObjects;

    private Vector3 _moveToPosition;
    private Quaternion _moveToOrientation;

    /// <summary>
    /// Focal-point targets for each gender, filled once by CreateMoveParameters.
    /// AssignMoveParameters reads them with the indexer, so a focal point absent here throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<CameraFocalPoints, MoveObjectParameters> _moveObjectParamsM
        = new Dictionary<CameraFocalPoints, MoveObjectParameters>();
    private Dictionary<CameraFocalPoints, MoveObjectParameters> _moveObjectParamsF
        = new Dictionary<CameraFocalPoints, MoveObjectParameters>();

    private bool _isActivated = false; // display the page and cameras visible
    private bool _isButtonPressed = false; //has the input button been pressed currently
    /// <summary>
    /// Seconds the eased camera move takes in IE_MoveToFocalPoint.
    /// </summary>
    private float _timeToTransition = 0.7f;
    /// <summary>
    /// _currentPositionY holds the live horizontal click coordinate, _previousPositionY trails it,
    /// and _originalPositionY is where the drag started. The avatar's yaw is the drag-start yaw
    /// plus original minus trailing.
    /// </summary>
    private float _currentPositionY;
    private float _previousPositionY;
    private float _originalPositionY;
    private bool _movingAvatar = false;

    /// <summary>
    /// Multiplier on the trailing lerp after release. It starts at 1 and grows each frame by
    /// _rotationDecaySpeed, so the coast speeds up until it settles.
    /// </summary>
    private float _rotationDecay;
    private float _rotateDeltaSpeed = 0.04f;
    private float _rotationDecaySpeed = 2.5f;

    private float _currentRotationMag;
    private float _currentEulerRotationY;
    private Vector3 _avatarOrientationVector = Vector3.zero;
    private bool _canRotate = false;
    private float _defaultAvatarOrientationY;
    private bool _canDrag = false;

    /// <summary>
    /// Starts at the enum's default value. MoveToFocalPoint returns early when asked for this same
    /// point, so a matching request does nothing.
    /// </summary>
    private CameraFocalPoints _currentFocalPoint;

    private Coroutine _moveToFocalPointCoroutine;
    private Coroutine _rotateAvatarCoroutine;

    public override void Awake() {
        base.Awake();

        CreateMoveParameters();
    }

    /// <summary>
    /// Must run before any drag or reset touches the holder. It stores the holder's current yaw as
    /// the default heading, then snaps the camera to the profile point.
    /// </summary>
    public void Initialize(Transform avatarHolder) {
        _avatarTransformHolder = avatarHolder;
        _defaultAvatarOrientationY = _avatarTransformHolder.eulerAngles.y;

        MoveToFocalPoint(CameraFocalPoints.Profile, true);
    }

    /// <summary>
    /// Uses Dictionary.Add, so a second call would throw on the duplicate keys; Awake calls it
    /// once. Each target is looked up by child name, such as Head or ProfileButton, under that
    /// gender's anchor object.
    /// </summary>
    public void CreateMoveParameters() {
        // MALE parameters//
        _moveObjectParamsM.Add(CameraFocalPoints.Original, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Original")));
        _moveObjectParamsM.Add(CameraFocalPoints.Overview, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "CenterOfMass")));
        _moveObjectParamsM.Add(CameraFocalPoints.Head, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Head")));
        _moveObjectParamsM.Add(CameraFocalPoints.Torso, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Torso")));
        _moveObjectParamsM.Add(CameraFocalPoints.Legs, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Legs")));
        _moveObjectParamsM.Add(CameraFocalPoints.Shoes, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Shoes")));
        _moveObjectParamsM.Add(CameraFocalPoints.CatchPhrase, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "CatchPhrase")));
        _moveObjectParamsM.Add(CameraFocalPoints.Versus, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Versus")));
        _moveObjectParamsM.Add(CameraFocalPoints.Victory, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "Victory")));
        _moveObjectParamsM.Add(CameraFocalPoints.Profile, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_malePositionObjects, "ProfileButton")));


        // FEMALE parameters//
        _moveObjectParamsF.Add(CameraFocalPoints.Original, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Original")));
        _moveObjectParamsF.Add(CameraFocalPoints.Overview, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "CenterOfMass")));
        _moveObjectParamsF.Add(CameraFocalPoints.Head, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Head")));
        _moveObjectParamsF.Add(CameraFocalPoints.Torso, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Torso")));
        _moveObjectParamsF.Add(CameraFocalPoints.Legs, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Legs")));
        _moveObjectParamsF.Add(CameraFocalPoints.Shoes, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Shoes")));
        _moveObjectParamsF.Add(CameraFocalPoints.CatchPhrase, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "CatchPhrase")));
        _moveObjectParamsF.Add(CameraFocalPoints.Versus, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Versus")));
        _moveObjectParamsF.Add(CameraFocalPoints.Victory, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "Victory")));
        _moveObjectParamsF.Add(CameraFocalPoints.Profile, new MoveObjectParameters(_CoreUtils.FindTransformChildByName(_femalePositionObjects, "ProfileButton")));

    }

    /// <summary>
    /// Enables input handling but leaves _canRotate false. Dragging stays off until a focal-point
    /// move or an orientation reset completes and sets it.
    /// </summary>
    public void Activate() {
        _isButtonPressed = false;
        _canRotate = false;
        _movingAvatar = false;
        _isActivated = true;
    }

    /// <summary>
    /// Snaps the camera to the overview point and the avatar back to its default yaw. Both land a
    /// couple of frames later, inside their coroutines.
    /// </summary>
    public void DeActivate() {
        _isActivated = false;
        _isButtonPressed = false;
        _canRotate = false;
        _movingAvatar = false;
        MoveToFocalPoint(CameraFocalPoints.Overview, true);

        ResetCharacterOrientation(true);
    }

    /// <summary>
    /// Stops any running rotation first, so two coroutines never write the holder's angles at once.
    /// </summary>
    public void ResetCharacterOrientation(bool snap = false) {
        if(_rotateAvatarCoroutine != null) {
            StopCoroutine(_rotateAvatarCoroutine);
            _rotateAvatarCoroutine = null;
        }

        _rotateAvatarCoroutine = StartCoroutine(IE_RotateAvatar(_defaultAvatarOrientationY, snap));
    }

    /// <summary>
    /// Works in three phases each frame. While the button is held it follows the drag, and after
    /// release it coasts until RotateAvatar reports done. When a click begins after DragEvent has
    /// set _canDrag, it records the drag baseline.
    /// </summary>
    public void LateUpdate() {

        if (_isActivated && _canRotate)
        {


            if (_isButtonPressed)
            {
                // The horizontal screen coordinate drives yaw.
                _currentPositionY = InputManager.ClickPosition().x;

                //on mouse up
                if (InputManager.IsClickUp())
                {
                    // Release switches to the coasting phase, and StepRotateAvatar is skipped on
                    // this frame.
                    _isButtonPressed = false;
                    _movingAvatar = true;
                    _rotationDecay = 1.0f;
                    _canDrag = false;
                }
                else
                {
                    StepRotateAvatar();
                }


                // The trailing value closes on the pointer at a rate that scales with the gap,
                // capped at 300. Example: a gap of 400 clamps to 300; at deltaTime 0.016 the lerp
                // factor is 0.016 × 0.04 × (300 × 0.016) ≈ 0.0031, so the trailing value moves
                // about 0.3% of the gap this frame.
                _currentRotationMag = Mathf.Clamp(Mathf.Abs(_currentPositionY - _previousPositionY), 0.0f, 300.0f);
                _previousPositionY = Mathf.Lerp(_previousPositionY, _currentPositionY, Time.deltaTime * _rotateDeltaSpeed * (_currentRotationMag * Time.deltaTime));
                // Returning here keeps the coast and new-click branches from running while the
                // button is held.
                return;
            }

            if (_movingAvatar) {
                if (RotateAvatar())
                {
                    _movingAvatar = false;
                }
                else
                {
                    // While coasting, the trailing value eases toward the pointer and the pointer
                    // eases back toward it. The growing decay multiplier speeds both until the
                    // offset drops within 1.
                    _currentRotationMag = Mathf.Abs(_currentPositionY - _previousPositionY);
                    
                    _previousPositionY = Mathf.Lerp(_previousPositionY, _currentPositionY, Time.deltaTime * _rotateDeltaSpeed * (_currentRotationMag * Time.deltaTime) * _rotationDecay);
                    _currentPositionY = Mathf.Lerp(_currentPositionY, _previousPositionY, Time.deltaTime * _rotationDecay);
                    // Example: at deltaTime 0.016, a decay of 1.0 becomes 1.0 + 1.0 × 0.016 × 2.5
                    // = 1.04.
                    _rotationDecay += (_rotationDecay * Time.deltaTime * _rotationDecaySpeed); 
                }

            }

            // A new drag starts only after DragEvent has set _canDrag. All three positions start
            // equal, so the avatar does not jump on the first frame.
            if(InputManager.IsClickBegin() && _canDrag)
            {
                _currentPositionY = InputManager.ClickPosition().x;
                _previousPositionY = _currentPositionY;
                _originalPositionY = _currentPositionY;
                _currentEulerRotationY = _avatarTransformHolder.eulerAngles.y;
                _isButtonPressed = true;
            }

        }
    }

    /// <summary>
    /// Cancels inherited node transitions and loads the gender-specific target. It then restarts
    /// the move coroutine, so only one move runs at a time.
    /// </summary>
    public void MoveToFocalPoint(CameraFocalPoints currentFocusPoint, bool snap = false) {
        if(_currentFocalPoint == currentFocusPoint) {
            return;
        }
        OverrideCameraNodeMoveTo();

        // currentFocusPoint cannot hold all the information needed to determine position and rotation, so we will assign it as a field
        AssignMoveParameters(currentFocusPoint);

        // Here it is assumed that position and rotation must at least move a little
        if (_moveToFocalPointCoroutine != null) {
            StopCoroutine(_moveToFocalPointCoroutine);
        }

        _moveToFocalPointCoroutine = StartCoroutine(IE_MoveToFocalPoint(snap));
    }

    /// <summary>
    /// These coroutines run on the shared coroutine host rather than on this component, so they
    /// must be stopped there. Reparenting with worldPositionStays true keeps the camera where it
    /// currently is.
    /// </summary>
    public void OverrideCameraNodeMoveTo() {
        //Sting Camera Stuff for the Avatar to overwrite
        if (_currentTransitioningCoroutine != null) {
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTransitioningCoroutine);
            _currentTransitioningCoroutine = null;
        }
        if (_currentTimeResetCoroutine != null) {
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTimeResetCoroutine);
            _currentTimeResetCoroutine = null;
        }
        _thisTransform.SetParent(_originalParent, true);
    }

    /// <summary>
    /// Reads the start pose from _localCamera and moves _thisTransform. Example: 0.35 s into the
    /// 0.7 s transition, the curve is evaluated at 0.5. On snap it waits two frames instead of
    /// easing.
    /// </summary>
    private IEnumerator IE_MoveToFocalPoint(bool snap) {

        if(!snap) {
            float initialTime = Time.time;
            float normalizedTime = 0.0f;
            float elapsedTime = 0.0f;

            Vector3 startPos = this._localCamera.transform.position;
            Quaternion startRot = this._localCamera.transform.rotation;

            while(elapsedTime < _timeToTransition) {
                normalizedTime = elapsedTime / _timeToTransition;
                _thisTransform.position = Vector3.Lerp(startPos, _moveToPosition, this._curve.Evaluate(normalizedTime));
                _thisTransform.rotation = Quaternion.Lerp(startRot, _moveToOrientation, this._curve.Evaluate(normalizedTime));
                elapsedTime = (Time.time - initialTime);
                yield return null;
            }
        } else {
            yield return null;
            yield return null;
        }

        //Finish the movement if we hit some imprecision flags in the above loop.
        _thisTransform.position = _moveToPosition;
        _thisTransform.rotation = _moveToOrientation;

        // Finishing a move is one of the two places that enable dragging.
        _canRotate = true;

        _moveToFocalPointCoroutine = null;
    }

    /// <summary>
    /// Throws if the key is missing from the chosen dictionary. A null entry leaves the target and
    /// _currentFocalPoint unchanged, so the following coroutine moves to the previous target.
    /// </summary>
    public void AssignMoveParameters(CameraFocalPoints currentFocusPoint) {
        MoveObjectParameters focalPoint = ManagerSingleton<AvatarManager>.instance.IsCurrentGenderMale() ? _moveObjectParamsM[currentFocusPoint] : _moveObjectParamsF[currentFocusPoint];

        if (focalPoint != null) {
            _currentFocalPoint = currentFocusPoint;
            _moveToPosition = focalPoint._moveObjectTransform.position;
            _moveToOrientation = focalPoint._moveObjectTransform.rotation;
        }

    }

    /// <summary>
    /// The vector is ignored. The event only arms the next click in LateUpdate to start a drag, and
    /// _canDrag is cleared on release and by IE_RotateAvatar.
    /// </summary>
    public void DragEvent(Vector2 vec) {
        _canDrag = true;
    }

    /// <summary>
    /// Example: a drag that started at x 500 with yaw 90, with the trailing value now at 450, gives
    /// yaw 90 + 50 = 140. A NaN result is replaced with 0.
    /// </summary>
    public void StepRotateAvatar() {
        float deltaY = _originalPositionY - _previousPositionY;
        _avatarOrientationVector.y = deltaY + _currentEulerRotationY;
        if (float.IsNaN(_avatarOrientationVector.y))
            _avatarOrientationVector.y = 0;
        _avatarTransformHolder.eulerAngles = _avatarOrientationVector;
    }

    /// <summary>
    /// Uses the same yaw formula as StepRotateAvatar, but a NaN result skips the update and reports
    /// not done. It returns true once the offset is within 1, which ends the coast in LateUpdate.
    /// </summary>
    public bool RotateAvatar() {
        
        float deltaY = _originalPositionY - _previousPositionY;
        _avatarOrientationVector.y = deltaY + _currentEulerRotationY;
        if (float.IsNaN(_avatarOrientationVector.y))
            return false;
        _avatarTransformHolder.eulerAngles = _avatarOrientationVector;
        if( Mathf.Abs(deltaY) <= 1.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// When no holder exists yet, it fetches the current root from AvatarManager, initializes with
    /// it and exits without rotating. Otherwise it eases the yaw over 0.5 s with dragging disabled,
    /// or waits two frames on snap. It then sets the exact target and clears the drag state.
    /// </summary>
    public IEnumerator IE_RotateAvatar(float orientationToY, bool snap = false) {
        if(!_avatarTransformHolder) {
            Transform root = ManagerSingleton<AvatarManager>.instance.GetPlayerRootRotationalTransform();
            if (root) {
                Initialize(root);
            }
            yield break;
        }

        if(!snap) {

            float initialTime = Time.time;
            float normalizedTime = 0.0f;
            float elapsedTime = 0.0f;

            float startY = _avatarTransformHolder.eulerAngles.y;
            float currentY = 0.0f;
            float timeToCompleteRotation = 0.5f;

            _canRotate = false;

            while(elapsedTime < timeToCompleteRotation) {
                normalizedTime = elapsedTime / timeToCompleteRotation;
                currentY = Mathf.Lerp(startY, orientationToY, this._curve.Evaluate(normalizedTime));
                _avatarOrientationVector.y = currentY;

                _avatarTransformHolder.eulerAngles = _avatarOrientationVector;
                elapsedTime = (Time.time - initialTime);
                yield return null;
            }

        } else {
            yield return null;
            yield return null;
        }

        //Reset values
        _isButtonPressed = false;
        _movingAvatar = false;
        _canDrag = false;


        _avatarOrientationVector.y = orientationToY;
        _avatarTransformHolder.eulerAngles = _avatarOrientationVector;
        _currentEulerRotationY = _avatarTransformHolder.eulerAngles.y;
        // The trailing position is set to the yaw angle here; the next drag overwrites it when the
        // click begins.
        _previousPositionY = _currentEulerRotationY;

        // Dragging is re-enabled now that the holder is at rest.
        _canRotate = true;
        _rotateAvatarCoroutine = null;
    }

    // Translate overwrites are all lifted from StingFreeLookCameraController. This is not an actual override.  This class is coordinating its own version of the camera logic
    #region Translate Overrides

    public override void TranslateToNode(Transform newAttachmentNode, float timeToCompletion = 0.5f, float timeToReset = 5.0f, bool snap = false) {

        // A null node is ignored, and any running transition carries on.
        if (newAttachmentNode == null) {
            return;
        }

        if (_currentTransitioningCoroutine != null) {
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTransitioningCoroutine);
            _currentTransitioningCoroutine = null;
        }
        // The null check ensures that we don't eventually set a parent to null after reset.
        if (_currentTimeResetCoroutine != null) {
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTimeResetCoroutine);
            _currentTimeResetCoroutine = null;
        }

        // Returns to the original parent before the new transition starts, keeping the world pose.
        _thisTransform.SetParent(_originalParent, true);

        // Since we are guaranteed at this point that there are no null sections in this branch, it's better to give
        // this stage the parent directly, instead of temporarily making it the player node.
        _currentTransitioningCoroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged
            .StartCoroutine(IE_TranslateToNode(newAttachmentNode, timeToCompletion, snap));

        // The reset fires at 90% of timeToReset, for example 4.5 s for the default 5, and then
        // pans back to the current focal point.
        _currentTimeResetCoroutine = LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_ResetFromTransitioning(timeToReset * 0.9f));
    }

    public override IEnumerator IE_TranslateToNode(Transform newParent, float timeToCompletion = 0.5f, bool snap = false) {
        // Runs the base translation as a nested coroutine on the shared host, the same host
        // TranslateToNode starts this one on.
        yield return LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged
            .StartCoroutine(base.IE_TranslateToNode(newParent, timeToCompletion, snap));
    }

    /// <summary>
    /// After the wait it reparents, reloads the current focal point's target for the current
    /// gender, and restarts an eased move there, replacing any move already in progress.
    /// </summary>
    public override IEnumerator IE_ResetFromTransitioning(float timeToReset, float timeToComplete = 0) {
        yield return new WaitForSeconds(timeToReset);

        _thisTransform.SetParent(_originalParent, true);
        AssignMoveParameters(_currentFocalPoint);
        if (_moveToFocalPointCoroutine != null) {
            StopCoroutine(_moveToFocalPointCoroutine);
        }
        _moveToFocalPointCoroutine = StartCoroutine(IE_MoveToFocalPoint(false));

        _currentTimeResetCoroutine = null;
    }
    #endregion
    //3 things this class does
    // 1. pan cameras from point to point
    // 2. rotate around avatar via click and drag
    // 3. back override translates
}
