// The game's own avatar view: a camera rig that moves between attachment nodes and returns to where it rested.
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;

public class AvatarBaseCameraController : MonoBehaviour
{
    /// <summary>
    /// Eases the move onto a node; it maps elapsed/total time in 0..1 to a blend factor.
    /// </summary>
    [SerializeField] protected AnimationCurve _curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    protected Transform _thisTransform;
    /// <summary>
    /// The parent from Awake. TranslateToNode reparents the camera here before flying, so the move
    /// runs outside any node's hierarchy.
    /// </summary>
    protected Transform _originalParent;
    /// <summary>
    /// Together with the two fields below, this is the rest pose (parent plus local pose) that
    /// IE_MoveToRest and ReturnToRest restore.
    /// </summary>
    protected Transform _previousParent;
    protected Vector3 _previousPosition;
    protected Quaternion _previousRotation = Quaternion.identity;
    protected Camera _localCamera;
    protected Coroutine _currentTransitioningCoroutine;
    protected Coroutine _currentTimeResetCoroutine;

    private Transform currentParent;
    /// <summary>
    /// True while the target node isn't the rest parent; ResetFromClose only moves the camera when
    /// it is set.
    /// </summary>
    private bool isAwayFromRest;
    private Coroutine pauseRoutine;

    /// <summary>
    /// The node the camera is moving to or attached at. Setting a new node remembers where the camera
    /// rests now (its parent and local pose), which the reset returns to.
    /// </summary>
    protected Transform _currentParent
    {
        get => currentParent;
        set
        {
            // The rest pose is taken only when leaving a node for another one: while the camera
            // sits under its original parent, the pose recorded in Awake is kept. Passing the rest
            // parent itself never takes a snapshot.
            if (value != _previousParent && _thisTransform.parent != _originalParent)
            {
                _previousParent = _thisTransform.parent;
                _previousPosition = _thisTransform.localPosition;
                _previousRotation = _thisTransform.localRotation;
            }
            currentParent = value;
            isAwayFromRest = value != _previousParent;
        }
    }

    public virtual void Awake()
    {
        _thisTransform = transform;
        _originalParent = _thisTransform.parent;
        _previousParent = _originalParent;
        currentParent = _originalParent;
        _previousPosition = _thisTransform.localPosition;
        _previousRotation = _thisTransform.localRotation;
        _localCamera = GetComponentInChildren<Camera>(true);
    }

    public void SetCamera(bool setOn, float delay = 0f)
    {
        // A pending delayed switch is cancelled, so the latest call wins.
        if (pauseRoutine != null) StopCoroutine(pauseRoutine);
        pauseRoutine = null;
        // The delay is honoured only while active, because the coroutine needs an active
        // behaviour; otherwise the camera switches now.
        if (delay > 0f && isActiveAndEnabled)
        {
            pauseRoutine = StartCoroutine(SetCameraAfter(setOn, delay));
        }
        else if (_localCamera)
        {
            _localCamera.enabled = setOn;
        }
    }

    public void PauseRender(float delay)
    {
        SetCamera(false, delay);
    }

    public void ResumeRender()
    {
        SetCamera(true);
    }

    private IEnumerator SetCameraAfter(bool setOn, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (_localCamera) _localCamera.enabled = setOn;
        pauseRoutine = null;
    }

