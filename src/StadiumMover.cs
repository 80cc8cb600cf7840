/*
 * Acts as the stadium card slot and plays press and release scale animations on the slot's own
 * transform, using the scale captured in Awake as the rest scale. Invalid selections do nothing
 * here.
 */
using DG.Tweening;
using UnityEngine;

public class StadiumMover : ZeroMover, ICardInteractionAnimationTrigger, ISequenceProvider
{
    public override bool IsRootMoverForRealOwner => true;

    private CardPositioner currentStadium;
    private Coroutine pressedAnim;
    private bool isPressed;

    private void Awake()
    {
        initScale = transform.localScale;
    }

    public void CardPressed(Card3D card)
    {
        isPressed = true;
        if (pressedAnim != null)
            return;
        // A press is ignored while an earlier press animation is still running; its callback
        // clears the handle when it finishes.
        pressedAnim = StartCoroutine(CardPresetAnimations.SlotIsPressedAnim(transform, initScale, () => { SetPressedToNull();}));
    }

    public void CardUnPressed(Card3D card)
    {
        // The running press animation is stopped first so it does not compete with the unpress
        // animation for the transform's scale.
        if (pressedAnim != null)
            StopCoroutine(pressedAnim);
        SetPressedToNull();
        StartCoroutine(CardPresetAnimations.SlotUnPressedAnim(transform, initScale, () => { SetPressedToNull(); }));
    }

    public void InvalidSelection(Card3D card)
    {
    }

    public void CardReleased(Card3D card)
    {
        // A release clears the pressed flag and then plays the same unpress animation.
        isPressed = false;
        CardUnPressed(card);
    }

    private void SetPressedToNull()
    {
        pressedAnim = null;
    }
}
