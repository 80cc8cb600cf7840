using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Pages between left, centre and right holders by dragging slidingObj horizontally, then snaps to
/// the next page or back to rest.
/// </summary>
public class DragDetection : MonoBehaviour {
    #region Serialized and Public Variables
    [SerializeField] private RectTransform sizeReferenceRect;
    [SerializeField] private float dragVelThreshold = 500f;
    /// <summary>
    /// Fraction of screen width a drag must travel to switch pages when it is not fast enough.
    /// </summary>
    [SerializeField] private float dragDistScreenPct = 0.6f;
    /// <summary>
    /// Pixels of movement before a drag is locked to horizontal or vertical.
    /// </summary>
    [SerializeField] private float dragCommittmentThreshold = 15f;

    [SerializeField] public RectTransform slidingObj;
    public RectTransform pageHolderLeft;
    public RectTransform pageHolderCenter;
    public RectTransform pageHolderRight;

    // These objects (e.g. Scroll Rect) will be disabled when entering a drag state
    [SerializeField] private bool clampEdges;
    [SerializeField] private MonoBehaviour[] objectsToDisableOnDrag;

    public AnimationCurve transitionCurve;

    public UnityEvent BeginDragAction;
    public UnityEvent EndDragAction;
    public UnityEvent DragLeftAction;
    public UnityEvent DragRightAction;
    public UnityEvent TransitionComplete;
    public UnityEvent ReturnTransitionComplete;
    #endregion

    #region Private Variables
    
    private ScrollMode currentScrollMode;

    //screen idle vars
    private Vector2 contentIdlePos = Vector2.zero;

    // canvas elements for changing alpha
    private CanvasGroup canvasLeft;
    private CanvasGroup canvasCenter;
    private CanvasGroup canvasRight;

    // threshold logic vars
    private float dragDistThreshold;

    // dragging logic vars
    private Vector2 dragStartPos = Vector2.zero;
    private float dragDelta; // delta between start and end drag pos
    private float scrollWidth;
    private float contentVelStartPos;
    private float lastPos;
    private float dragVelocity;
    
    private Coroutine transitionNext;
    private Coroutine transitionBack;

    private Vector3 lastMousePosition;

    #endregion

    public void SelectCategory(int direction) {
        if (transitionNext != null)
        {
            StopCoroutine(transitionNext);
        }
        // The transition is started with invoke false, so the drag left and right events do not
        // fire for a category selection.
        transitionNext = StartCoroutine(TransitionScreens(direction, false));
    }

    public float OnDragDeltaChange {
        get { return dragDelta; }
        set {
            // The event fires only on real changes, so repeated equal deltas raise nothing.
            if (dragDelta != value) {
                dragDelta = value;
                if (OnDragChange != null) {
                    OnDragChange(dragDelta);
                }
            }
        }
    }
    public event OnDraggingDelegate OnDragChange;
    public delegate void OnDraggingDelegate(float newVal);
    public bool isDragging {
        get;
        private set;
    }
    private void Start() {
        if (sizeReferenceRect != null)
            scrollWidth = sizeReferenceRect.rect.width;

        // With 0.6 on a 1080 pixel wide screen, a slow drag must cover 648 pixels to change page.
        dragDistThreshold = Screen.width * dragDistScreenPct;
        contentIdlePos = slidingObj.anchoredPosition;

        canvasLeft = pageHolderLeft.GetComponent<CanvasGroup>();
        canvasCenter = pageHolderCenter.GetComponent<CanvasGroup>();
        canvasRight = pageHolderRight.GetComponent<CanvasGroup>();

        // Starts disabled, so no input is read until another component enables it.
        enabled = false;
    }
    private void Update() {
        // cancel dragging during overlays
        if ((ManagerSingleton<OverlayManager>.instance != null) && ManagerSingleton<OverlayManager>.instance.hasOverlayOpen) {
            if (isDragging) {
                ForceEndDrag();
            }
            return;
        }

        // Velocity is measured from slidingObj's per-frame movement, and is what OnEndDrag
        // compares with dragVelThreshold.
        if (isDragging) {
            // acuire the current drag velocity for transition when let go
            dragVelocity = (slidingObj.anchoredPosition.x - lastPos) / Time.deltaTime;
            lastPos = slidingObj.anchoredPosition.x;
        }

        if (Input.GetMouseButtonDown(0)) {
            OnBeginDrag(Input.mousePosition);
        }
        else if (Input.GetMouseButton(0)) {
            OnDrag(Input.mousePosition);
        }
        else if (Input.GetMouseButtonUp(0)) {
            OnEndDrag(Input.mousePosition);
        }


        lastMousePosition = Input.mousePosition;
    }

