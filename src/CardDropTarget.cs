/*
 * Acts as a drop zone in the deck editor: while active it enables its raycast target, animator and
 * highlight and hover objects. A card dragged onto it is added to or removed from the deck through
 * the edit controller, according to the drag handler's drop action. SetFtueDrop arms a one-shot
 * callback and moves this object under the main menu blocker; the next handled drop invokes the
 * callback and restores the original parent.
 */
using CardDatabase.DataAccess;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CardDropTarget : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private InvisibleUIRaycastTarget invisibleTarget;
    [SerializeField]
    private GameObject[] highlightObjects;
    [SerializeField]
    private GameObject[] hoverObjects;
    [SerializeField]
    private Animator targetAnimator;
    [SerializeField]
    private HUBEditDeckController editController;

    [SerializeField]
    private float autoScrollDuration = 0.25f;

    /// <summary>
    /// Gate for OnDrop, set only by DropTargetActive; Start begins with it off.
    /// </summary>
    private bool isTargetActive;

    private Transform originalParent;
    bool hasFtueDrop;
    UnityAction ftueDrop;

    private void Start()
    {
        DropTargetActive(false);
        EnableHoverObjects(false);
        EnableHighlightObjects(false);
    }

    private void EnableAnimator(bool isEnabled)
    {
        if (targetAnimator != null)
            targetAnimator.enabled = isEnabled;
    }

    private void EnableHighlightObjects(bool isActive)
    {
        if (highlightObjects.Length != 0)
        {
            for (int i = 0; i < highlightObjects.Length; i++)
            {
                highlightObjects[i]?.SetActive(isActive);
            }
        }
    }

    private void EnableHoverObjects(bool isActive)
    {
        if (hoverObjects.Length != 0)
        {
            for (int i = 0; i < hoverObjects.Length; i++)
            {
                hoverObjects[i]?.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// Switches the invisible raycast target along with the visuals, so an inactive target stops
    /// receiving UI raycasts.
    /// </summary>
    public void DropTargetActive(bool isActive)
    {
        isTargetActive = isActive;

        if(invisibleTarget != null)
            invisibleTarget.raycastTarget = isActive;       
        
        EnableAnimator(isActive);
        EnableHighlightObjects(isActive);
        EnableHoverObjects(isActive);
    }

    public void SetFtueDrop(UnityAction ftueDrop)
    {
        this.ftueDrop = ftueDrop;
        // Calling this again before a drop would overwrite originalParent with the blocker.
        originalParent = transform.parent;
        transform.parent = ManagerSingleton<RainierManager>.instance._mainMenuController.blocker.transform;
        hasFtueDrop = true;
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (isTargetActive)
        {
            CardStubParts cardScript = eventData.pointerDrag.GetComponent<CardStubParts>();
            if (cardScript != null && cardScript.DragHandler != null)
            {
                CardDataRow card = cardScript.DragHandler.TargetCard;
                CardEditorDrag.CardDropAction fromAction = cardScript.DragHandler.DropAction;

                switch(fromAction)
                {
                    case CardEditorDrag.CardDropAction.Add:
                        // Adds only if the edit controller accepts the card for the format
                        // currently selected in the validation manager; a refused add still counts
                        // as a handled drop below.
                        if (editController.CanAddCard(card, ManagerSingleton<DeckValidationManager>.instance.CurrentFormat))
                            editController.AddCard(card, true);
                        break;
                    case CardEditorDrag.CardDropAction.Remove:
                        editController.RemoveCard(card);
                        break;
                }

                // Runs after the add or remove whatever its outcome, then disarms so the callback
                // fires once.
                if (hasFtueDrop)
                {
                    ftueDrop.Invoke();
                    ftueDrop = null;
                    hasFtueDrop = false;
                    transform.parent = originalParent;
                }

                // Ends the drag for every drop handled here, including drop actions that match
                // neither case.
                cardScript.DragHandler.HandleEndDragOrDrop();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        targetAnimator.SetBool("isHovering", true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetAnimator.SetBool("isHovering", false);
    }
}
