/*
 * Drives the 3D side of hub transitions: each hub index has a left and a right PathMagic path
 * whose CurrentPos is moved between 0 and 1, either directly from a drag through Step3dCamera or
 * over time by IE_Move3dCamera, which also feeds a wipe-card shader offset. Step3dCamera stores
 * the drag progress and side in fields that ProcessCurrent3DController reads to animate the path
 * back to 0 or on to 1, and IE_ProcessNext3DController plays a path in from 1 to 0 after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using Jacovone;
using LANNOLIX.Coroutines;
using UnityEngine;

public class MainMenu3DController : MonoBehaviour
{    
    /// <summary>
    /// Indices at or above this have no paths, and coroutines for them end at once; with 2, only
    /// indices 0 and 1 animate.
    /// </summary>
    const int MAX_HUB_INDEX = 2;

    [Header("3d Camera List")]
    [SerializeField]
    List<Camera> _3dCameraList = new List<Camera>();

    [Header("Controller List")]
    [SerializeField]
    List<HUBGroupController> _hubGroupList = new List<HUBGroupController>();

    [Header("Left Paths")]
    [SerializeField]
    List<PathMagic> _hubPathLeftList = new List<PathMagic>();

    [Header("Right Paths")]
    [SerializeField]
    List<PathMagic> _hubPathRightList = new List<PathMagic>();

    [Header("3d Wipe Camera")]
    [SerializeField]
    Camera _wipeCamera = null;

    [Header("Swipe Transition Parameters")]
    [SerializeField]
    float _3dTimeTransition = 0.2f;
    [SerializeField]
    float _uiTimeTransition = 0.2f;

    [Header("Delay for UI in seconds")]
    [SerializeField]
    public float _delayOutUI = 0.2f;
    [SerializeField]
    public float _delayInUI = 0.2f;

    [Header("Speed of UI going in/out in seconds")]
    [SerializeField]
    public float _inUISpeed = 1.0f;
    [SerializeField]
    public float _outUISpeed = 1.0f;

    [Header("How long does 3d it take to go in/out")]
    [SerializeField]
    float _in3dTime = 0.2f;
    [SerializeField]
    float _out3dTime = 0.2f;

    [Header("Times for wipe in/out start")]
    [SerializeField]
    float _wipeInTime = 0.2f;
    [SerializeField]
    float _wipeOutTime = 0.8f;

    // For dragging animation
    float _draggingSpeed = 1.0f;
    float _draggingResetSpeed = 5.0f;
    AnimationCurve _resetCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    float _swipeThreshold = 50;

    // Animation tracking variables
    bool _fromSwipeCache;
    int _currentMainControllerIndex;
    int _previousMainControllerIndex;
    int _lastTopLevelMenuIndex;
    
    // 3d Panning values
    Vector3 _previousPosition;
    Vector3 _currentPosition;
    Vector3 _originalPosition;
    bool _isButtonPressed;

    bool _canSwipe;
    bool _canSwipeDisabled = false;

    private bool _swipeInitializationDetection;
    private float _origResetTimeValue;
    private Vector2 _origResetDeltaPosition;
    private float _currentSpeedDelta = 0;
    private float _swipeEndPositionX;
    private bool _movingPanel;
    private bool _movingPanelOut;
    private bool _isSwipeDirectionForward;
    private CurrentSwipePath _currentPathType = CurrentSwipePath.Left;
    private float _currentPathDelta = 0.0f;
    private Camera _currentRenderCamera = null;

    // Private References
    Material _wipeRendererMaterial;

    void Awake()
    {
        SetRenderStateMode(HUBMainGroups.NONE);

        if (_wipeCamera)
        {
            // The wipe card is looked up by name under the wipe camera; if any link in the chain
            // is missing, the material stays null and every shader offset update is skipped.
            GameObject wipeCard = _CoreUtils.FindChildByName(_wipeCamera.gameObject, "WipeCard");
            if (wipeCard)
            {
                Renderer renderer = wipeCard.GetComponent<Renderer>();
                if (renderer)
                {
                    // Renderer.material gives this renderer its own material instance, so offset
                    // changes affect only the wipe card.
                    _wipeRendererMaterial = renderer.material;
                }
            }
        }
    }

    public void SetRenderStateMode(HUBMainGroups hubState)
    {
        // Every call disables the previous camera; only NONE also drops the reference, while Play
        // and Profile change nothing else.
        if (_currentRenderCamera)
        {
            _currentRenderCamera.enabled = false;
        }

        switch(hubState)
        {
            case HUBMainGroups.Play:
            case HUBMainGroups.Profile:
            break;
            case HUBMainGroups.NONE:
            {
                _currentRenderCamera = null;
            }
            break;
        }
    }

    public IEnumerator IE_Move3dCamera(bool left, float startValue, float endValue, float timeToFinish, bool usePreviousIndex = false)
    {
        float initialTime = Time.time;
        float elapsedTime = 0.0f;

        int xPathIndex = _currentMainControllerIndex;
        if(usePreviousIndex)
        {
            xPathIndex = _previousMainControllerIndex;
        }

        if(xPathIndex >= MAX_HUB_INDEX)
        {
            yield break;
        }
        
        PathMagic currentPath;

        if (left)
        {
            currentPath = _hubPathLeftList[xPathIndex];
        }
        else
        {
            currentPath = _hubPathRightList[xPathIndex];
        }

        while (elapsedTime < timeToFinish)
        {
            // The fraction uses the elapsed time from before this frame's update, so the first
            // frame sets startValue exactly.
            float newCurrentPathDelta = Mathf.Lerp(startValue, endValue, elapsedTime/timeToFinish);
            elapsedTime = Time.time - initialTime;
            currentPath.CurrentPos = newCurrentPathDelta;

            // The path position is rescaled with _wipeInTime and _wipeOutTime as bounds and 0 and
            // 1 as the target range before it reaches the shader.
            float remappedDelta = _CoreUtils.MapRange(newCurrentPathDelta, _wipeInTime, _wipeOutTime, 0, 1); 
            if(_wipeRendererMaterial)
            {
                _wipeRendererMaterial.SetFloat("_Offset", remappedDelta);
            }

            yield return null;
        }

        if(_wipeRendererMaterial)
        {
            // After the loop the offset gets endValue as it is, without the remapping used during
            // the loop.
            _wipeRendererMaterial.SetFloat("_Offset", endValue);
        }

        // Clears the drag progress so a later ProcessCurrent3DController starts from 0 unless
        // another drag sets it.
        _currentPathDelta = 0.0f;
    }

    public void Step3dCamera(Vector2 currPos, Vector2 originalPos, float maxSizeDelta)
    {
        float currentDragDelta = Mathf.Abs(originalPos.x - currPos.x);
        // This reduces to drag distance over maxSizeDelta: dragging 50 of 200 units gives 0.25. It
        // is not clamped, so a drag past maxSizeDelta gives more than 1.
        _currentPathDelta = 1.0f - ((maxSizeDelta - currentDragDelta) / maxSizeDelta);

        // A leftward drag moves the left path; any other drag, including none, moves the right
        // path, and the side is stored for the release.
        if(currPos.x < originalPos.x)
        {
            _hubPathLeftList[_currentMainControllerIndex].CurrentPos = _currentPathDelta;
            _currentPathType = CurrentSwipePath.Left;
        }
        else
        {
            _hubPathRightList[_currentMainControllerIndex].CurrentPos = _currentPathDelta;
            _currentPathType = CurrentSwipePath.Right;
        }
    }

    public float GetCurrentPathValue()
    {
        return _currentPathDelta;
    }

    public void ProcessCurrent3DController(bool moveOut, bool useButtonDirectionPath = false)
    {
        float currentPathVal = GetCurrentPathValue();
        bool left = _currentPathType == CurrentSwipePath.Left;

        if(moveOut)
        {
            if(useButtonDirectionPath)
            {
                // For button navigation the side comes from the stored swipe direction rather than
                // from the last drag.
                left = !_isSwipeDirectionForward;
            }

            if(_fromSwipeCache)
            {
                // Moving out plays the path of the index being left, so it uses the previous
                // index.
                StartCoroutine(IE_Move3dCamera(left, currentPathVal, 1.0f, _3dTimeTransition, usePreviousIndex:true));
            }
            else
            {
                StartCoroutine(IE_Move3dCamera(left, currentPathVal, 1.0f, _out3dTime, usePreviousIndex:true));
            }
        }
        else
        {
            if(_fromSwipeCache)
            {
                // Moving back returns the current index's path to 0; when not from a swipe this
                // case also times with _out3dTime.
                StartCoroutine(IE_Move3dCamera(left, currentPathVal, 0.0f, _3dTimeTransition));
            }
            else
            {
                StartCoroutine(IE_Move3dCamera(left, currentPathVal, 0.0f, _out3dTime));
            }
        }
    }

    public IEnumerator IE_ProcessNext3DController(float timeVal)
    {
        yield return new WaitForSeconds(timeVal);

        // The index is cast straight to HUBMainGroups, so controller order has to match that
        // enum's values.
        SetRenderStateMode((HUBMainGroups)_currentMainControllerIndex);

        if(_fromSwipeCache)
        {
            StartCoroutine(IE_Move3dCamera(_isSwipeDirectionForward, 1.0f, 0.0f, _3dTimeTransition));
        }
        else
        {
            StartCoroutine(IE_Move3dCamera(_isSwipeDirectionForward, 1.0f, 0.0f, _in3dTime));
        }
    }

    public void SetPathActive(bool activate)
    {
    }
}