    private void OnDisable() {
        ForceEndDrag();
    }

    public void ForceEndDrag() {
        SetDisableObjects(false);

        currentScrollMode = ScrollMode.NONE;
        isDragging = false;
        transitionNext = null;
        // Snaps straight back to x zero, not to contentIdlePos.x.
        slidingObj.anchoredPosition = new Vector2(0,slidingObj.anchoredPosition.y);
    }

    #region Drag Control
    public void OnBeginDrag(Vector3 dragPos) {
        // A new touch stops a return animation, but not a page transition in progress.
        if(transitionBack != null) {
            StopCoroutine(transitionBack);
        }
        if(transitionNext != null) {
            return;
        }

        if(BeginDragAction != null) {
            BeginDragAction.Invoke();
        }

        isDragging = true;
        currentScrollMode = ScrollMode.NONE;
        
        // inializing variables for dragging system to work correctly
        lastPos = contentVelStartPos = slidingObj.anchoredPosition.x;
        OnDragDeltaChange = dragVelocity = 0;
        dragStartPos = dragPos; // initializes theupward initial touch position of the canvas
    }

    public void OnDrag(Vector3 dragPos) {
        if(transitionNext != null || !isDragging) {
            return;
        }

        if(currentScrollMode == ScrollMode.NONE) {
            // Horizontal is tested first, so a diagonal move past both thresholds counts as
            // horizontal.
            if(Mathf.Abs(dragPos.x - dragStartPos.x) > dragCommittmentThreshold) {
                currentScrollMode = ScrollMode.HORIZONTAL;
                // Objects such as scroll rects are disabled only once the drag is known to be
                // horizontal.
                SetDisableObjects(true);
            }
            else if(Mathf.Abs(dragPos.y - dragStartPos.y) > dragCommittmentThreshold) {
                currentScrollMode = ScrollMode.VERTICAL;
            }
        }

        if(currentScrollMode == ScrollMode.VERTICAL) {
            return;
        }

        // sets the drag delta and outputs the value in the local position
        OnDragDeltaChange = dragPos.x - dragStartPos.x;

        // change the amount of alpha the canvas shows while sliding (regardless of clamp)
        canvasLeft.alpha = Mathf.Lerp(0,1,Mathf.Abs(slidingObj.anchoredPosition.x + contentIdlePos.x) / dragDistThreshold);
        canvasRight.alpha = Mathf.Lerp(0, 1, Mathf.Abs(slidingObj.anchoredPosition.x + contentIdlePos.x) / dragDistThreshold);

        // The y position is pinned to rest, so only x follows the finger.
        slidingObj.anchoredPosition = new Vector2(contentVelStartPos + OnDragDeltaChange, contentIdlePos.y);
    }

    public void OnEndDrag(Vector3 dragPos) {
        // Disabled objects are re-enabled before the early return, so they recover even when no
        // transition starts.
        SetDisableObjects(false);

        // this check so it doesn't work two times and reset the menu
        if(transitionNext != null || !isDragging) {
            return;
        }

        // compares the drag position of the screen with the drag threshold constant or drag speed to see if it can move forward and back
        if(Mathf.Abs(dragVelocity) >= dragVelThreshold || Mathf.Abs(dragPos.x - dragStartPos.x) > dragDistThreshold) {
            // Only the sign of the rounded position matters; any value of 0 or below is treated as
            // -1.
            transitionNext = StartCoroutine(TransitionScreens(Mathf.RoundToInt(slidingObj.anchoredPosition.x)));
        }
        else {
            transitionBack = StartCoroutine(ReturnTransition(slidingObj.anchoredPosition.x));
        }

        currentScrollMode = ScrollMode.NONE;

        if (EndDragAction != null) {
            EndDragAction.Invoke();
        }
    }

    private void SetDisableObjects(bool disabled) {
        foreach(MonoBehaviour monoBehaviour in objectsToDisableOnDrag) {
            if(monoBehaviour != null) {
                monoBehaviour.enabled = !disabled;
            }
        }
    }

