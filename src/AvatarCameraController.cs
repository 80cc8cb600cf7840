/*
 * Positions an avatar camera. SetView parents it under one of four view nodes, chosen by gender
 * and by full-body or head mode. TranslateToNode moves it toward another node through a coroutine
 * run on AnywhereCoroutine. Transitions and timed resets share the base class's parent, position
 * and rotation fields, and each TranslateToNode call cancels any pending transition or reset
 * before it starts its own.
 */
#pragma warning disable 109

using LANNOLIX.Coroutines;
using UnityEngine;
using System.Collections;

public class AvatarCameraController : AvatarBaseCameraController 
{
    [SerializeField] private Transform  _bodyViewM;
    [SerializeField] private Transform  _headViewM;
    [SerializeField] private Transform  _bodyViewF;
    [SerializeField] private Transform  _headViewF;

    public AvatarCameraViewMode     _cameraViewMode { get; private set; }

    public override void Awake() {
        base.Awake();

        // Starts in full-body view, using the male nodes only when AvatarManager reports Male and
        // the female nodes otherwise.
        SetView(AvatarCameraViewMode.FullBody, 
            ManagerSingleton<AvatarManager>.instance.GetCurrentGender() == SharedSDKUtils.AvatarLookType.Male);
    }

	public void SetView(AvatarCameraViewMode cMode, bool isM)
	{
		// Any mode other than FullBody selects a head node.
		if (cMode == AvatarCameraViewMode.FullBody)
		{
			_CoreUtils.ParentAndClear((isM ? _bodyViewM : _bodyViewF), _thisTransform);
		}
		else
		{
			_CoreUtils.ParentAndClear((isM ? _headViewM : _headViewF), _thisTransform);
		}
		_cameraViewMode = cMode;
	}

	public override void TranslateToNode(Transform newAttachmentNode, float timeToCompletion = 0.5f, float timeToReset = 5f, bool snap = false)
    {
        // A null node leaves the camera and any running coroutines untouched.
        if (newAttachmentNode == null)
        {
            return;
        }

        if (_currentTransitioningCoroutine != null)
        {
            AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTransitioningCoroutine);
            _currentTransitioningCoroutine = null;
        }

        // A pending reset is cancelled early, so the camera is first returned to _previousParent,
        // keeping its world pose, as the reset would have done.
        if (_currentTimeResetCoroutine != null)
        {
            _currentParent = _previousParent;
            _thisTransform.SetParent(_previousParent, true);
            AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(_currentTimeResetCoroutine);
            _currentTimeResetCoroutine = null;
        }

        _currentParent = newAttachmentNode;
        // _currentParent names the target while the camera sits under _originalParent during the
        // move.
        _thisTransform.SetParent(_originalParent, true);

        _currentTransitioningCoroutine = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_TranslateToNode(newAttachmentNode, timeToCompletion, snap));
	}

	public override void TranslateFromNode(float timeToCompletion = 0.25f)
    {

	}

    public override void ResetFromTransitioning(float timeToReset, float timeToComplete)
    {
        // The wait is shortened to 90 percent, so a timeToReset of 5 waits 4.5 seconds.
        _currentTimeResetCoroutine = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_ResetFromTransitioning(timeToReset * 0.9f, timeToComplete));
    }

    public override IEnumerator IE_TranslateToNode(Transform newParent, float timeToCompletion = 0.5f, bool snap = false)
    {
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(base.IE_TranslateToNode(newParent, timeToCompletion, snap));

    }

    public override IEnumerator IE_TranslateFromNode(float timeToCompletion = 0.25f)
    {
        yield return new WaitForSeconds(0.5f);
    }

    public override IEnumerator IE_ResetFromTransitioning(float timeToReset, float timeToComplete = 0f)
    {
        float elapsedTime = 0f;
        float lerpValue = 0f;
        yield return new WaitForSeconds(timeToReset);

        // Reparenting with the world pose kept means the blend starts from the current on-screen
        // pose, expressed in the previous parent's local space.
        _currentParent = _previousParent;
        _thisTransform.SetParent(_previousParent, true);

        float startTime = Time.time;
        Vector3 startPos = _thisTransform.localPosition;
        Vector3 endPos = _previousPosition;
        Quaternion startRot = _thisTransform.localRotation;
        Quaternion endRot = _previousRotation;

        // Blends local position and rotation back over timeToComplete seconds. The factor comes
        // from the previous frame's elapsed time, so the first frame uses 0. With timeToComplete 0
        // the loop never runs.
        while (Time.time < startTime + timeToComplete)
        {
            lerpValue = elapsedTime / timeToComplete;
            _thisTransform.localPosition = Vector3.Lerp(startPos, endPos, lerpValue);
            _thisTransform.localRotation = Quaternion.Lerp(startRot, endRot, lerpValue);
            elapsedTime = Time.time - startTime;

            yield return null;
        }
        // Clearing the handle tells TranslateToNode there is no pending reset to cancel.
        _currentTimeResetCoroutine = null;
    }
}
