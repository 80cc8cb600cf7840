using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// ClickState picks when OnClick fires: on press, on release, or on release only if the pointer is
/// still on the button.
/// </summary>
public abstract class InteractableButton : MonoBehaviour, IInteractable
{
    public enum ClickState { OnDown, OnUp, OnDownUp }

    public ClickState clickOn;

    public bool canInteract => gameObject.activeInHierarchy && enabled;

    private bool clickStartedOnButton;

    private bool eligibleForClick;

    public abstract void OnClick();

    public RaycastResult LastRaycast { get; set; }

    public void OnDown(TouchInfo info)
    {
        if (clickOn == ClickState.OnDown)
        {
            OnClick();
        }
        else
        {
            clickStartedOnButton = true;
            eligibleForClick = true;
        }
    }

    public void OnUp(TouchInfo info)
    {
        // In OnUp mode the click fires on any release that reaches this button, even one that
        // began elsewhere.
        if (clickOn == ClickState.OnUp || (clickOn == ClickState.OnDownUp && eligibleForClick))
        {
            OnClick();
        }

        clickStartedOnButton = false;
        eligibleForClick = false;
    }

    public void OnDrag(TouchInfo info) {}

    public void OnEnter(TouchInfo info)
    {
        // Leaving and coming back over the button restores eligibility only for a press that
        // started on it. clickStartedOnButton is reset on release, so later enters cannot make the
        // button eligible again.
        if (clickStartedOnButton)
        {
            eligibleForClick = true;
        }
    }

    public void OnExit(TouchInfo info)
    {
        if (clickStartedOnButton)
        {
            eligibleForClick = false;
        }
    }
}