    public virtual void TranslateToNode(Transform newAttachmentNode, float timeToCompletion = 0.5f, float timeToReset = 5f, bool snap = false)
    {
        // A null node is ignored and leaves any move running.
        if (newAttachmentNode == null) return;
        StopTransitions();
        // This must come before SetParent. The setter reads the parent the camera is still
        // attached to, which it records as the rest pose.
        _currentParent = newAttachmentNode;
        _thisTransform.SetParent(_originalParent, true);
        _currentTransitioningCoroutine = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_TranslateToNode(newAttachmentNode, timeToCompletion, snap));
        // The return timer starts together with the move. With the defaults, the camera reaches
        // the node in 0.5 s, and 5 s after the call it flies back over 0.5 s.
        ResetFromTransitioning(timeToReset, timeToCompletion);
    }

    public virtual void TranslateFromNode(float timeToCompletion = 0.25f)
    {
        StopTransitions();
        _currentTransitioningCoroutine = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_TranslateFromNode(timeToCompletion));
    }

    public virtual void ResetFromTransitioning(float timeToReset, float timeToComplete)
    {
        _currentTimeResetCoroutine = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_ResetFromTransitioning(timeToReset, timeToComplete));
    }

    /// <summary>
    /// Puts the camera straight back where it rested, ending any move.
    /// </summary>
    public void ResetFromClose()
    {
        StopTransitions();
        if (isAwayFromRest) ReturnToRest();
    }

    /// <summary>
    /// Moves the camera onto the node over the given time (along the curve), then attaches it there.
    /// </summary>
    public virtual IEnumerator IE_TranslateToNode(Transform newParent, float timeToCompletion = 0.5f, bool snap = false)
    {
        // With snap, the camera attaches at once with no flight.
        if (!snap)
        {
            Vector3 startPos = _thisTransform.position;
            Quaternion startRot = _thisTransform.rotation;
            // The loop also ends if the node is destroyed, and then the camera is left unattached.
            for (float elapsed = 0f; elapsed < timeToCompletion && newParent; elapsed += Time.deltaTime)
            {
                // With no curve, the blend is linear.
                float t = _curve != null ? _curve.Evaluate(elapsed / timeToCompletion) : elapsed / timeToCompletion;
                _thisTransform.position = Vector3.Lerp(startPos, newParent.position, t);
                _thisTransform.rotation = Quaternion.Lerp(startRot, newParent.rotation, t);
                yield return null;
            }
        }

        if (newParent)
        {
            // Attaching with a zero local pose makes the camera follow the node.
            _thisTransform.SetParent(newParent, true);
            _thisTransform.localPosition = Vector3.zero;
            _thisTransform.localRotation = Quaternion.identity;
        }
        _currentTransitioningCoroutine = null;
    }

    public virtual IEnumerator IE_TranslateFromNode(float timeToCompletion = 0.25f)
    {
        yield return IE_MoveToRest(timeToCompletion);
        _currentTransitioningCoroutine = null;
    }

    public virtual IEnumerator IE_ResetFromTransitioning(float timeToReset, float timeToComplete = 0f)
    {
        yield return new WaitForSeconds(timeToReset);
        yield return IE_MoveToRest(timeToComplete);
        _currentTimeResetCoroutine = null;
    }

    private IEnumerator IE_MoveToRest(float duration)
    {
        // Setting the rest parent clears isAwayFromRest without taking a new snapshot.
        _currentParent = _previousParent;
        // The world pose is kept, so the blend starts from where the camera is now, expressed in
        // the rest parent's space.
        _thisTransform.SetParent(_previousParent, true);
        Vector3 startPos = _thisTransform.localPosition;
        Quaternion startRot = _thisTransform.localRotation;
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            _thisTransform.localPosition = Vector3.Lerp(startPos, _previousPosition, elapsed / duration);
            _thisTransform.localRotation = Quaternion.Lerp(startRot, _previousRotation, elapsed / duration);
            yield return null;
        }
        // The loop stops before the blend reaches 1 (or is skipped for a zero duration), so the
        // exact rest pose is applied here.
        ReturnToRest();
    }

    private void ReturnToRest()
    {
        _currentParent = _previousParent;
        _thisTransform.SetParent(_previousParent, false);
        _thisTransform.localPosition = _previousPosition;
        _thisTransform.localRotation = _previousRotation;
    }

    private void StopTransitions()
    {
        if (_currentTransitioningCoroutine != null) AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTransitioningCoroutine);
        if (_currentTimeResetCoroutine != null) AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTimeResetCoroutine);
        _currentTransitioningCoroutine = null;
        _currentTimeResetCoroutine = null;
    }
}
