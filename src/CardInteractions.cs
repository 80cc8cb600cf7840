/*
 * Turns raw pointer events on a card into press, drag, hover, release and tap calls on the card's
 * owner. A tap counts on release only when the press began on this card, lasted under 0.4 seconds
 * and moved under 30 pixels. The release is reported before the tap check. Press state stays in
 * fields from OnDown until OnUp, and Cleanup resets it along with the interactable flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Card3D))]
public class CardInteractions : MonoBehaviour, IInteractable
{
    [SerializeField] private AdjustableBoxCollider colliderSizeController;
    private Card3D card;
    private bool _interactable = true;

    private const float tapThresholdInSeconds = 0.4f;
    private const float tapPixelDistanceThreshold = 30f;

    private float pressStartTime = 0f;
    private Vector3 dragStartPosition = Vector3.zero;
    private float dragDistance = 0f;
    private bool clickStartedInCard = false;

    bool EligibleForClick
    {
        get
        {
            // A press at (100,100) released at (120,110) after 0.3 seconds has moved about 22.4
            // pixels and counts as a tap; released after 0.5 seconds, it does not.
            return clickStartedInCard &&
            Time.time - pressStartTime < tapThresholdInSeconds &&
            dragDistance < tapPixelDistanceThreshold;
        }
    }

    private void Awake()
    {
        card = gameObject.GetComponent<Card3D>();
    }

    public bool canInteract
    {
        get
        {
            return _interactable;
        }
        set
        {
            // Writes are ignored until the card is initialized, so the flag keeps its current
            // value.
            if (!card.isInitialized)
            {
                return;
            }

            _interactable = value;
        }
    }

    public RaycastResult LastRaycast { get; set; }

    public void Cleanup()
    {
        pressStartTime = 0f;
        dragStartPosition = Vector3.zero;
        dragDistance = 0f;
        clickStartedInCard = false;
        _interactable = true;
        LastRaycast.Clear();
    }

    public void OnDown(TouchInfo info)
    {
        clickStartedInCard = true;
        pressStartTime = Time.time;
        dragStartPosition = info.touchPosScreen;
        card.owner.OnCardPressed(card, info.touchPosScreen, info.isAltClick);
    }

    public void OnDrag(TouchInfo info)
    {
        // Alt clicks are never passed on as drags.
        if (info.isAltClick)
        {
            return;
        }

        //Check on Card as card.owner is nulled at match end so this function will throw a null exception when attempting to read description.
        if (card != null && card.owner != null)
        {
            card.owner.OnCardDragged(card, info.touchPosScreen, info.isAltClick);

            // Dragging closes the big-card hover menu if one exists.
            if (MonoSingleton<MatchManager>.instance.bigCardHoverMenu)
            {
                MonoSingleton<MatchManager>.instance.bigCardHoverMenu.Close();
            }
        }
    }

    public void OnEnter(TouchInfo info)
    {
        if (card != null && card.owner != null)
        {
            card.owner.OnEnter(card, info.touchPosScreen);
        }
    }

    public void OnExit(TouchInfo info)
    {
        if (card != null && card.owner != null)
        {
            card.owner.OnExit(card, info.touchPosScreen);
        }
    }

    public void OnUp(TouchInfo info)
    {
        // Without an owner nothing is reported and clickStartedInCard stays set until the next
        // OnDown overwrites it.
        if (card.owner == null)
        {
            return;
        }

        ((ICardInteraction)card.owner).OnCardRelease(card, info.touchPosScreen, info.isAltClick, false);

        // The distance is measured only between the press point and the release point, so a drag
        // that returns to where it started still counts as a tap.
        dragDistance = Vector3.Distance(dragStartPosition, info.touchPosScreen);
        if (EligibleForClick)
        {
            // While FTUEMatchManager blocks inputs, only a card with cardFocused set can be
            // tapped.
            if (!FTUEMatchManager.Instance.blockInputs || card.cardFocused)
            {
                card.owner.OnCardTapped(card, info.touchPosScreen, info.isAltClick);
            }
        }

        clickStartedInCard = false;
    }

    public void ModifyColliderSize(Vector3 sizePercentage, Vector3 pivotPercentage)
    {
        // Without a collider controller the call does nothing.
        if (!colliderSizeController)
            return;
        colliderSizeController.AdjustCollider(sizePercentage, pivotPercentage);
    }

    public void ResetColliderSize()
    {
        colliderSizeController.UndoColliderAdjustments();
    }
}
