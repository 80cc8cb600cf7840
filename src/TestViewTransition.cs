/*
 * A keyboard test that moves one card between a big view at bigAnchor and three reduced views at
 * altAnchor. Keys 1 to 4 select BIG, SMALL, PIP and TOOL. Each reduced state first sends the card
 * back to big, followed by a half-second delay, whenever the card is not already big, and then
 * queues its own transition. Every move is the same four-step sequence passed to the card
 * positioner's QueueAnimation. currState records the requested target, not how far the animation
 * has progressed.
 */
using DG.Tweening;
using UnityEngine;


public class TestViewTransition : MonoBehaviour
{
    public enum ViewTestState
    {
        BIG,
        SMALL,
        PIP,
        TOOL
    }

    [SerializeField]
    private CardPositioner movedCard;

    [SerializeField]
    private Transform bigAnchor;

    [SerializeField]
    private Transform altAnchor;

    [SerializeField]
    private float motionDuration;

    [SerializeField]
    private bool autocomplete;

    //Start at big size
    private ViewTestState currState = ViewTestState.BIG;

    private void Start()
    {
        // Shows the card at big size on start without animating.
        GoBig(true, true);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1) && currState != ViewTestState.BIG)
        {
            GoBig(true, false);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            GoSmall();

        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            GoPip();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            GoTool();
        }
    }

    private void GoBig(bool setState, bool immediate)
    {
        if (setState)
        {
            currState = ViewTestState.BIG;
        }

        MoveToTransformWithViewMode(CardViewMode.BIG, bigAnchor, Card3DAttachments.AttachmentType.Energy, immediate);
    }

    private void GoSmall()
    {
        if (currState == ViewTestState.SMALL)
        {
            return;
        }

        // Going from one reduced view to another always passes through big first.
        if (currState != ViewTestState.BIG)
        {
            ReturnToBig();
        }

        currState = ViewTestState.SMALL;
        MoveToTransformWithViewMode(CardViewMode.SMALL, altAnchor, Card3DAttachments.AttachmentType.Energy, false);
    }

    private void GoPip()
    {
        if (currState == ViewTestState.PIP)
        {
            return;
        }

        if (currState != ViewTestState.BIG)
        {
            ReturnToBig();
        }

        currState = ViewTestState.PIP;
        MoveToTransformWithViewMode(CardViewMode.ICON, altAnchor, Card3DAttachments.AttachmentType.Energy, false);
    }

    private void GoTool()
    {
        if (currState == ViewTestState.TOOL)
        {
            return;
        }

        if (currState != ViewTestState.BIG)
        {
            ReturnToBig();
        }

        currState = ViewTestState.TOOL;
        MoveToTransformWithViewMode(CardViewMode.ICON, altAnchor, Card3DAttachments.AttachmentType.Tool, false);
    }

    private void ReturnToBig()
    {
        // Passing false leaves currState unchanged; the caller sets the new state right after this
        // returns.
        GoBig(false, false);
        movedCard.QueueAnimation(new CardAnimDelay(0.5f));
    }

    /// <summary>
    /// Queues, in order: the view mode change, reparenting under bigAnchor for BIG and under
    /// altAnchor for every other mode, a timed move in local space with InQuad easing over
    /// motionDuration, and then a wait for the view transition.
    /// </summary>
    private void MoveToTransformWithViewMode(CardViewMode mode, Transform anchor, Card3DAttachments.AttachmentType iconType, bool immediate)
    {
        movedCard.QueueAnimation(new CardAnimViewTransition(mode, autocomplete, immediate));
        movedCard.QueueAnimation(new CardReparentAnimation(mode == CardViewMode.BIG ? bigAnchor : altAnchor, true));

        CardAnimTimed animation = new CardAnimTimed() { space = Space.Self, easeType = Ease.InQuad, durationInSeconds = motionDuration };
        movedCard.QueueAnimation(animation);
        movedCard.QueueAnimation(new AwaitViewTransition());
    }
}
