/*
 * Drives a bottom UI drawer between the Min, Half and Full heights, both from user drags that a
 * DraggableDrawerScrollRect forwards and from code. A drag either resizes panelRect between
 * minHeight and openHeight or, in Full, scrolls the scroller's content. On release the drawer
 * springs to the next state if the panel height changed fast enough, and to the nearest state
 * otherwise. Springing runs TransitionAnim as a coroutine, and while isDragging is set (during a
 * drag and during that coroutine) Update derives sprites, accent fills and the blended layout of
 * dynamicRect from the current panel height. Initialize must be called first: it caches openHeight
 * and the canvas scaler and snaps the drawer to Min.
 */
using System;
using System.Collections;
using LANNOLIX.Localization.Impl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Controller class for draggable UI drawer
/// Handles the dragging logic & animation
/// Can be accessed remotely with the *Initialize()*, *OpenDrawer()* & *CloseDrawer()*
/// 
/// DraggableDrawerScrollRect is required to control the full dragging, end dragging logic of the drawer 
/// (the Scroll Rect component's drag handling logic is replaced to ensure proper control - notice ScrollRect is not a EventSystem handler)
/// </summary>
public class DraggableDrawer : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Min is the collapsed state that isHidden reports; Half is only ever entered when
    /// openAtHalfHeight is set.
    /// </summary>
    public enum DrawerState { Full, Half, Min }

    [Header("External References")]

    [SerializeField]
    private LetterboxedGapFillManager LGFM;

    [Header("Internal References")]

    [SerializeField]
    private DraggableDrawerScrollRect scroller;
    [SerializeField]
    private RectTransform panelRect;
    [SerializeField]
    private RectTransform fullscreenArtRect;

    [SerializeField]
    private InvisibleUIRaycastTarget raycastBlocker;

    [SerializeField]
    private Image panelImage;
    [SerializeField]
    private Image upperAccent;
    [SerializeField]
    private Image lowerAccent;

    [SerializeField]
    private Sprite[] modalDrawerSprites;

    [Header("Designer Variables")]

    [SerializeField]
    private float dragVelThreshold = 1000f;
    [SerializeField]
    private bool openAtHalfHeight;

    [Header("Dynamic Layout")]

    [SerializeField]
    private int minHeight;
    [SerializeField]
    private int halfHeight;

    /// <summary>
    /// dynamicRect is blended between the openRect and closedRect poses, which only serve as
    /// references, while openCanvas and closedCanvas cross-fade with it.
    /// </summary>
    [SerializeField]
    private RectTransform dynamicRect;
    [SerializeField]
    private RectTransform openRect;
    [SerializeField]
    private RectTransform closedRect;
    [SerializeField]
    private CanvasGroup openCanvas;
    [SerializeField]
    private CanvasGroup closedCanvas;

    /// <summary>
    /// Eases panel height and letterbox art height during the 0.25 second transition; the other two
    /// curves map close progress to layout blend and canvas fade.
    /// </summary>
    [SerializeField]
    private AnimationCurve openCloseAnimCurve;
    [SerializeField]
    private AnimationCurve dynamicLayoutRectOpenCurve;
    [SerializeField]
    private AnimationCurve dynamicLayoutCanvasOpenCurve;

    private CanvasScaler cScaler;

    private DrawerState currDrawerState;
    private DrawerState previousDrawerState;

    private RectTransform myRect;

    private bool isDragging;
    /// <summary>
    /// Set when any key or pointer button is held during a transition, so every drag handler
    /// ignores that press; cleared when the transition ends or on a later press once no transition
    /// runs.
    /// </summary>
    private bool isClickedWhileMoving;
    /// <summary>
    /// Chosen in OnBeginDrag: true scrolls the content, false resizes the panel.
    /// </summary>
    private bool dragScrollContent;

    /// <summary>
    /// The drawer's own rect height at the first Initialize; it is the Full panel height and the
    /// upper clamp while dragging.
    /// </summary>
    private float openHeight;

    private float tOffset;
    //the amount of space used to display the letterbox safezone (applies to the fullscreenArtRect)

    private float lowerAccentHeight;
    //the calculated height that uses minHeight, but offset by the lower accent's default height under the Header prefab

    private float panelStartHeight;
    /// <summary>
    /// Captured at press time together with the panel height, so each drag frame sets absolute
    /// values from these starts plus total pointer travel instead of accumulating per-frame deltas.
    /// </summary>
    private float scrollContentStartPos;
    /// <summary>
    /// lastHeight is the panel height seen by the previous Update; dragVelocity is its change per
    /// second, positive while the panel grows.
    /// </summary>
    private float lastHeight;
    private float dragVelocity;
    private float dragDelta;

    /// <summary>
    /// Holds the running TransitionAnim and is cleared when it finishes; the drag handlers treat
    /// non-null as busy.
    /// </summary>
    private Coroutine transitionCoroutine;

    private Vector2 dragStartPos = Vector2.zero;

    [HideInInspector]
    public bool isHidden => currDrawerState == DrawerState.Min;

    /// <summary>
    /// Holds at most the one callback passed to Initialize and is raised on every state change,
    /// including the snap to Min inside Initialize.
    /// </summary>
    private event Action<DrawerState> onDrawerStateChange;

    private void Start()
    {
        // Panel height at which the lower accent starts to fade in: the accent's own height above
        // minHeight.
        lowerAccentHeight = lowerAccent.GetComponent<RectTransform>().rect.height + minHeight;
    }

    private void Update()
    {
        // lots of math here to dynamically animate everything that needs to change when we animate the drawer
        if (isDragging)
        {
            // This also runs during transitions, because TransitionAnim sets isDragging too. The
            // velocity is read by OnEndDrag to choose between the next state and the nearest
            // state.
            dragVelocity = (panelRect.rect.height - lastHeight) / Time.deltaTime;
            lastHeight = panelRect.rect.height;

            // mapping
            // progressInValue is a normalized value from 0f to 1f - 0f being completely opened and 1f being closed
            float progressInValue = openHeight - lastHeight;
            float openToValue;
            float openFromValue;
            if (openAtHalfHeight)
            {
                progressInValue = halfHeight - lastHeight;
                openToValue = dynamicLayoutCanvasOpenCurve.Evaluate(progressInValue / (halfHeight - minHeight));
                openFromValue = dynamicLayoutRectOpenCurve.Evaluate(progressInValue / (halfHeight - minHeight));
            }
            else
            {
                openToValue = dynamicLayoutCanvasOpenCurve.Evaluate(progressInValue / (openHeight - minHeight));
                openFromValue = dynamicLayoutRectOpenCurve.Evaluate(progressInValue / (openHeight - minHeight));
            }

            // Animate Background Art
            panelImage.sprite = modalDrawerSprites[Mathf.Clamp(Mathf.FloorToInt((openHeight - lastHeight)), 0, modalDrawerSprites.Length - 1)];
            // The sprite above steps one array index per unit the panel sits below openHeight,
            // clamped, so with 5 sprites, 2 units below shows index 2 and 4 or more shows the
            // last. The upper accent empties over the first 36 units: 18 units below gives a fill
            // of 0.5.
            upperAccent.fillAmount = 1f - Mathf.Clamp01((openHeight - lastHeight) / 36f); // *PANEL EFFECTS* normal panel header drapes offset is 36f

            // Alpha rises from 0 at lowerAccentHeight to 1 at openHeight; with lowerAccentHeight
            // 300 and openHeight 1000, a 650 high panel gives 0.5.
            lowerAccent.SetAlpha(Mathf.InverseLerp(lowerAccentHeight, openHeight, panelRect.rect.height));

            // animate layouts
            dynamicRect.anchoredPosition = Vector3.Lerp(openRect.anchoredPosition, closedRect.anchoredPosition, openFromValue);
            // Each layout property goes from openRect's value at curve output 0 to closedRect's
            // value at 1; Vector3.Lerp on these Vector2 values works through implicit conversion
            // and drops z.
            dynamicRect.anchorMin = Vector3.Lerp(openRect.anchorMin, closedRect.anchorMin, openFromValue);
            dynamicRect.anchorMax = Vector3.Lerp(openRect.anchorMax, closedRect.anchorMax, openFromValue);
            dynamicRect.sizeDelta = Vector3.Lerp(openRect.sizeDelta, closedRect.sizeDelta, openFromValue);
            dynamicRect.localScale = Vector3.Lerp(openRect.localScale, closedRect.localScale, openFromValue);

            // The open canvas fades out as the canvas curve output rises and the closed canvas
            // fades in, so for outputs within 0..1 their alphas sum to 1.
            openCanvas.alpha = Mathf.Lerp(0f, 1f, 1f - openToValue);
            closedCanvas.alpha = Mathf.Lerp(0f, 1f, openToValue);
        }
    }

    /// <summary>
    /// Draggable drawer can be initialized using this public method
    /// </summary>
    /// <param name="onDrawerStateChange"> Drawer state change will be invoked to the caller with new state value </param>
    public void Initialize(Action<DrawerState> onDrawerStateChange = null)
    {
        // openHeight is captured only on the first call, from the drawer's own rect, so later
        // calls keep that first measurement.
        if (myRect == null)
        {
            myRect = GetComponent<RectTransform>();
            openHeight = myRect.rect.height;
        }

        if (cScaler == null)
        {
            cScaler = GetComponentInParent<CanvasScaler>();
        }

        // Make sure the fullscreenbackground is animating in sync with the draggabledrawer
        if (LGFM != null)
        {
            // Only the bottom safezone offset is kept, as tOffset, the letterbox art height used
            // in Full; without LGFM, tOffset stays 0.
            float bottomOffset, topOffset, middleWidth, middleHeight;
            LGFM.GetSafezoneOffsets(out bottomOffset, out topOffset, out middleWidth, out middleHeight);

            tOffset = bottomOffset;
        }

        // The callback is replaced before the snap, so the caller receives Min at once.
        SetOnDrawerStateChange(onDrawerStateChange);
        SetDrawerStateInstantly(DrawerState.Min, true);
    }

    private void SetOnDrawerStateChange(Action<DrawerState> onDrawerStateChange = null)
    {
        // Clearing first keeps only the latest callback subscribed; passing null leaves none.
        this.onDrawerStateChange = null;
        if (onDrawerStateChange != null)
        {
            this.onDrawerStateChange += onDrawerStateChange;
        }
    }

    /// <summary>
    /// Programatically open the drawer to either #Full state. or #Half state. if #openAtHalfHeight is set to true
    /// </summary>
    public void OpenDrawer()
    {
        // Nothing happens when the drawer is already at the target; otherwise a new TransitionAnim
        // starts from the current panel height.
        if (openAtHalfHeight)
        {
            if (currDrawerState != DrawerState.Half)
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Half));
            }
        }
        else
        {
            if (currDrawerState != DrawerState.Full)
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Full));
            }
        }
    }

    /// <summary>
    /// Programatically close the drawer to #Min state.
    /// </summary>
    public void CloseDrawer()
    {
        if (currDrawerState != DrawerState.Min)
        {
            transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Min));
        }
    }

    /// <summary>
    /// Check whether if the dragable drawer is dragging by user touch or not
    /// </summary>
    private bool IsMoving()
    {
        // Unlike IsDraggingOrTransitioning, this also counts a press made during a transition, so
        // ToggleState ignores it.
        return isDragging || transitionCoroutine != null || isClickedWhileMoving;
    }

    public bool IsDraggingOrTransitioning()
    {
        return isDragging || transitionCoroutine != null;
    }

    /// <summary>
    /// This will handle the toggling between the collapsed and expanded state of the drawer.
    /// If the the drawer is at #Half state, it will return to the last state which it was before hand
    /// second toggle will always make the drawer open at #Full state
    /// </summary>
    public void ToggleState()
    {
        // From Min the drawer opens and from Full it drops one step. From Half it continues in the
        // direction it came from: Min leads to Full and Full leads to Min. Any other previous
        // state does nothing.
        if (IsMoving())
        {
            return;
        }

        if (currDrawerState == DrawerState.Min)
        {
            AnimateDrawerToNextState();
        }
        else if (currDrawerState == DrawerState.Half)
        {
            if (previousDrawerState == DrawerState.Min)
            {
                AnimateDrawerToNextState(1f);
            }
            else if (previousDrawerState == DrawerState.Full)
            {
                AnimateDrawerToNextState(-1f);
            }
        }
        else if (currDrawerState == DrawerState.Full)
        {
            AnimateDrawerToNextState();
        }
    }

    /// <summary>
    /// Method used to access drawer current state flag
    /// </summary>
    public DrawerState GetCurrDrawerState()
    {
        return currDrawerState;
    }

    #region Implementing interfaces

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        // A click flag still set after the transition is over is dropped, so this press can start
        // a drag.
        if (isClickedWhileMoving && transitionCoroutine == null)
        {
            isClickedWhileMoving = false;
        }
        if (transitionCoroutine != null || isClickedWhileMoving)
        {
            return;
        }

        // Records the drag's start values: content scroll position, panel height (also the
        // velocity baseline) and pointer position, with velocity and delta reset to zero.
        scrollContentStartPos = scroller.content.anchoredPosition.y;
        lastHeight = panelStartHeight = panelRect.rect.height;

        dragDelta = dragVelocity = 0f;
        dragStartPos = eventData.position;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (transitionCoroutine != null || isClickedWhileMoving)
        {
            return;
        }
        isDragging = true;

        // A drag scrolls the content only in Full, and only when the first movement is upward or
        // the content already sits at least one unit past its rest position; every other drag
        // resizes the panel.
        dragScrollContent = ((currDrawerState == DrawerState.Full) && eventData.delta.y > 0f) || ((currDrawerState == DrawerState.Full) && Mathf.FloorToInt(scroller.content.anchoredPosition.y) > 0);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (transitionCoroutine != null || isClickedWhileMoving)
        {
            return;
        }

        // Content pulled below its rest position hands the drag back to the panel. The content is
        // pinned to 0, and the start height and pointer are rebased to this moment so the panel
        // does not jump by the travel already spent scrolling.
        if (scroller.content.anchoredPosition.y < 0f)
        {
            dragScrollContent = false;
            scroller.content.SetAnchoredPosY(0f);

            //reset 
            panelStartHeight = panelRect.rect.height;
            dragStartPos = eventData.position;
        }

        // Pointer travel since the start (or since the rebase above), converted from screen pixels
        // to canvas units.
        dragDelta = UnscaleEventDelta(eventData.position.y - dragStartPos.y);

        if (dragScrollContent)
        {
            scroller.content.SetAnchoredPosY(scrollContentStartPos + dragDelta);
        }
        else
        {
            // Absolute height from start height plus travel, clamped to minHeight..openHeight; for
            // example, start 200, travel 300 and openHeight 1000 give 500.
            panelRect.SetSizeDeltaY(Mathf.Clamp(panelStartHeight + dragDelta, minHeight, openHeight));
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (transitionCoroutine != null || isClickedWhileMoving)
        {
            return;
        }

        // dragVelocity comes from Update's last frame. Its sign gives the direction for
        // AnimateDrawerToNextState, which only uses it from Half.
        if (Mathf.Abs(dragVelocity) >= dragVelThreshold)
        {
            AnimateDrawerToNextState(dragVelocity);
        }
        else
        {
            AnimateDrawerToNearestState();
        }

        if (dragScrollContent)
        {
            // Passes the last frame's pointer speed to the scroll rect so the content keeps
            // coasting with its own inertia.
            scroller.velocity = new Vector2(0, eventData.delta.y / Time.deltaTime);
        }
    }

    /// <summary>
    /// Programmatically animate the drawer to closest DrawStage state.
    /// For example, when you programmatically attached a user swipe gesture onto draggable drawer.
    /// In this case, you would want the draggable drawer to animate to closest state value after the user
    /// released the touch - see example: <a href="https://www.youtube.com/watch?v=EgBRmfzAvXs">Alto's Odyssey drawer gesture</a>
    /// </summary>
    public void AnimateDrawerToNearestState()
    {
        // Stops a running transition so the new one starts from the current height.
        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
        }

        // The thresholds are midpoints between state heights. Without half mode, with openHeight
        // 1000 and minHeight 200, a height below 600 goes to Min and anything else to Full. With
        // half mode and halfHeight 500, below 350 goes to Min, below 750 to Half, and the rest to
        // Full.
        if (panelRect.rect.height < (openHeight + minHeight) / 2 && !openAtHalfHeight)
        {
            transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Min));
        }
        else if (panelRect.rect.height < (halfHeight + minHeight) / 2f)
        {
            transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Min));
        }
        else if (panelRect.rect.height < (openHeight + halfHeight) / 2 && openAtHalfHeight)
        {
            transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Half));
        }
        else
        {
            transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Full));
        }
    }

    /// <summary>
    /// Method animates drawer by a Direction value into something close to the intended value.
    /// Mainly used for when mis-clicking occurs
    /// </summary>
    /// <param name="direction">Direction in which to animate towards.</param>
    public void AnimateDrawerToNextState(float direction = 0f)
    {
        // From Min the drawer opens to Half or Full, and from Full it closes one step. Direction
        // only matters at Half in half mode, where a negative value goes to Min and zero or
        // positive goes to Full; Half without half mode starts nothing.
        if (currDrawerState == DrawerState.Min)
        {
            if (openAtHalfHeight)
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Half));
            }
            else
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Full));
            }
        }
        else if (currDrawerState == DrawerState.Half)
        {
            if (openAtHalfHeight)
            {
                if (direction < 0f)
                {
                    transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Min));
                }
                else
                {
                    transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Full));
                }
            }
        }
        else if (currDrawerState == DrawerState.Full)
        {
            if (!openAtHalfHeight)
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Min));
            }
            else
            {
                transitionCoroutine = StartCoroutine(TransitionAnim(DrawerState.Half));
            }
        }
    }

    #endregion

    public float UnscaleEventDelta(float vec)
    {
        // Screen pixels per canvas unit, as a linear blend of width and height ratios by
        // matchWidthOrHeight. For example, reference 1080x1920 with screen 540x960 gives 0.5 for
        // any match value, so 100 pixels become 200 units. Needs cScaler from Initialize.
        var refRes = cScaler.referenceResolution;
        var actRes = new Vector2(Screen.width, Screen.height);

        float widthRatio = actRes.x / refRes.x;
        float heightRatio = actRes.y / refRes.y;
        float scaleRatio = Mathf.Lerp(widthRatio, heightRatio, cScaler.matchWidthOrHeight);

        return vec / scaleRatio;
    }

    /// <summary>
    /// Snaps every visual to a state with no animation; only Initialize calls it, and always with
    /// Min.
    /// </summary>
    private void SetDrawerStateInstantly(DrawerState newState, bool resetScrollContent)
    {
        switch (newState)
        {
            case DrawerState.Full:
                panelImage.sprite = modalDrawerSprites[0];
                panelRect.SetSizeDeltaY(openHeight);
                // Only Full shows the letterbox art, at tOffset height.
                fullscreenArtRect.SetSizeDeltaY(tOffset);
                dynamicRect.anchoredPosition = openRect.anchoredPosition;
                dynamicRect.anchorMin = openRect.anchorMin;
                dynamicRect.anchorMax = openRect.anchorMax;
                dynamicRect.sizeDelta = openRect.sizeDelta;
                dynamicRect.localScale = openRect.localScale;
                openCanvas.alpha = 1f;
                closedCanvas.alpha = 0f;
                lowerAccent.SetAlpha(1f);
                upperAccent.fillAmount = 1;
                closedCanvas.interactable = false;
                closedCanvas.blocksRaycasts = false;

                break;
            case DrawerState.Half:
                panelImage.sprite = modalDrawerSprites[0];
                panelRect.SetSizeDeltaY(halfHeight);
                fullscreenArtRect.SetSizeDeltaY(0f);
                dynamicRect.anchoredPosition = openRect.anchoredPosition;
                dynamicRect.anchorMin = openRect.anchorMin;
                dynamicRect.anchorMax = openRect.anchorMax;
                dynamicRect.sizeDelta = openRect.sizeDelta;
                dynamicRect.localScale = openRect.localScale;
                openCanvas.alpha = 1f;
                closedCanvas.alpha = 0f;
                // In Half the lower accent is shown only when the new panel height exceeds
                // lowerAccentHeight.
                lowerAccent.SetAlpha(panelRect.rect.height > lowerAccentHeight ? 1 : 0);
                upperAccent.fillAmount = 0;
                closedCanvas.interactable = false;
                closedCanvas.blocksRaycasts = false;

                break;
            case DrawerState.Min:
                panelImage.sprite = modalDrawerSprites[modalDrawerSprites.Length - 1];
                panelRect.SetSizeDeltaY(minHeight);
                fullscreenArtRect.SetSizeDeltaY(0f);
                dynamicRect.anchoredPosition = closedRect.anchoredPosition;
                dynamicRect.anchorMin = closedRect.anchorMin;
                dynamicRect.anchorMax = closedRect.anchorMax;
                dynamicRect.sizeDelta = closedRect.sizeDelta;
                dynamicRect.localScale = closedRect.localScale;
                openCanvas.alpha = 0f;
                closedCanvas.alpha = 1f;
                lowerAccent.SetAlpha(0f);
                upperAccent.fillAmount = 0;
                // The closed-state canvas takes input only in Min.
                closedCanvas.interactable = true;
                closedCanvas.blocksRaycasts = true;

                break;
        }

        if (resetScrollContent)
        {
            scroller.content.SetAnchoredPosY(0f);
        }

        SetDrawerState(newState);
    }

    private void SetDrawerState(DrawerState newState)
    {
        // previousDrawerState is what ToggleState reads to pick the direction out of Half.
        previousDrawerState = currDrawerState;
        currDrawerState = newState;

        onDrawerStateChange?.Invoke(newState);
    }

    private IEnumerator TransitionAnim(DrawerState newState)
    {
        // Halts scroll inertia and sets isDragging, so Update keeps sprites, accents and layout in
        // step with the height animated here.
        scroller.StopMovement();
        isDragging = true;

        float startSizeDeltaY = panelRect.sizeDelta.y;
        float endSizeDeltaY = openHeight;
        if (newState == DrawerState.Min)
        {
            endSizeDeltaY = minHeight;
        }
        else if (newState == DrawerState.Half)
        {
            endSizeDeltaY = halfHeight;
        }

        float letterboxStartOffset = fullscreenArtRect.sizeDelta.y;
        // The letterbox art moves toward tOffset only for Full and toward 0 otherwise.
        float letterboxEndOffset = newState == DrawerState.Full ? tOffset : 0f;

        float duration = 0.25f;

        // A bottom-centre pivot makes the art grow and shrink from its bottom edge.
        fullscreenArtRect.pivot = new Vector2(0.5f, 0f);

        // x advances by the smoothed frame time and rarely lands exactly on 0.25, so the final
        // values are set after the loop.
        for (float x = 0f; x < duration; x += Time.smoothDeltaTime)
        {
            float evaluateValue = openCloseAnimCurve.Evaluate(x / duration);

            panelRect.SetSizeDeltaY(Mathf.Lerp(startSizeDeltaY, endSizeDeltaY, evaluateValue));
            fullscreenArtRect.SetSizeDeltaY(Mathf.Lerp(letterboxStartOffset, letterboxEndOffset, evaluateValue));

            // Any key or pointer button held during the animation marks the press, so the drag
            // handlers ignore it.
            if (Input.anyKey)
            {
                isClickedWhileMoving = true;
            }

            yield return null;
        }

        panelRect.SetSizeDeltaY(endSizeDeltaY);
        fullscreenArtRect.SetSizeDeltaY(letterboxEndOffset);

        // In half mode Half and Full both use the open layout; otherwise only Full does.
        if (openAtHalfHeight)
        {
            dynamicRect.anchoredPosition = newState == DrawerState.Min ? closedRect.anchoredPosition : openRect.anchoredPosition;
            dynamicRect.anchorMin = newState == DrawerState.Min ? closedRect.anchorMin : openRect.anchorMin;
            dynamicRect.anchorMax = newState == DrawerState.Min ? closedRect.anchorMax : openRect.anchorMax;
            dynamicRect.sizeDelta = newState == DrawerState.Min ? closedRect.sizeDelta : openRect.sizeDelta;
            dynamicRect.localScale = newState == DrawerState.Min ? closedRect.localScale : openRect.localScale;
            openCanvas.alpha = newState == DrawerState.Min ? 0f : 1f;
            closedCanvas.alpha = newState == DrawerState.Min ? 1f : 0f;
        }
        else
        {
            dynamicRect.anchoredPosition = newState == DrawerState.Full ? openRect.anchoredPosition : closedRect.anchoredPosition;
            dynamicRect.anchorMin = newState == DrawerState.Full ? openRect.anchorMin : closedRect.anchorMin;
            dynamicRect.anchorMax = newState == DrawerState.Full ? openRect.anchorMax : closedRect.anchorMax;
            dynamicRect.sizeDelta = newState == DrawerState.Full ? openRect.sizeDelta : closedRect.sizeDelta;
            dynamicRect.localScale = newState == DrawerState.Full ? openRect.localScale : closedRect.localScale;
            openCanvas.alpha = newState == DrawerState.Full ? 1f : 0f;
            closedCanvas.alpha = newState == DrawerState.Full ? 0f : 1f;
        }

        closedCanvas.interactable = newState == DrawerState.Min;
        closedCanvas.blocksRaycasts = newState == DrawerState.Min;

        // The state is committed and the callback raised before the busy flags are cleared, so a
        // callback still sees the drawer as transitioning.
        SetDrawerState(newState);

        isDragging = false;
        transitionCoroutine = null;
        isClickedWhileMoving = false;
    }
}
