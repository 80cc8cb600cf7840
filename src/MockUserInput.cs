using UnityEngine;
using MatchLogic;
using System.Collections;
using System.Linq;
using UnityEngine.EventSystems;

public class MockUserInput : MonoBehaviour
{
    /// <summary>
    /// These statics stand in for real input while IsMockInputRunning is true.
    /// </summary>
    public static Vector3 touchPosScreen;

    [SerializeField]
    private PlayerPos targetPlace;

    [SerializeField]
    private PlayerID targetPlayer;

    [SerializeField]
    private float clickDelay = 0.1f;

    public static bool IsMockInputRunning { get; private set; }

    public static bool isFirstLeftClick { get; private set; }
    public static bool releasedLeftClick { get; private set; }
    public static bool isLeftMouseDown { get; private set; }

    public static bool isFirstRightClick { get; private set; }
    public static bool releasedRightClick { get; private set; }
    public static bool isRightMouseDown { get; private set; }
    public static bool uiBlocking { get; private set; }

    /// <summary>
    /// Indicates that the mock input has been processed during this frame
    /// </summary>
    public static bool InputTicked { get; set; }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            // Pressing E clicks the first card owned by the configured board position, if there is
            // one.
            Card3D card = MonoSingleton<MatchManager>.instance.GetOwnerForBoardPos(Board.GetBoardPos(targetPlace, targetPlayer)).GetOwnedCards().FirstOrDefault();
            if (card)
            {
                StartCoroutine(ExecuteCardClick(card, false));
            }
        }
    }

    /// <summary>
    /// Simulates the act of clicking on the card with the given entity ID. This isn't exactly the same as an actual
    /// mouse click, because we also aren't clicking any coordinates, but this allows for a similar
    /// effect without having to fully simulate the input system
    /// </summary>
    public IEnumerator ExecuteCardClick(string entityID, bool rmb)
    {
        Card3D card = MonoSingleton<MatchManager>.instance.GetCard(entityID);

        yield return ExecuteCardClick(card, rmb);
    }

    /// <summary>
    /// Simulates the act of clicking on the given Card3D. This isn't exactly the same as an actual
    /// mouse click, because we also aren't clicking any coordinates, but this allows for a similar
    /// effect without having to fully simulate the input system
    /// </summary>
    public IEnumerator ExecuteCardClick(Card3D card, bool rmb)
    {
        // The coroutine holds one press, hold and release cycle; the flags are shared, so two
        // clicks running at once would overwrite each other.
        IsMockInputRunning = true;

        // The position is the card's centre projected by the main camera.
        Vector2 clickPos = Camera.main.WorldToScreenPoint(card.transform.position);

        PointerEventData mockMouseEvent = new PointerEventData(EventSystem.current)
        {
            button = rmb ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left,
            position = clickPos,
            delta = Vector2.zero,
            eligibleForClick = true,
            dragging = false,
        };
        
        touchPosScreen = clickPos;

        // SetFirstPressed sets these again based on rmb.
        isFirstLeftClick = true;
        releasedLeftClick = false;

        SetFirstPressed(clickPos, rmb);

        // The pointer-down event goes directly to the card, so raycasts and UI blocking are
        // bypassed.
        ExecuteEvents.Execute(card.gameObject, mockMouseEvent, ExecuteEvents.pointerDownHandler);

        // Wait for Card3D to process the input
        while (!InputTicked)
        {
            yield return null;
        }

        // The held state lasts at least clickDelay seconds, 0.1 by default, before the release.
        SetMaintainPress(clickPos, rmb);

        yield return new WaitForSeconds(clickDelay);

        // Wait for Card3D to process the input
        while (!InputTicked)
        {
            yield return null;
        }

        // Pointer-up is sent before the release flags are set, matching the order used for the
        // press.
        ExecuteEvents.Execute(card.gameObject, mockMouseEvent, ExecuteEvents.pointerUpHandler);

        SetRelease(clickPos, rmb);

        // Wait for Card3D to process the input
        while (!InputTicked)
        {
            yield return null;
        }

        // Every flag is cleared when done, so the click never appears to be held after the
        // coroutine ends.
        ClearMockInput();
    }

    private void SetFirstPressed(Vector2 pos, bool rmb)
    {
        // Each state change clears InputTicked so that the wait that follows needs a fresh tick.
        InputTicked = false;

        touchPosScreen = pos;

        isFirstLeftClick    = !rmb;
        releasedLeftClick   = false;
        isLeftMouseDown     = !rmb;

        isFirstRightClick   = rmb;
        releasedRightClick  = false;
        isRightMouseDown    = rmb;

        uiBlocking = false;
    }

    private void SetMaintainPress(Vector2 pos, bool rmb)
    {
        InputTicked = false;

        touchPosScreen = pos;

        isFirstLeftClick    = false;
        releasedLeftClick   = false;
        isLeftMouseDown     = !rmb;

        isFirstRightClick   = false;
        releasedRightClick  = false;
        isRightMouseDown    = rmb;

        uiBlocking = false;
    }

    private void SetRelease(Vector2 pos, bool rmb)
    {
        InputTicked = false;

        touchPosScreen = pos;

        isFirstLeftClick    = false;
        releasedLeftClick   = !rmb;
        isLeftMouseDown     = false;

        isFirstRightClick   = false;
        releasedRightClick  = rmb;
        isRightMouseDown    = false;

        uiBlocking = false;
    }

    private void ClearMockInput()
    {
        InputTicked = false;

        IsMockInputRunning = false;

        isFirstLeftClick = false;
        releasedLeftClick = false;
        isLeftMouseDown = false;

        isFirstRightClick = false;
        releasedRightClick = false;
        isRightMouseDown = false;
    }
}
