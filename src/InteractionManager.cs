/*
 * Routes each frame's pointer input, from the mouse buttons or the first touch, to at most one
 * IInteractable at a time. Update reads button state, which GetInteractionStateInfo locks to
 * whichever button went down first. DoRaycastLogic then finds what lies under the pointer from a
 * UI hit and a physics ray against card layers. ProcessHits and ProcessMisses turn that into
 * OnEnter, OnDown, OnDrag, OnUp and OnExit calls on the Interaction held in currentInteraction.
 * The component runs only in scenes whose name contains "Match".
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

#nullable enable
/// <summary>
/// Payload handed to every IInteractable callback: the screen position the event refers to, the
/// manager that raised it, and isAltClick, which is true only for events caused by the right
/// button.
/// </summary>
public struct TouchInfo
{
    public TouchInfo(Vector3 touchPosScreen, InteractionManager manager, bool isAltClick)
    {
        this.touchPosScreen = touchPosScreen;
        this.manager = manager;
        this.isAltClick = isAltClick;
    }
    public InteractionManager manager;
    public Vector3 touchPosScreen;
    public bool isAltClick;
}

public class InteractionManager : ManagerSingleton<InteractionManager>
{
    const int raycastCount = 10;
    [SerializeField] float maxRaycastDistance;
    public float MaxRaycastDistance { get { return maxRaycastDistance; } }
    const int minDragThreshold = 1;

    public bool invertMask;

    //------------------------------------------------------

    [Header("References")] public Camera targetCamera;

    /// <summary>
    /// The one interactable currently entered or held; null when the pointer is over nothing
    /// interactable and no button keeps an interaction alive.
    /// </summary>
    Interaction currentInteraction;
    Interaction inactiveInteraction;

    /// <summary>
    /// hitTargets is rebuilt every frame and ends with at most one entry, either the UI hit or the
    /// card hit that replaced it.
    /// </summary>
    [Header("Variables")] readonly List<RaycastResult> hitTargets = new List<RaycastResult>();
    readonly List<GameObject> hitGameObjects = new List<GameObject>();

    public enum ClickType
    {
        None,
        LeftClick,
        RightClick
    }

    /// <summary>
    /// Which button owns the current press; while it is set, the other button's flags are
    /// suppressed until neither button is held.
    /// </summary>
    private ClickType currentClickType;

    /// <summary>
    /// Set by OnApplicationFocus so the next GetInteractionStateInfo call can fake a release of the
    /// owning button.
    /// </summary>
    private bool lostFocus;

    //------------------------------------------------------

    private PointerEventData _localPointerEventData;
    private RaycastHit _hitInteractableInfo;
    private RaycastResult _localRaycastResult;
    private LayerMask _cardRaycastMask;
    private Ray _localRay;
    /// <summary>
    /// Filled by AssignInputModule after a switch into a match scene, or lazily in DoRaycastLogic,
    /// and cleared when leaving a match scene.
    /// </summary>
    private IPointerEventDataProvider? _pointerEventDataProvider;
    [SerializeField] private string currInteractionName;

    public void ClearCurrentInteraction()
    {
        currentInteraction = null;
    }

    public void Disable()
    {
        enabled = false;
    }

    private void Start()
    {
        // Only colliders on these three layers can become card hits for the physics ray.
        _cardRaycastMask = LayerMask.GetMask("CardUI", "CardTable", "CardHand");
        _localPointerEventData = new PointerEventData(EventSystem.current);

        // The scene-change handler is registered before the scene check, so a later switch into a
        // match scene can re-enable a component disabled here.
        SceneManager.activeSceneChanged += OnActiveSceneChanged;

        bool isMatchScene = SceneManager.GetActiveScene().name.Contains("Match");
        if (!isMatchScene)
        {
            Disable();
        }
    }
    
    private bool IsCurrentInputModuleAvailable => EventSystem.current && EventSystem.current.currentInputModule;
    
    private void OnActiveSceneChanged(Scene fromScene, Scene toScene)
    {
        // The handler stays subscribed to the static event, so it can run after this component is
        // destroyed; Unity's null check on this stops it from touching a dead object.
        if (!this)
        {
            return;
        }

        if (toScene.name.Contains("Match"))
        {
            enabled = true;
            // The input module may not exist yet right after the switch, so a coroutine on
            // AnywhereCoroutine's runner polls each frame until it does.
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AssignExposedInputModuleWhenReady());
        }
        else
        {
            Disable();
            _pointerEventDataProvider = null;
        }
    }
    private IEnumerator AssignExposedInputModuleWhenReady()
    {
        while (!IsCurrentInputModuleAvailable)
        {
            yield return null;
        }
        AssignInputModule();
    }

    private void AssignInputModule()
    {
        // A module that already exposes pointer data is used as is; otherwise an existing provider
        // component on the EventSystem object is reused, and only when none exists is an
        // ExposedInputModule added.
        if (EventSystem.current.currentInputModule is IPointerEventDataProvider pointerData)
        {
            _pointerEventDataProvider = pointerData;
            return;
        }
        
        _pointerEventDataProvider = null;
        if (!EventSystem.current.gameObject.TryGetComponent(out _pointerEventDataProvider))
        {
            _pointerEventDataProvider = EventSystem.current.gameObject.AddComponent<ExposedInputModule>();
        }

        if (_pointerEventDataProvider is BaseInputModule baseInput)
        {
            baseInput.ActivateModule(); // If the input system gets switched out in the middle of gameplay, this re-enables it and allows it to respond immediately
        }
    }

    void Update()
    {
        DoRaycastLogic();
    }

    void DoRaycastLogic()
    {
        // Flags come back already filtered to the button that owns the press, so at most one of
        // the left and right sets can be true in a frame.
        GetInteractionStateInfo(out Vector3 touchPosScreen, out bool isFirstLeftClick, out bool releasedLeftClick, out bool isLeftMouseDown,
                                out bool isFirstRightClick, out bool releasedRightClick, out bool isRightMouseDown);

        bool currInteractionIsValid = isLeftMouseDown && (currentInteraction != null);

        // Raycasting is skipped only while the left button stays held on an existing interaction
        // after its first frame; hitTargets then stays empty and ProcessHits takes its no-target
        // path, so a dragged card keeps getting OnDrag after the pointer leaves it. A held right
        // button still raycasts every frame.
        bool shouldUpdateRaycast = !currInteractionIsValid || isFirstLeftClick || isFirstRightClick;

        hitTargets.Clear();
        hitGameObjects.Clear();

        if (shouldUpdateRaycast)
        {
            _localPointerEventData.position = touchPosScreen;

            PointerEventData? uiHitResult = null;
            if (_pointerEventDataProvider == null)
            {
                // Covers frames before AssignExposedInputModuleWhenReady has finished; only a
                // current module that itself implements the interface is picked up here.
                _pointerEventDataProvider = EventSystem.current?.currentInputModule as IPointerEventDataProvider;
            }
          
            if (_pointerEventDataProvider != null  &&
                IsInputOverUIElement(out int foundInputID))
            {
                uiHitResult = _pointerEventDataProvider.LastPointerEventData(foundInputID);
                if (uiHitResult != null)
                {
                    hitTargets.Add(uiHitResult.pointerCurrentRaycast);
                }
                else
                {
                    Debug.LogWarning($"Last Pointer Event Data for inputID {foundInputID} is null, which shouldn't be possible if IsInputOverUIElement returned true and returned the same ID.");
                }
            }

            if (targetCamera)
            {
                _localRay = GetTouchRay(touchPosScreen);

                // The UI hit survives only when its distance is strictly smaller than the card's:
                // a UI hit at 2 against a card at 5 is kept, while 5 against 2 gives way to the
                // card.
                if (Physics.Raycast(_localRay, out _hitInteractableInfo, maxRaycastDistance, _cardRaycastMask))
                {
                    // if we hit a card, but it's past the UI, then ignore the card and keep the UI object.
                    // if they are the same distance, priority goes to the UI element, since it's a prerequisite to animate the card
                    if (!(uiHitResult != null && uiHitResult.pointerCurrentRaycast.distance < _hitInteractableInfo.distance))
                    {
                        // the prior raycast is removed since there can only be one interactable hit at a time
                        hitTargets.Clear();
                        _localRaycastResult.worldPosition = _hitInteractableInfo.point;
                        _localRaycastResult.screenPosition = touchPosScreen;

                        // A collider carrying a CardInteractionRouter stands in for another
                        // object, so the hit is recorded on the router's Interactable object,
                        // which is where ProcessHits looks for IInteractable.
                        CardInteractionRouter? router = _hitInteractableInfo.collider.GetComponent<CardInteractionRouter>();
                        _localRaycastResult.gameObject = router ? router.Interactable.gameObject : _hitInteractableInfo.collider.gameObject;
                        if (!hitGameObjects.Contains(_localRaycastResult.gameObject))
                        {
                            hitTargets.Add(_localRaycastResult);
                            hitGameObjects.Add(_localRaycastResult.gameObject);
                        }
                    }
                }
            }
                // -----------------------------------------------------
            ProcessHits(isFirstLeftClick, isLeftMouseDown, releasedLeftClick, isFirstRightClick, isRightMouseDown, releasedRightClick);
            // ProcessMisses reads the interactedThisFrame flag that ProcessHits has just set, so
            // the two calls must stay in this order.
            ProcessMisses(isLeftMouseDown, releasedLeftClick, isRightMouseDown, releasedRightClick);
        }
        //else update the hit definition
        else if (releasedLeftClick || currentInteraction != null)
        {
            ProcessHits(isFirstLeftClick, isLeftMouseDown, releasedLeftClick, isFirstRightClick, isRightMouseDown, releasedRightClick);
            ProcessMisses(isLeftMouseDown, releasedLeftClick, isRightMouseDown, releasedRightClick);
        }
    }

    /// <summary>
    /// The first touch is checked by its finger ID; otherwise the result falls back to the
    /// parameterless mouse check, whose pointer ID in Unity is -1, matching the ID reported here.
    /// </summary>
    private bool IsInputOverUIElement(out int foundInputID)
    {
        if(Input.touchCount > 0)
        {
            var touchID = Input.GetTouch(0).fingerId;

            if(EventSystem.current.IsPointerOverGameObject(touchID))
            {
                foundInputID = touchID;
                return true;
            }
        }

        foundInputID = -1;
        return EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// The first button down owns the press: if left begins while the type is None it becomes
    /// LeftClick, and right-button flags stay false until no button is held, when the type returns
    /// to None. If both begin in the same frame, left wins. The release frame still reports its
    /// release flag, because the reset happens after the flags are read.
    /// </summary>
    private void GetInteractionStateInfo(out Vector3 touchPosScreen,
                                         out bool isFirstLeftClick, out bool releasedLeftClick, out bool isLeftMouseDown,
                                         out bool isFirstRightClick, out bool releasedRightClick, out bool isRightMouseDown)
    {
        touchPosScreen = InputManager.ClickPosition();
        isFirstLeftClick = InputManager.IsClickBegin();
        releasedLeftClick = InputManager.IsClickUp();
        isFirstRightClick = InputManager.IsRightClickBegin();
        releasedRightClick = InputManager.IsRightClickUp();
        isLeftMouseDown = isFirstLeftClick || InputManager.IsClickHeld();
        isRightMouseDown = isFirstRightClick || InputManager.IsRightClickHeld();

        if (currentClickType == ClickType.None)
        {
            if (isFirstLeftClick)
            {
                currentClickType = ClickType.LeftClick;
            }
            else if (isFirstRightClick)
            {
                currentClickType = ClickType.RightClick;
            }
        }
        else
        {
            // After focus loss the owning button is reported as released this frame, with its
            // begin and held flags cleared, so OnUp is delivered instead of a drag carrying on;
            // since nothing then counts as held, the type also resets to None below.
            if (lostFocus)
            {
                if (currentClickType == ClickType.LeftClick)
                {
                    isFirstRightClick = false;
                    releasedRightClick = false;
                    isRightMouseDown = false;

                    releasedLeftClick = true;
                    isFirstLeftClick = false;
                    isLeftMouseDown = false;
                }
                else if (currentClickType == ClickType.RightClick)
                {
                    releasedRightClick = true;
                    isFirstRightClick = false;
                    isRightMouseDown = false;

                    releasedLeftClick = false;
                    isFirstLeftClick = false;
                    isLeftMouseDown = false;
                }

                lostFocus = false;
            }
        }
        
        if (currentClickType != ClickType.LeftClick)
        {
            isFirstLeftClick = false;
            isLeftMouseDown = false;
            releasedLeftClick = false;
        }

        if (currentClickType != ClickType.RightClick)
        {
            isFirstRightClick = false;
            isRightMouseDown = false;
            releasedRightClick = false;
        }

        if (currentClickType != ClickType.None && !isLeftMouseDown && !isRightMouseDown)
        {
            currentClickType = ClickType.None;
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Only flagged while an interaction exists; with nothing active there is no press to
        // release.
        if (!hasFocus && currentInteraction != null)
        {
           lostFocus = true;
        }
    }

    /// <summary>
    /// Only the current interaction carries the flag, so clearing it is enough; a matching target
    /// in ProcessHits sets it back to true.
    /// </summary>
    void MarkAllInteractablesAsUnprocessed()
    {
        currentInteraction?.SetInteractedWith(false);
    }

    /// <summary>
    /// The Conditional attribute strips calls to this method unless ENABLE_DEBUG is defined;
    /// entries are numbered hit0, hit1 and so on, counting only targets that can interact.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    void LogHitTargets()
    {
        int i = 0;
        foreach (var target in hitTargets)
        {
            if (target.gameObject == null)
            {
                continue;
            }

            IInteractable? interactable = target.gameObject.GetComponent<IInteractable>();
            if (interactable != null)
            {
                if (interactable.canInteract)
                {
                    ConsoleProDebug.Watch($"hit{i}", target.gameObject.name);
                    i++;
                }
            }
        }
    }

    void ProcessHits(bool isFirstLeftClick, bool isLeftMouseDown, bool releasedLeftClick,
        bool isFirstRightClick, bool isRightMouseDown, bool releasedRightClick)
    {
        // The first target with an IInteractable whose canInteract is true decides the frame. If
        // it is the current interactable, button events go to it. A different one is skipped while
        // a button is held, so a drag is not handed to another card. Otherwise the old interaction
        // is closed and a new one starts.
        MarkAllInteractablesAsUnprocessed();

        int validTargetCount = 0;
        for (int i = 0; i < hitTargets.Count; i++)
        {
            RaycastResult target = hitTargets[i];

            if (!target.gameObject)
            {
                continue;
            }

            IInteractable? interactable = target.gameObject.GetComponent<IInteractable>();

            if (interactable is not {canInteract: true})
            {
                continue;
            }

            ++validTargetCount;

            if (currentInteraction != null && currentInteraction.interactable == interactable)
            {
                currentInteraction.SetInteractedWith(true);
                
                currentInteraction.pointerOverObject = true;

                // Distance is measured before lastTouchPosScreen moves, and the stored position
                // only moves once the 1-pixel threshold is exceeded, so small motions add up: from
                // (100,100), (100.6,100) gives 0.6 and no drag, then (101.2,100) gives 1.2, sends
                // OnDrag and stores the new position.
                float dist = Vector2.Distance(currentInteraction.lastTouchPosScreen, target.screenPosition);

                if (dist > minDragThreshold)
                    currentInteraction.lastTouchPosScreen = target.screenPosition;

                if (isFirstLeftClick)
                {
                    currentInteraction.interactable.OnDown(new TouchInfo(target.screenPosition, this, false));
                   
                }

                if (isFirstRightClick)
                {
                    currentInteraction.interactable.OnDown(new TouchInfo(target.screenPosition, this, true));
                }

                if (!currentInteraction.pointerOverObject)
                {
                    currentInteraction.lastTouchPosScreen = target.screenPosition;
                    currentInteraction.pointerOverObject = true;
                    
                    currentInteraction.interactable.OnEnter(new TouchInfo(target.screenPosition, this, false));
                }

                // A release takes precedence over a drag, so the frame a button comes up sends
                // OnUp and no OnDrag.
                if (releasedLeftClick)
                {
                    currentInteraction.interactable.OnUp(new TouchInfo(target.screenPosition, this, false));
                }
                else if (isLeftMouseDown)
                {
                    if (dist > minDragThreshold)
                    {
                        currentInteraction.interactable.OnDrag(new TouchInfo(target.screenPosition, this, false));
                    }
                }

                if (releasedRightClick)
                {
                    currentInteraction.interactable.OnUp(new TouchInfo(target.screenPosition, this, true));
                }
                else if (isRightMouseDown)
                {
                    if (dist > minDragThreshold)
                    {
                        currentInteraction.interactable.OnDrag(new TouchInfo(target.screenPosition, this, true));
                    }
                }

                break;
            }
            
            // pointerDown is not enough of a check, other touches can start an interaction if UIcards are top on the stack however you can get into weird situations
            // where a card is picked up, then switched to another card  mid drag it starst an interaction on the new card. 
            else if ((isLeftMouseDown | isRightMouseDown) && (currentInteraction != null))
            {
                continue;
            }
            
            else
            {
                if (currentInteraction != null)
                {
                    // The previous interactable is closed at the raw click position, since the hit
                    // position belongs to the new target.
                    currentInteraction.interactable.OnExit(new TouchInfo(InputManager.ClickPosition(), this, false));

                    if (releasedLeftClick)
                    {
                        currentInteraction.interactable.OnUp(new TouchInfo(InputManager.ClickPosition(), this, false));
                    }
                    
                    if (releasedRightClick)
                    {
                        currentInteraction.interactable.OnUp(new TouchInfo(InputManager.ClickPosition(), this, true));
                    }
                }

                // The new Interaction starts marked as interacted and under the pointer, so
                // ProcessMisses leaves it alone this frame.
                currentInteraction = new Interaction(interactable, true, true);
                currentInteraction.lastTouchPosScreen = target.screenPosition;
                currentInteraction.interactable.OnEnter(new TouchInfo(target.screenPosition, this, false));
                
                if (isFirstLeftClick)
                {
                    currentInteraction.interactable.OnDown(new TouchInfo(target.screenPosition, this, false));
                }

                if (isFirstRightClick)
                {
                    currentInteraction.interactable.OnDown(new TouchInfo(target.screenPosition, this, true));
                }

                break;
            }
        }

        // With no valid target but a held button, the interaction is kept alive and drags are
        // reported from the raw click position under the same threshold rule; isAltClick follows
        // whether the right button is the one held.
        if (validTargetCount == 0 && currentInteraction != null && (isLeftMouseDown | isRightMouseDown))
        {
            currentInteraction.SetInteractedWith(true);

            Vector3 touchPosScreen = InputManager.ClickPosition();

            float dist = Vector2.Distance(currentInteraction.lastTouchPosScreen, touchPosScreen);
            
            if (dist > minDragThreshold)
            {
                currentInteraction.lastTouchPosScreen = touchPosScreen;
                currentInteraction.interactable.OnDrag(new TouchInfo(touchPosScreen, this, isRightMouseDown));
            }
        }
    }

    void ProcessMisses(bool isLeftMouseDown, bool releasedLeftClick, bool isRightMouseDown, bool releasedRightClick)
    {
        // Reached only by an interaction ProcessHits did not touch, meaning the pointer has left
        // it; once no button is held it is dropped, so the next hit starts a fresh Interaction.
        if (currentInteraction == null || currentInteraction.interactedThisFrame)
        {
            return;
        }

        bool resetInteraction = false;        

        currentInteraction.interactable.OnExit(new TouchInfo(InputManager.ClickPosition(), this, false));

        currentInteraction.pointerOverObject = false;

        if (!isLeftMouseDown && !isRightMouseDown)
        {
            resetInteraction = true;
        }

        if (isLeftMouseDown)
        {
            currentInteraction.interactable.OnDrag(new TouchInfo(InputManager.ClickPosition(), this, false));
        }
        else if (releasedLeftClick)
        {
            currentInteraction.interactable.OnUp(new TouchInfo(InputManager.ClickPosition(), this, false));
        }

        if (isRightMouseDown)
        {
            currentInteraction.interactable.OnDrag(new TouchInfo(InputManager.ClickPosition(), this, true));
        }
        else if (releasedRightClick)
        {
            currentInteraction.interactable.OnUp(new TouchInfo(InputManager.ClickPosition(), this, true));
        }

        if (resetInteraction)
        {
            currentInteraction = null;
        }
    }

    Ray GetTouchRay(Vector3 touchPosScreen)
    {
        return targetCamera.ScreenPointToRay(touchPosScreen);
    }

    /// <summary>
    /// Record of the interactable being entered or dragged; interactedThisFrame is the handshake
    /// between ProcessHits, which sets it, and ProcessMisses, which reads it.
    /// </summary>
    private class Interaction
    {
        public bool pointerOverObject;
        public IInteractable? interactable;
        public Vector2 lastTouchPosScreen;

        public bool interactedThisFrame { get; private set; }

        public void SetInteractedWith(bool interacted)
        {
            interactedThisFrame = interacted;            
        }
        
        public Interaction(IInteractable interactable, bool interactedThisFrame, bool pointerOverObject)
        {
            SetInteractedWith(interactedThisFrame);
            this.interactable = interactable;
            this.pointerOverObject = pointerOverObject;
        }

        /// <summary>
        /// Reinitialises an instance like the constructor and also zeroes lastTouchPosScreen, which
        /// the constructor leaves at its default.
        /// </summary>
        public void Recycle(IInteractable interactable, bool interactedThisFrame, bool pointerOverObject)
        {
            SetInteractedWith(interactedThisFrame);
            this.interactable = interactable;
            this.pointerOverObject = pointerOverObject;

            lastTouchPosScreen.x = lastTouchPosScreen.y = 0;
        }
        
        public override string ToString()
        {
            if (interactable is MonoBehaviour monoInteractable)
            {
                return monoInteractable.name;
            }
            
            return "Non-GameObject interactable";
        }
    }
}
