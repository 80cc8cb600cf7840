/*
 * Lets the player drag a reward's graphic, and treats a short tap or a far enough downward pull as
 * a click on the sibling ContentItemRewardController. While the controller accepts interaction,
 * each frame's input moves a target position and ApplyVelocity eases the graphic toward it.
 * Releasing sets the target back to zero, so the graphic springs home. An action set through
 * SetFtueAction runs once, after the next click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ContentItemRewardController))]
public class ContentItemRewardDragInteraction : MonoBehaviour
{
    public RectTransform targetGraphicTransform;
    private Vector2 position
    {
        get
        {
            return targetGraphicTransform.anchoredPosition;
        }
        set
        {
            targetGraphicTransform.anchoredPosition = value;
        }
    }

    private float positionX
    {
        get
        {
            return targetGraphicTransform.anchoredPosition.x;
        }
        set
        {
            targetGraphicTransform.SetAnchoredPosX(value);
        }
    }

    private float positionY
    {
        get
        {
            return targetGraphicTransform.anchoredPosition.y;
        }
        set
        {
            targetGraphicTransform.SetAnchoredPosY(value);
        }
    }


    private float speedForce = 15.0f;
    private float accForce = 100.0f;
    private float maxForceDistance = 150;
    protected ContentItemRewardController controller;

    private Vector2 dragStartPos = Vector3.zero;
    private Vector3 dragStartPosMouse = Vector3.zero;

    private Vector2 currentVelocity = Vector2.zero;
    private Vector2 currentDir = Vector2.zero;

    private Vector2 diff;
    private Vector2 targetPos;
    private float startTime;
    private bool dragging;
    protected bool canAnimateDrag = true;



    private UnityAction ftueAction;
    private bool hasFtueAction;



    protected virtual void Awake()
    {
        controller = gameObject.GetComponent<ContentItemRewardController>();
    }

    void Update()
    {
        if (!controller.canInteract)
        {
            return;
        }

        if (InputManager.IsClickBegin())
        {
            StartDrag();
        }
        else if (InputManager.IsClickHeld())
        {
            UpdateDrag();
        }
        else if (InputManager.IsClickUp())
        {
            EndDrag();
        }

        // The early return already limits this to IDLE and ANIMATE_IN, so springing happens only
        // in IDLE; it also runs without a drag, pulling the graphic toward targetPos.
        if (controller.currentState != ContentItemRewardController.STATE.ANIMATE_IN && canAnimateDrag)
        {
            ApplyVelocity();
        }
    }

    /// <summary>
    /// Speed falls off linearly near the target: at 150 or more units away the velocity is the full
    /// 100, at 75 away it is 50, and at the target it is zero. With speedForce 15 at 60 fps, a
    /// graphic 75 units away moves about 12.5 units this frame.
    /// </summary>
    void ApplyVelocity()
    {
        Vector2 diff = targetPos - position;
        Vector2 dir = diff.normalized;
        Vector3 acc = dir * accForce;
        float lerp = 1 - Mathf.Min(1, diff.magnitude / maxForceDistance);
        currentVelocity = Vector2.Lerp(acc, Vector2.zero, lerp);
        position += currentVelocity * Time.deltaTime * speedForce;
    }

    private void StartDrag()
    {
        // Stops any tween still moving the graphic before the drag takes over its position.
        targetGraphicTransform.DOKill();
        startTime = Time.time;
        dragStartPosMouse = InputManager.ClickPosition();
        dragStartPos = position;
        dragging = true;
    }

    void UpdateDrag()
    {
        if (dragging)
        {
            diff = (InputManager.ClickPosition() - dragStartPosMouse);
            targetPos = dragStartPos + diff;

            // Pulling below a fifth of the screen height under the anchor, such as y -200 on a
            // 1000-pixel-tall screen, counts as a click and ends the drag.
            if(targetPos.y < (-Screen.height * 0.2f))
            {
                EndDrag(true);
            }
        }
    }
    void EndDrag(bool forceClick = false)
    {
        dragging = false;
        targetPos = Vector2.zero;

        // && binds tighter than ||, so a forced end always clicks; otherwise the press must last
        // under 0.2 s and move under 25 units.
        if (forceClick || Time.time - startTime < 0.2f && diff.magnitude < 25)
        {
            OnActiveClick();
        }
    }

    /// <summary>
    /// The stored action is cleared after one call, so it fires only on the first click after
    /// SetFtueAction.
    /// </summary>
    protected virtual void OnActiveClick()
    {
        controller.OnClick();
        dragging = false;

        if (hasFtueAction)
        {
            ftueAction();
            hasFtueAction = false;
            ftueAction = null;
        }
    }

    public void SetFtueAction(UnityAction action)
    {
        ftueAction = action;
        hasFtueAction = true;
    }
}