    #endregion

    #region Screen Coroutines
    // Transfers to the next screen
    IEnumerator TransitionScreens(int direction, bool invoke = true) {
        // Ensures the current frame processes all attatched movements
        yield return new WaitForEndOfFrame();
        
        // Setting up the direction ints
        if(direction >= 1) {
            direction = 1;
            if (invoke) {
                DragLeftAction.Invoke();
            }
        }
        else {
            direction = -1;
            if (invoke) {
                DragRightAction.Invoke();
            }
        }

        // container reference and position of the contanier vec variables
        Vector2 startPos = slidingObj.anchoredPosition;
        // The page slides a full reference width towards the drag side before snapping back to
        // rest.
        Vector2 endPos = new Vector2(scrollWidth * direction, startPos.y);

        // lerp tween for canvas transition time
        float duration = 0.25f;
        float canvasInitAlpha = canvasLeft.alpha;
        // Counting Time.smoothDeltaTime up to the duration can overshoot, so the final state is
        // set explicitly after the loop.
        for(float i = 0; i < duration; i += Time.smoothDeltaTime) {
            // lerps between the two drag points from the given variables
            slidingObj.anchoredPosition = Vector2.Lerp(startPos, endPos, transitionCurve.Evaluate(i/ duration));

            // lerps the opacity according to its place in the lerp time
            canvasCenter.alpha = Mathf.Lerp(1, 0, i/duration);
            canvasLeft.alpha = Mathf.Lerp(canvasInitAlpha, 1, Mathf.Abs(slidingObj.anchoredPosition.x + contentIdlePos.x) / dragDistThreshold);
            canvasRight.alpha = Mathf.Lerp(canvasInitAlpha, 1, Mathf.Abs(slidingObj.anchoredPosition.x + contentIdlePos.x) / dragDistThreshold);

            yield return null;
        }

        // end of time check to make sure that everything is reverted back to the default state.
        slidingObj.anchoredPosition = contentIdlePos;
        canvasLeft.alpha = 0;
        canvasCenter.alpha = 1;
        canvasRight.alpha = 0;

        if(TransitionComplete != null) {
            TransitionComplete.Invoke();
        }
        isDragging = false;
        transitionNext = null;
    }

    // Returns to the original point if prompted to.
    IEnumerator ReturnTransition(float currentPos) {
        float duration = 0.5f;
        float startCan = canvasLeft.alpha;

        // This event fires at the start of the return, not when it ends.
        if (ReturnTransitionComplete != null) {
            ReturnTransitionComplete.Invoke();
        }
        for(float f = 0; f < duration; f += Time.smoothDeltaTime) {
            slidingObj.anchoredPosition = Vector2.Lerp(new Vector2(currentPos, contentIdlePos.y), contentIdlePos, transitionCurve.Evaluate(f / duration));
            canvasLeft.alpha = Mathf.Lerp(startCan, 0, f / duration);
            canvasRight.alpha = Mathf.Lerp(startCan, 0, f / duration);
            yield return null;
        }

        canvasLeft.alpha = 0;
        canvasRight.alpha = 0;
        isDragging = false;
        transitionBack = null;
    }

    // public call to revert screen
    public void ReturnToDefault() {
        if (transitionNext != null) {
            StopCoroutine(transitionNext);
        }
        if (transitionBack != null) {
            StopCoroutine(transitionBack);
        }
        transitionNext = null;
        transitionBack = null;
        transitionBack = StartCoroutine(ReturnTransition(slidingObj.anchoredPosition.x));
    }
    #endregion

    public void AddObjectToDisableOnDrag(MonoBehaviour newObject)
    {
        if (newObject == null)
        {
            return;
        }
        // Grows the array by one and adds the new object at the end; adding an object twice keeps
        // both entries.
        MonoBehaviour[] newAr = new MonoBehaviour[objectsToDisableOnDrag.Length + 1];
        for (int i = 0; i < newAr.Length; ++i)
        {
            if(i == objectsToDisableOnDrag.Length)
            {
                newAr[i] = newObject;
            }
            else
            {
                newAr[i] = objectsToDisableOnDrag[i];
            }
        }
        objectsToDisableOnDrag = newAr;
    }

    private enum ScrollMode
    {
        NONE,
        HORIZONTAL,
        VERTICAL
    }



}
