/*
 * Lets a deck editor card be dragged. When a drag begins it builds a scaled clone inside a
 * container on the drag canvas, makes it follow the pointer and enables the drop target; when the
 * drag ends it removes them again. SetupClonedDrag must be called first, since dragging works only
 * with dragEnabled set and a canvas given. A static flag on HUBEditDeckController marks the drag,
 * and collection scrolling is paused meanwhile. A mouse-up watcher run on AnywhereCoroutine covers
 * drags that end without OnEndDrag and removes the clone one frame later.
 */
using System.Collections;
using CardDatabase.DataAccess;
using Rainier.Commerce;
using SharedLogicUtils;
using SharedLogicUtils.TelemetryData;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class CardEditorDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    [Tooltip("Button used on parent card so we can disable when dragging and prevent a click")]
    [SerializeField] private Button cardStubButton;

    public HUBEditDeckController DeckController
    {
        get => deckController;
        set => deckController = value;
    }

    private HUBEditDeckController deckController;
    private CardDropTarget cardDropTarget;
    private CardDropAction cardActionType;

    #region Edit Drag

    /// <summary>
    /// The watcher starts first; the stub button is disabled so the release does not count as a
    /// click, and all overlays close.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        StartDestroyOnMouseUpProtection();
        EditorDragEnabled(true);
        CreateDraggedCard(eventData);
        EnableCardDropTarget(true);
        EnableCardStubButton(false);
        ManagerSingleton<OverlayManager>.instance.CloseAllOverlays();
    }

    private ICoroutineCommand destroyOnMouseUpCommand;

    // Sometimes EndDrag doesn't get called by the raycaster when the card is moved very quickly off screen
    // Until the limitation is resolved, this is a work around:
    // Checks for mouse up and destroys card if it was unexpectedly left in overlay
    
    private void StartDestroyOnMouseUpProtection()
    {
        // Stops any earlier watcher, so one runs per card at a time.
        destroyOnMouseUpCommand?.Stop();
        destroyOnMouseUpCommand = AnywhereCoroutine.Instance
            .Run(DestroyDraggedOnMouseUp);
    }

    private void EditorDragEnabled(bool isEditorDragging)
    {
        // The flag is static, so it is shared by every instance.
        HUBEditDeckController.IsEditorDragging = isEditorDragging;
        if (DeckController != null)
        {
            DeckController.EnableCollectionScroll(!isEditorDragging);
        }
    }

    private void EnableCardStubButton(bool isActive)
    {
        if (cardStubButton != null)
        {
            cardStubButton.interactable = isActive;
        }
    }

    #endregion

    #region On Drag

    public void OnDrag(PointerEventData eventData)
    {
        UpdateDraggedCard(eventData);
    }

    #endregion

    #region End Drag

    public void OnEndDrag(PointerEventData eventData)
    {
        HandleEndDragOrDrop();
    }

    private IEnumerator DestroyDraggedOnMouseUp()
    {
        while (true)
        {
            // Acts only while a container exists and the left button is released, then hands
            // teardown to ForceRemoveCard and ends itself.
            if (dragContainer && Input.GetMouseButtonUp(0))
            {
                forceRemoveCardCommand?.Stop();
                forceRemoveCardCommand = AnywhereCoroutine.Instance.Run(ForceRemoveCard);
                destroyOnMouseUpCommand = null;
                yield break;
            }

            yield return null; 
        }
    }

    private ICoroutineCommand forceRemoveCardCommand;

    // Receiver has an "EndDragOrDrop" handler for calling when EndDrag and OnDrop conditions don't quite overlap
    private IEnumerator ForceRemoveCard()
    {
        // Waiting a frame lets a normal OnEndDrag run first; a container it destroyed then tests
        // false, so the teardown is not repeated.
        yield return null;
        if (dragContainer)
        {
            HandleEndDragOrDrop();
        }

        forceRemoveCardCommand = null;
    }

    /// <summary>
    /// Reverses each step taken when the drag began; it is public so drop receivers can call it
    /// too.
    /// </summary>
    public void HandleEndDragOrDrop()
    {
        EditorDragEnabled(false);
        EnableCardDropTarget(false);
        EnableCardStubButton(true);
        DestroyDraggedCard();
    }

    #endregion

    private CardDataRow targetCard;

    public CardDataRow TargetCard => targetCard;

    /// <summary>
    /// targetCard starts as the preferred display card picked with false, and the drop target stays
    /// hidden until a drag begins.
    /// </summary>
    public void SetupClonedDrag(bool dragEnabled,
        ArchetypeDBCards dbCards,
        Transform dragCanvas = null,
        CardDropTarget cardDropTarget = null,
        CardDropAction cardActionType = CardDropAction.Add)
    {
        this.dbCards = dbCards;
        targetCard = dbCards.GetPreferredDisplayCard(false);
        this.dragEnabled = dragEnabled;
        this.dragCanvas = dragCanvas;
        this.cardDropTarget = cardDropTarget;
        this.cardActionType = cardActionType;

        EnableCardDropTarget(false);

    }

    public CardDropAction DropAction => cardActionType;

    private void EnableCardDropTarget(bool isEnabled)
    {
        // Needs both a possible drag and an assigned target.
        if (CanDrag && cardDropTarget != null)
        {
            cardDropTarget.DropTargetActive(isEnabled);
        }
    }

    #region Card Drag and Drop helper methods

    private string NoDragCanvasError =
        $"No dragCanvas was set in CardEditorDrag drag will not work. Call SetupClonedDrag to set canvas before use.";

    private bool CanDrag => dragEnabled && dragCanvas != null;

    [Tooltip("What size to increase the dragged card by")]
    [SerializeField] private Vector3 dragScale = new Vector3(1.1f, 1.1f, 1f);

    [Tooltip("Aspect Ratio if not set in component.")]
    [SerializeField] private float defaultAspectRatio = 0.7159091f;

    private bool dragEnabled;
    private Vector3 dragOffset;
    private Transform dragCanvas;
    private RectTransform dragContainer;

    private ArchetypeDBCards dbCards;
    
    /// <summary>
    /// Converts the pointer's screen position to the canvas's local space with Camera.main, back to
    /// world space, and adds the grab offset so the card keeps its spot under the pointer.
    /// </summary>
    void UpdateDraggedCard(PointerEventData eventData)
    {
        if (CanDrag && dragContainer != null)
        {
            Vector2 mouseCanvasPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) dragCanvas.transform,
                eventData.position, Camera.main, out mouseCanvasPos);

            dragContainer.transform.position = dragCanvas.transform.TransformPoint(mouseCanvasPos) + dragOffset;
        }
    }

    private void DestroyDraggedCard()
    {
        if (CanDrag && dragContainer != null)
        {
            Destroy(dragContainer.gameObject);
        }
    }

    private void CreateDraggedCard(PointerEventData eventData)
    {
        if (CanDrag)
        {
            Vector2 mouseCanvasPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) dragCanvas,
                eventData.pressPosition, Camera.main, out mouseCanvasPos);
            // The offset from the press point to the card keeps the clone from jumping to center
            // on the pointer.
            dragOffset = transform.position - dragCanvas.transform.TransformPoint(mouseCanvasPos);

            var dragChild = CreateCardCopy();

            // The new container keeps its world position under the canvas and is made the last
            // sibling, so it draws on top.
            dragContainer = new GameObject().AddComponent<RectTransform>();
            dragContainer.transform.SetParent(dragCanvas, true);
            dragContainer.transform.SetAsLastSibling();
            dragChild.transform.SetParent(dragContainer);

            //Ensure the object on the mouse doesn't block the active drop target/other drop targets
            dragChild.GetComponent<InvisibleUIRaycastTarget>().enabled = false;

            RectTransform editCardRect = GetComponent<RectTransform>();
            // The container copies the source card's rect size and then grows by dragScale.
            dragContainer.sizeDelta = new Vector2(editCardRect.rect.width, editCardRect.rect.height);
            dragContainer.transform.localScale = dragScale;
        }
        else
        {
            // Drag was enabled but no canvas was set, so the flag set at begin is reset instead of
            // staying on.
            if (dragEnabled && dragCanvas == null)
            {
                EditorDragEnabled(false);
            }
        }
    }

    private GameObject CreateCardCopy()
    {
        // Instantiate copies this whole GameObject, including this component.
        var dropChild = Instantiate(gameObject);
        
        var ratio = dropChild.GetComponent<AspectRatioFitter>();
        if (ratio == null)
        {
            ratio = dropChild.AddComponent<AspectRatioFitter>();
            ratio.aspectRatio = defaultAspectRatio;
        }

        // Height controls width, so the clone keeps card proportions inside the container.
        ratio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;

        var invisibleUiTarget = dropChild.GetComponent<InvisibleUIRaycastTarget>();
        if (invisibleUiTarget != null)
        {
            invisibleUiTarget.raycastTarget = false;
        }

        var cardStubParts = dropChild.GetComponent<CardStubParts>();
        if (cardStubParts != null)
        {
            cardStubParts.HideCount(true);
        }

        // Re-picks the card, passing true only for Add drops; TargetCard returns this value after
        // a drag has begun.
        targetCard = dbCards.GetPreferredDisplayCard(DropAction == CardDropAction.Add);
        return dropChild;
    }

    /// <summary>
    /// Chosen in SetupClonedDrag and read through DropAction.
    /// </summary>
    public enum CardDropAction
    {
        Add,
        Remove
    }
    #endregion
}
